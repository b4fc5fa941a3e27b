// Stand-in for Cinemachine: CinemachineComponentBase, a pipeline stage component of a virtual
// camera (kept on the virtual camera's object).
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineComponentBase : MonoBehaviour
    {
        public abstract CinemachineCore.Stage Stage { get; }

        public abstract void MutateCameraState(CinemachineVirtualCameraBase vcam, ref CameraState curState, float deltaTime);
    }
}
