// Stand-in for Cinemachine: Cinemachine3rdPersonFollow, a body that keeps the camera at a shoulder
// offset and a distance behind the Follow target, facing the target's way.
using UnityEngine;

namespace Cinemachine
{
    public class Cinemachine3rdPersonFollow : CinemachineComponentBase
    {
        public Vector3 ShoulderOffset = new Vector3(0.5f, -0.4f, 0f);
        public float VerticalArmLength = 0.4f;
        public float CameraDistance = 2f;

        public override CinemachineCore.Stage Stage => CinemachineCore.Stage.Body;

        public override void MutateCameraState(CinemachineVirtualCameraBase vcam, ref CameraState curState, float deltaTime)
        {
            Transform follow = vcam.Follow;
            if (follow == null)
                return;
            Quaternion rotation = follow.rotation;
            Vector3 hand = follow.position + rotation * (ShoulderOffset + Vector3.up * VerticalArmLength);
            curState.RawPosition = hand - rotation * Vector3.forward * CameraDistance;
            curState.RawOrientation = rotation;
        }
    }
}
