// Stand-in for Cinemachine: CinemachineBrain. Once a frame, after the LateUpdate calls
// (StandIn.Host.FrameEnded), each enabled brain picks the live virtual camera (active and enabled)
// with the highest priority, the one enabled last among equals. A change of camera blends over the
// default blend, or over what CinemachineCore.GetBlendOverride returns, and IsBlending is true
// meanwhile. The brain moves its own transform to the resulting pose and gives its Camera the lens.
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineBrain : MonoBehaviour
    {
        public CinemachineBlendDefinition m_DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, 2f);

        CinemachineVirtualCameraBase activeCamera;

        // The blend in progress: from a live camera, or from a frozen state when the outgoing
        // camera is gone or was itself mid-blend.
        CinemachineVirtualCameraBase blendFrom;
        CameraState blendFromState;
        CinemachineBlendDefinition blend;
        float blendDuration;
        float blendElapsed;
        bool blending;

        CameraState output = CameraState.Default;

        static bool hooked;

        public ICinemachineCamera ActiveVirtualCamera => activeCamera == null ? null : activeCamera;

        public bool IsBlending => blending;

        void OnEnable()
        {
            if (hooked)
                return;
            hooked = true;
            StandIn.Host.FrameEnded += UpdateBrains;
        }

        static void UpdateBrains()
        {
            foreach (var brain in FindObjectsOfType<CinemachineBrain>())
            {
                if (brain.isActiveAndEnabled)
                    brain.ManualUpdate(Time.deltaTime);
            }
        }

        void ManualUpdate(float deltaTime)
        {
            CinemachineVirtualCameraBase live = FindObjectsOfType<CinemachineVirtualCameraBase>()
                .Where(c => c.isActiveAndEnabled)
                .OrderByDescending(c => c.Priority)
                .ThenByDescending(c => c.activationStamp)
                .FirstOrDefault();

            if (live != activeCamera)
            {
                CinemachineVirtualCameraBase outgoing = activeCamera;
                bool outgoingAlive = outgoing != null;
                activeCamera = live;
                if (outgoingAlive && live != null)
                {
                    CinemachineBlendDefinition definition = m_DefaultBlend;
                    if (CinemachineCore.GetBlendOverride != null)
                        definition = CinemachineCore.GetBlendOverride(outgoing, live, definition, this);
                    if (definition.BlendTime > 0f)
                    {
                        if (blending || !outgoing.isActiveAndEnabled)
                        {
                            blendFrom = null;
                            blendFromState = output;
                        }
                        else
                        {
                            blendFrom = outgoing;
                        }
                        blend = definition;
                        blendDuration = definition.BlendTime;
                        blendElapsed = 0f;
                        blending = true;
                    }
                    else
                    {
                        blending = false;
                    }
                }
                else
                {
                    blending = false;
                }
            }

            if (activeCamera == null)
            {
                blending = false;
                return;
            }

            activeCamera.InternalUpdateCameraState(deltaTime);
            CameraState state = activeCamera.State;

            if (blending)
            {
                blendElapsed += deltaTime;
                if (blendElapsed + 0.0001f >= blendDuration)
                {
                    blending = false;
                    blendFrom = null;
                }
                else
                {
                    if (blendFrom != null)
                    {
                        if (blendFrom.isActiveAndEnabled)
                            blendFrom.InternalUpdateCameraState(deltaTime);
                        blendFromState = blendFrom.State;
                    }
                    state = CameraState.Lerp(blendFromState, state, blend.Evaluate(blendElapsed / blendDuration));
                }
            }

            output = state;
            transform.position = state.FinalPosition;
            transform.rotation = state.FinalOrientation;
            var unityCamera = GetComponent<Camera>();
            if (unityCamera != null)
            {
                unityCamera.fieldOfView = state.Lens.FieldOfView;
                unityCamera.nearClipPlane = state.Lens.NearClipPlane;
                unityCamera.farClipPlane = state.Lens.FarClipPlane;
            }
        }
    }
}
