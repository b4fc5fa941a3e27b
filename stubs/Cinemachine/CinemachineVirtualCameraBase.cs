// Stand-in for Cinemachine: CinemachineVirtualCameraBase, a virtual camera with a priority whose
// pipeline (body, aim, noise, finalize, with the extensions called after each stage) makes a
// CameraState each frame the brain asks for it.
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        public int m_Priority = 10;

        static int activationCount;
        internal int activationStamp;

        protected CameraState m_State = CameraState.Default;
        bool stateValid;

        public int Priority
        {
            get => m_Priority;
            set => m_Priority = value;
        }

        public GameObject VirtualCameraGameObject => this == null ? null : gameObject;

        public abstract Transform LookAt { get; set; }
        public abstract Transform Follow { get; set; }

        public CameraState State
        {
            get
            {
                if (!stateValid)
                    InternalUpdateCameraState(-1f);
                return m_State;
            }
        }

        // Among live cameras of equal priority the one enabled last wins.
        protected virtual void OnEnable()
        {
            activationStamp = ++activationCount;
        }

        internal void InternalUpdateCameraState(float deltaTime)
        {
            m_State = CalculateState(deltaTime);
            stateValid = true;
        }

        protected abstract CameraState CalculateState(float deltaTime);

        protected void InvokePostPipelineStageCallback(CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
        {
            foreach (var extension in GetComponents<CinemachineExtension>())
            {
                if (extension.enabled)
                    extension.InvokePostPipelineStageCallback(this, stage, ref state, deltaTime);
            }
        }
    }
}
