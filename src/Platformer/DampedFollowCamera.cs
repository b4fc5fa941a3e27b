/*
 * Moves this dolly cart so it chases another cart's path position with damping, and shifts the
 * child virtual camera up and down to follow the character's height. Start and OnValidate find the
 * child virtual camera, and OnValidate creates one in the editor if there is none. LateUpdate
 * eases both the cart position and the camera's local position with the same dampTime. Snap lets
 * spawn code skip the easing for the cart.
 */
using UnityEngine;
using Platformer.Components;
using Platformer.Common;
using Cinemachine;

namespace Platformer
{
    [RequireComponent(typeof(CinemachineDollyCart))]
    public class DampedFollowCamera : MonoBehaviour
    {
        public CinemachineDollyCart followCart;
        public float dampTime = 0.1f;
        public bool followHeight = true;

        [Header("OPTIONAL")]
        public BaseCharacterController3D followCharacter;

        CinemachineDollyCart thisCart;
        CinemachineVirtualCamera cam;
        /// <summary>
        /// Goal for the camera's local position: the original offset plus the character's height
        /// change.
        /// </summary>
        Vector3 targetCamPos;
        Vector3 targetCamVel;
        /// <summary>
        /// The camera's starting local position; height changes are added to it, so the rest of the
        /// framing is kept.
        /// </summary>
        Vector3 cameraOffset;
        float dampVel;

        public void Snap()
        {
            thisCart.m_Position = followCart.m_Position;
        }


        void Start()
        {
            thisCart = GetComponent<CinemachineDollyCart>();
            thisCart.m_UpdateMethod = CinemachineDollyCart.UpdateMethod.LateUpdate;
            cam = GetComponentInChildren<CinemachineVirtualCamera>();

            targetCamPos = cameraOffset = cam.transform.localPosition;
        }

        void LateUpdate()
        {
            //Ensures that you don't need to set up the virtual camera first before you play
            if (cam == null)
            {
                cam = GetComponentInChildren<CinemachineVirtualCamera>();
                targetCamPos = cameraOffset = cam.transform.localPosition;
            }

            //Track character height
            if (followCharacter != null)
            {
                if (followHeight)
                {

                    //Still update camera if the target is directly above us and noticeably far away, or if the camera is close to the player
                    if (followCharacter.isOnStableGround
                        || followCharacter.currentCharacterState == CharacterState.Swimming
                        || Camera.main.WorldToScreenPoint(followCharacter.transform.position).y > Screen.height * 0.66
                        || Camera.main.WorldToScreenPoint(followCharacter.transform.position).y < Screen.height * 0.25
                        )
                    {
                        // Only the onlyY part of the character's offset from this object is added
                        // to the base offset.
                        targetCamPos = cameraOffset + (followCharacter.transform.position - transform.position).onlyY();
                    }
                }
            }
            else
            {
                // Height tracking starts on the next frame once the character is found; this
                // lookup needs a Player-tagged object with the controller to exist.
                followCharacter = GameObject.FindGameObjectWithTag("Player").GetComponent<BaseCharacterController3D>();
            }

            thisCart.m_Position = Mathf.SmoothDamp(thisCart.m_Position, followCart.m_Position, ref dampVel, dampTime);
            cam.transform.localPosition = Vector3.SmoothDamp(cam.transform.localPosition, targetCamPos, ref targetCamVel, dampTime);
        }

        void OnValidate()
        {
            cam = GetComponentInChildren<CinemachineVirtualCamera>();

            // Creates a child virtual camera at this object's position, so the component works
            // without manual setup.
            if (cam == null)
            {
                //If no virtual camera is assigned, one will be
                GameObject vcamObj = new GameObject("DampedFollowVCam");
                vcamObj.transform.parent = gameObject.transform;
                vcamObj.transform.position = gameObject.transform.position;
                vcamObj.AddComponent<CinemachineVirtualCamera>();

                cam = GetComponentInChildren<CinemachineVirtualCamera>();
            }
        }
    }
}
