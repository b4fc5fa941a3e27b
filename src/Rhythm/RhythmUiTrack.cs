/*
 * Moves a UI object each frame toward a camera target point. The target is the controller's
 * center, right or left point, chosen by camera state and player side, or followCam's position
 * when one is set. Axes flagged const stay at their starting value. With a rootTransform, every
 * position is kept as an offset from that root.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rhythm
{

    public class RhythmUiTrack : MonoBehaviour
    {
        public RhythmController controller;

        public float transformTime = 0.12f;
        private Vector3 uiPosition;

        Vector3 transformVel;
        Vector3 cameraTarget;

        public bool constX;
        public bool constY;
        public bool constZ;

        Vector3 initPosition;
        /// <summary>
        /// Mixes the target per axis: with only constY set, x and z follow the camera target and y
        /// stays at its starting value.
        /// </summary>
        Vector3 goToTarget => new Vector3(!constX ? cameraTarget.x : initPosition.x,
                                            !constY ? cameraTarget.y : initPosition.y,
                                            !constZ ? cameraTarget.z : initPosition.z);

        [Header("Optional")]
        public RhythmCamera followCam;
        public Transform rootTransform;

        // Start is called before the first frame update
        void Start()
        {
            if (controller == null)
                controller = FindObjectOfType<RhythmController>();

            // Stored relative to the root when there is one, so Update re-adds the root's current
            // position as it moves.
            initPosition = rootTransform != null ? transform.position - rootTransform.position : transform.position;
            uiPosition = initPosition;
        }

        // Update is called once per frame
        void Update()
        {

            if (followCam == null)
            {
                if (controller.cameraIsCentered)
                {
                    cameraTarget = controller.centerCameraTargetPoint;
                }
                else
                {
                    if (controller.player.side == Side.Right)
                    {
                        cameraTarget = controller.rightCameraTargetPoint;
                    }
                    else
                    {
                        cameraTarget = controller.leftCameraTargetPoint;
                    }
                }
            }
            else
            {
                cameraTarget = followCam.GetOriginalPosition();
            }

            // Snaps once within 0.001 so SmoothDamp doesn't keep nudging by tiny amounts;
            // otherwise it eases over transformTime.
            uiPosition = (Mathf.Abs(Vector3.Distance(uiPosition, goToTarget)) < 1e-3 ? goToTarget : Vector3.SmoothDamp(uiPosition, new Vector3(goToTarget.x, goToTarget.y, goToTarget.z), ref transformVel, transformTime));
            transform.position = rootTransform != null ? uiPosition + rootTransform.position : uiPosition;
        }
    }

}
