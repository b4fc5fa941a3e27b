/*
 * Slides a UI element 1000 local units off-screen in the chosen direction while player 0 is giving
 * input. Once input stops for three seconds, it slides the element back. Any press restarts a
 * three-second countdown. While the countdown runs, a dialogue view is open or a minigame is
 * active, the element eases toward the hidden spot; otherwise it eases toward where it started.
 */
using UnityEngine;

public class UIFadeOutOnInput : MonoBehaviour {
    public enum FadeInDirection { TOP, BOTTOM, LEFT, RIGHT };
    public FadeInDirection direction;

    Rewired.Player rewired;
    Vector3 vel = Vector3.zero;

    Vector3 hiddenPosition;
    Vector3 visiblePosition;

    /// <summary>
    /// Starting at 3 makes the element head for the hidden spot for the first three seconds.
    /// </summary>
    float fadeInTimer = 3;

    private void Start() {
        rewired = Rewired.ReInput.players.GetPlayer(0);

        Vector3 direc = Vector3.zero;
        switch (direction) {
            case FadeInDirection.TOP:
                direc = Vector3.up;
                break;
            case FadeInDirection.BOTTOM:
                direc = Vector3.down;
                break;
            case FadeInDirection.LEFT:
                direc = Vector3.left;
                break;
            case FadeInDirection.RIGHT:
                direc = Vector3.right;
                break;
        }

        visiblePosition = transform.localPosition;
        hiddenPosition = transform.localPosition + (1000 * direc);

    }

    private void Update() {
        if (rewired.GetAnyButton() || rewired.GetAnyNegativeButton()) {
            fadeInTimer = 3;
        }

        if(fadeInTimer > 0 || QuaroRaController.mainDialogueView != null || QuaroRaController.inMinigame) {
            // Both branches share vel, so a change of target keeps the current speed; smooth time
            // is 1 s of unscaled time, so it also moves while paused.
            transform.localPosition = Vector3.SmoothDamp(transform.localPosition, hiddenPosition, ref vel, 1, Mathf.Infinity, Time.unscaledDeltaTime);
            fadeInTimer -= Time.unscaledDeltaTime;
        }
        else {
            transform.localPosition = Vector3.SmoothDamp(transform.localPosition, visiblePosition, ref vel, 1, Mathf.Infinity, Time.unscaledDeltaTime);
        }
    }
}
