/*
 * Handles the yes/no prompt for removing the picked timeline block or for starting the show.
 * Either horizontal direction toggles between the two columns; Interact on column 1 confirms, on
 * column 0 returns to timeline selection, and the column then resets to 0.
 */
using FMODUnity;
using Rewired;
using UnityEngine;

public class SetlistConfirmUINavigationController : UINavigator {
    public Setlist setlist;

    [Header("Sound effects")]
    public EventReference menuAcceptEvent;
    public EventReference menuBackEvent;
    public EventReference menuSelectEvent;

    private void Update() {
        if(!ReInput.isReady)
            return;

        if(setlist.mode != SetlistMode.BlockRemovalPrompt && setlist.mode != SetlistMode.StartShowPrompt)
            return;

        Selected();
        Player player = ReInput.players.GetPlayer(0);
        bool shouldUpdateUI = false;

        if(player.GetButtonDown("Horizontal") || player.GetButtonDown("Interact Right")) {
            // With exactly two options, right and left both just flip the column.
            Column = Column == 1 ? 0 : 1;
            shouldUpdateUI = true;
        } else if(player.GetNegativeButtonDown("Horizontal") || player.GetButtonDown("Interact Left")) {
            Column = Column == 1 ? 0 : 1;
            shouldUpdateUI = true;
        }

        if(shouldUpdateUI) {
            RuntimeManager.PlayOneShot(menuSelectEvent);
        } else if(player.GetButtonDown("Interact")) {
            // Column 1 confirms. Starting the show also needs no level preload in progress;
            // otherwise the prompt stays open and only the column resets.
            if(Column == 1) {
                if(setlist.mode == SetlistMode.BlockRemovalPrompt) {
                    // Removes a block only when one is picked, then clears the pick.
                    if(setlist.blockSelectedForUse >= 0) {
                        setlist.blocks.RemoveAt(setlist.blockSelectedForUse);
                        setlist.blockSelectedForUse = -1;
                    }

                    setlist.mode = SetlistMode.TimelineSelection;
                } else if(setlist.mode == SetlistMode.StartShowPrompt && LevelManager.GetPreloadingState() == LevelManager.LoadState.None)
                    setlist.mode = SetlistMode.StartingShow;

                setlist.shouldUIBeUpdated = true;
            } else
                setlist.mode = SetlistMode.TimelineSelection;

            Column = 0;
            RuntimeManager.PlayOneShot(menuAcceptEvent);
        }
    }
}
