/*
 * Handles the options menu for a picked timeline block while the setlist is in contextual-options
 * mode: left and right move between columns through the base navigator, and Interact opens either
 * the removal prompt or repositioning.
 */
using FMODUnity;
using Rewired;
using UnityEngine;

public class SetlistContextUINavigationController : UINavigator {
    public Setlist setlist;

    [Header("Sound effects")]
    public EventReference menuAcceptEvent;
    public EventReference menuBackEvent;
    public EventReference menuSelectEvent;

    private void Update() {
        if(!ReInput.isReady || setlist.mode != SetlistMode.BlockSelectedContextualOptions)
            return;

        Selected();
        Player player = ReInput.players.GetPlayer(0);
        bool shouldUpdateUI = false;

        if(player.GetButtonDown("Horizontal") || player.GetButtonDown("Interact Right"))
            shouldUpdateUI = ChangeResultMethods.Changed(IncrCol());
        else if(player.GetNegativeButtonDown("Horizontal") || player.GetButtonDown("Interact Left"))
            shouldUpdateUI = ChangeResultMethods.Changed(DecrCol());

        if(shouldUpdateUI) {
            RuntimeManager.PlayOneShot(menuSelectEvent);
        } else if(player.GetButtonDown("Interact")) {
            // Column 1 leads to removal and any other column to repositioning; the column resets
            // to 0 so the menu reopens on its first option.
            if(Column == 1)
                setlist.mode = SetlistMode.BlockRemovalPrompt;
            else
                setlist.mode = SetlistMode.BlockReposition;

            setlist.shouldUIBeUpdated = true;
            Column = 0;
            RuntimeManager.PlayOneShot(menuAcceptEvent);
        }
    }
}
