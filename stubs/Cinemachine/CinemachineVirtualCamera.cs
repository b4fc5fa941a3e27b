// Stand-in for Cinemachine: CinemachineVirtualCamera. Its raw pose is its own transform; a body
// component on it (Cinemachine3rdPersonFollow) places it from the Follow target, and with a
// LookAt target it aims straight at it. The pose it reaches is written back to its transform.
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public Transform m_LookAt;
        public Transform m_Follow;
        public LensSettings m_Lens = LensSettings.Default;

        public override Transform LookAt
        {
            get => m_LookAt;
            set => m_LookAt = value;
        }

        public override Transform Follow
        {
            get => m_Follow;
            set => m_Follow = value;
        }

        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            return GetComponent<T>();
        }

        protected override CameraState CalculateState(float deltaTime)
        {
            var state = CameraState.Default;
            state.Lens = m_Lens;
            state.RawPosition = transform.position;
            state.RawOrientation = transform.rotation;

            var components = GetComponents<CinemachineComponentBase>().Where(c => c.enabled).ToArray();

            foreach (var c in components.Where(c => c.Stage == CinemachineCore.Stage.Body))
                c.MutateCameraState(this, ref state, deltaTime);
            InvokePostPipelineStageCallback(CinemachineCore.Stage.Body, ref state, deltaTime);

            if (m_LookAt != null)
            {
                Vector3 dir = m_LookAt.position - state.CorrectedPosition;
                if (dir.sqrMagnitude > 0.0001f)
                    state.RawOrientation = Quaternion.LookRotation(dir, Vector3.up);
            }
            InvokePostPipelineStageCallback(CinemachineCore.Stage.Aim, ref state, deltaTime);
            InvokePostPipelineStageCallback(CinemachineCore.Stage.Noise, ref state, deltaTime);
            InvokePostPipelineStageCallback(CinemachineCore.Stage.Finalize, ref state, deltaTime);

            transform.position = state.RawPosition;
            transform.rotation = state.RawOrientation;
            return state;
        }
    }
}
