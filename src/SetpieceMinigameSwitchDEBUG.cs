/*
 * Pressing K toggles minigames: if any minigame camera is on, everything returns to the rhythm
 * view; otherwise it switches to targetMinigame with extraVariables.
 */
using UnityEngine;

public class SetpieceMinigameSwitchDEBUG : MonoBehaviour
{
    public SetpieceControl control;
    public int targetMinigame;
    public int extraVariables;

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.K))
        {
            DebugSwitch();
        }
    }

    public void DebugSwitch()
    {
        if (control.MinigameOn)
        {
            control.AllMinigamesOff();
            return;
        }
        control.SwitchToMinigame(targetMinigame, extraVariables);
    }
}
