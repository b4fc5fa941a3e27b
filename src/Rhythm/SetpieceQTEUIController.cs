/*
 * Draws the QTE prompt and plays its hit and miss sounds from the shared Setpiece state, in
 * LateUpdate at execution order 2000 so it sees what the QTE controller set that frame. While a
 * window is open and unsettled it shows the mash graphic for Repeated input or the button for
 * Timed; each accepted press plays the hit sound and starts a short pulse that enlarges the
 * graphic and, in Repeated mode, narrows the field of view. Otherwise both graphics shrink to
 * zero, with one miss sound when a window closes unhit.
 */
using Cinemachine;
using FMODUnity;
using Rewired;
using UnityEngine;
using UnityEngine.Serialization;

namespace Rhythm
{
    [DefaultExecutionOrder(2000)]
    public class SetpieceQTEUIController : MonoBehaviour
    {
        public Setpiece setpiece;
        public RhythmController rhythmController;
        public RectTransform buttonTransform;
        public RectTransform mashTransform;
        [Header("Sound effects")]

        public EventReference hitEvent;
        public EventReference missEvent;

        private Camera camera;
        private CinemachineBrain cinemachineBrain;

        private float onHitAnimationTime;
        private bool wasButtonOnScreen;
        private Vector2 randomPositionOffset;

        void Start()
        {
            // Uses the first camera carrying a CinemachineBrain; with none, camera stays null and
            // the field-of-view effect is skipped.
            var allCameras = Camera.allCameras;
            for (int i = 0; i < allCameras.Length; i++)
            {
                cinemachineBrain = allCameras[i].GetComponent<CinemachineBrain>();
                if (cinemachineBrain != null)
                {
                    camera = allCameras[i];
                    break;
                }
            }
            wasButtonOnScreen = true;
            
            randomPositionOffset = new Vector2(0.0f, 0.0f);
        }

        void LateUpdate()
        {
            if (setpiece.qteTime >= 0.0f)
            {
                // The prompt stays while the QTE is unhit, just pressed or still pulsing, so a
                // Timed QTE's prompt disappears once its hit pulse ends.
                if (!setpiece.wasQteSuccessfullyHit || setpiece.isInQteAndInputIsPressed || onHitAnimationTime > 0.0f)
                {
                    if (setpiece.qteInputMode == SetpieceQTEInputMode.Repeated)
                    {
                        // Scale is 1 + 6t: about 2.0 at the start of a 0.1675 s pulse, back to 1
                        // as it ends.
                        mashTransform.localScale = Vector3.one * (1.0f + onHitAnimationTime * 6.0f);
                    }
                    else
                    {
                        buttonTransform.localScale = Vector3.one * (1.0f + onHitAnimationTime * 6.0f);
                    }

                    // The threshold is 0.1575 s, so a new press restarts the pulse and sound only
                    // after 0.01 s of the current pulse has passed.
                    if (setpiece.isInQteAndInputIsPressed && onHitAnimationTime <= 0.1675f - 0.01f)
                    {
                        RuntimeManager.PlayOneShot(hitEvent);
                        onHitAnimationTime = 0.1675f;
                    }
                    if (onHitAnimationTime > 0.0f)
                    {
                        if (setpiece.qteInputMode == SetpieceQTEInputMode.Repeated)
                        {
                            if (camera != null)
                            {
                                if (cinemachineBrain.ActiveVirtualCamera != null)
                                {
                                    // Subtracts up to 0.1675 × 1.66, about 0.28 degrees, from the
                                    // active virtual camera's lens, shrinking to nothing as the
                                    // pulse ends.
                                    camera.fieldOfView = cinemachineBrain.ActiveVirtualCamera.State.Lens.FieldOfView - (onHitAnimationTime * 1.66f);
                                }
                            }
                        }
                        onHitAnimationTime -= Time.deltaTime;
                        if (onHitAnimationTime <= 0.0f)
                            onHitAnimationTime = 0.0f;
                    }
                    wasButtonOnScreen = true;
                    // Clearing the flag every frame makes each accepted press visible for one
                    // frame only.
                    setpiece.isInQteAndInputIsPressed = false;
                    return;
                }
            }
            if (setpiece.qteTime < 0.0f)
            {
                // Plays once per unhit window, since wasButtonOnScreen is cleared below, and
                // qteIndex -1 rules out the time before the first QTE.
                if (setpiece.qteIndex >= 0 && wasButtonOnScreen && !setpiece.wasQteSuccessfullyHit)
                {
                    RuntimeManager.PlayOneShot(missEvent);
                }
            }
            buttonTransform.localScale = Vector3.zero;
            mashTransform.localScale = Vector3.zero;
            onHitAnimationTime = 0.0f;
            wasButtonOnScreen = false;
            setpiece.isInQteAndInputIsPressed = false;
        }
    }
}
