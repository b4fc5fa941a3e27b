using UnityEngine;

using Cinemachine;
using Platformer.Components;

using DG;
using DG.Tweening;


namespace Interactables
{
    public class InteractCameraOverride : MonoBehaviour
    {
        public CinemachineVirtualCamera vCam; // needs a virtual camera to set

        [Tooltip("Blend type used for the camera transition in.")]
        public CinemachineBlendDefinition blendOnEnter = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, 2);

        [Space]
        [Tooltip("Blend type used for the camera transition out.")]
        public CinemachineBlendDefinition blendOnExit = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, 2);
        public bool syncExitBlendToMusic = true;

        [Tooltip("im gonna horse my horse to the horse, gonna horse til i horse")]
        public CinemachineDollyCart cart;
        public bool shakeOnBlendFinish = false;
        public bool syncEnterBlendToMusic = true;
        public bool syncEnterToDownbeat = true;
        public bool shakeOnExitBlendFinish = false;
        public bool syncExitToDownbeat = true;

        private CinemachineVirtualCamera previousCamera = null;

        private bool cameraIsMoved = false;

        [Header("Look Target")]
        [Range(0f, 1f)] public float trackPosition;
        public InteractLookTarget lookTarget;
        [Tooltip("Number of waypoints at the end to ignore. Weird shit can happen if you use the last element of the array for some reason")]
        public int waypointLengthTruncate = 3;
        public float PointOnPath
        {
            get
            {
                // subtract by 3 as the value is trunacted in the anticipated conversion
                return (trackPosition * (lookTarget.Path.m_Waypoints.Length - waypointLengthTruncate) + 1);
            }
        }

        public void MoveCamera()
        {
            previousCamera = CameraOperator.ActiveVirtualCamera.VirtualCameraGameObject.GetComponent<CinemachineVirtualCamera>();

            CameraOperator.CameraTween(vCam, blendOnEnter.m_Style, blendOnEnter.m_Time, false, shakeOnBlendFinish, syncEnterBlendToMusic, syncEnterToDownbeat);

            if (cart != null)
                vCam.LookAt = lookTarget.transform;

            cameraIsMoved = true;
        }

        public void ResetCamera()
        {
            CameraOperator.CameraTween(previousCamera, blendOnExit.m_Style, blendOnExit.m_Time, false, shakeOnExitBlendFinish, syncExitBlendToMusic, syncExitToDownbeat);

            BaseCharacterController3D player = GameObject.FindObjectOfType<BaseCharacterController3D>();

            if (cart != null)
                vCam.LookAt = player.transform;

            cameraIsMoved = false;
        }

        private void Update()
        {
            // a cinemach camera rail invites shittons of complications yet lets the shittons happen when its hardly intuitive enough to pick up on it so
            // my solution is to create a simple general dolly cart the camera uses as a followtarget, except this gameobject has a lookat to essentially reposition the camera

            if (cameraIsMoved && cart != null)
            {
                lookTarget.transform.position = lookTarget.Path.EvaluatePosition(PointOnPath);

                vCam.transform.position = cart.transform.position;
                vCam.LookAt = lookTarget.transform;
            }
        }


        public void ToggleCamera(bool state)
        {
            if (state)
                MoveCamera();
            else
                ResetCamera();
        }
    }
}
