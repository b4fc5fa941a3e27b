// Stand-in for Cinemachine: CinemachineExtension, a component on a virtual camera that is called
// after each stage of the camera's pipeline and may change the state.
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineExtension : MonoBehaviour
    {
        internal void InvokePostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
        {
            PostPipelineStageCallback(vcam, stage, ref state, deltaTime);
        }

        protected abstract void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime);
    }
}
