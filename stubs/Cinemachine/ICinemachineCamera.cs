// Stand-in for Cinemachine: ICinemachineCamera, what the brain knows of a virtual camera.
using UnityEngine;

namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        int Priority { get; set; }
        CameraState State { get; }
        GameObject VirtualCameraGameObject { get; }
    }
}
