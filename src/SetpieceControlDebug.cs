/*
 * Adds inspector debug options. Each frame while debugOK and forceMinigame are set, it switches to
 * the minigame at forceMinigameNumber whenever that minigame's camera is off.
 */
using UnityEngine;

public class SetpieceControlDebug : SetpieceControl
{
    [Header("Debug Options")]
    public bool debugOK;
    public bool forceMinigame;
    public int forceMinigameNumber;

    protected new void Update()
    {
        if (!debugOK)
        {
            return;
        }

        if (forceMinigame)
        {
            try
            {
                // The check repeats every frame, so turning the forced minigame off is undone on
                // the next frame. A bad index throws from the list and is logged instead.
                if (!MinigameList[forceMinigameNumber].cam.activeSelf)
                {
                    SwitchToMinigame(forceMinigameNumber);
                }
            }
            catch
            {
                Debug.LogWarning("SetpieceDebug could not switch to minigame at index: " + forceMinigameNumber);
            }
        }
    }

    public void DebugToggle()
    {
        if (Input.GetKeyDown(KeyCode.P))
        {
            setpieceEvent?.Invoke(new CommandData(countdownOn));
        }
    }
}
