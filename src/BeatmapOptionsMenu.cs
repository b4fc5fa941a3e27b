/*
 * Drives the beatmap options panel. In Start, four UISelectionCycle widgets are bound to getters
 * and setters on QuaroRaController. UpdateMenu must be called from outside, since the class has no
 * Update; it refreshes those widgets and uses vertical input to move focus into, through and out
 * of the option rows. inOptions records whether focus is inside the panel, and leftFocus is raised
 * for one call only, when the player backs out upward, so another component can react.
 */
using Rewired;
using UnityEngine;
using FMODUnity;

public class BeatmapOptionsMenu : MonoBehaviour
{
    [Header("UI Navigation")]
    public UINavigator navigator;
    [Header("UI Elements")]
    public UISelectionCycle assist;
    public UISelectionCycle speed, ar, noFail;

    [Header("Sound effects")]
    public EventReference menuAcceptEvent;
    public EventReference menuBackEvent;
    public EventReference menuOptionToggleEvent;
    public EventReference menuSelectEvent;

    [HideInInspector] public bool inOptions;
    [HideInInspector] public bool leftFocus;
    private Rewired.Player rewired;

    // Start is called before the first frame update
    void Start()
    {
        rewired = ReInput.players.GetPlayer(0);

        // Each cycle reads and writes its setting on QuaroRaController through these delegate
        // pairs; for ar the getter returns an index and the setter is SetScrollSpeed.
        assist.GetValue += QuaroRaController.GetAssistMode;
        assist.SetValue += QuaroRaController.SetAssistMode;
        speed.GetValue += QuaroRaController.GetSongSpeed;
        speed.SetValue += QuaroRaController.SetSongSpeed;
        ar.GetValue += QuaroRaController.GetScrollSpeedIndex;
        ar.SetValue += QuaroRaController.SetScrollSpeed;
        noFail.GetValue += QuaroRaController.GetNoFail;
        noFail.SetValue += QuaroRaController.SetNoFail;

        // Pushes the current values into the widgets so the panel shows the stored settings before
        // any input arrives.
        assist.SetCurrentIndex(assist.cycleValue);
        speed.SetCurrentIndex(speed.cycleValue);
        ar.SetCurrentIndex(ar.cycleValue);
        noFail.SetCurrentIndex(noFail.cycleValue);
    }

    public void UpdateMenu()
    {
        // Cleared at the start of every call, so the flag stays true for at most the one call in
        // which the player leaves.
        leftFocus = false;

        // Re-read on every call, so a value changed elsewhere shows up here.
        assist.SetCurrentIndex(assist.cycleValue);
        speed.SetCurrentIndex(speed.cycleValue);
        ar.SetCurrentIndex(ar.cycleValue);
        noFail.SetCurrentIndex(noFail.cycleValue);

        if (inOptions)
        {
            navigator.Selected();
        }

        // get navigation input
        if (!navigator.ElementIsFocused())
        {
            // move up
            if (rewired.GetButtonDown("Vertical") && inOptions)
            {
                // When DecrRow reports no change, moving up leaves the panel instead: the back
                // sound plays, leftFocus is raised and inOptions is cleared.
                if (navigator.DecrRow().Changed())
                {
                    RuntimeManager.PlayOneShot(menuSelectEvent);
                }
                else
                {
                    RuntimeManager.PlayOneShot(menuBackEvent);
                    leftFocus = true;
                    inOptions = false;
                }
            }

            // move down
            if (rewired.GetNegativeButtonDown("Vertical"))
            {
                // move to options
                if (!inOptions)
                {
                    RuntimeManager.PlayOneShot(menuAcceptEvent);
                    inOptions = true;
                }
                else if (navigator.IncrRow().Changed()) // already in options
                {
                    RuntimeManager.PlayOneShot(menuSelectEvent);
                }
            }
        }
    }
}
