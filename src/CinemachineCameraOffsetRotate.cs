using UnityEngine;
using Cinemachine;

[AddComponentMenu("")] // Don't display in add component menu
[ExecuteAlways]
[SaveDuringPlay]
public class CinemachineCameraOffsetRotate : CinemachineExtension
{
    // shameless copy of the fake hand offset but with rotations because apparently i couldnt figure this out

    [Tooltip("Offset the camera's rotation by this much")]
    public Vector3 m_Offset = Vector3.zero;

    [Tooltip("When to apply the offset")]
    public CinemachineCore.Stage m_ApplyAfter = CinemachineCore.Stage.Aim;

    protected override void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
    {
        if (stage == m_ApplyAfter)
        {
            Quaternion rotation = Quaternion.Euler(m_Offset);
            state.OrientationCorrection = rotation;
        }
    }
}
