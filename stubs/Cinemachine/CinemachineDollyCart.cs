// Stand-in for Cinemachine: CinemachineDollyCart, a transform carried along a path. Each update
// (Update, FixedUpdate or LateUpdate as chosen) it advances m_Position by m_Speed and moves to
// that point of the path, facing along it.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineDollyCart : MonoBehaviour
    {
        public enum UpdateMethod { Update, FixedUpdate, LateUpdate }

        public CinemachinePathBase m_Path;
        public UpdateMethod m_UpdateMethod = UpdateMethod.Update;
        public CinemachinePathBase.PositionUnits m_PositionUnits = CinemachinePathBase.PositionUnits.Distance;
        public float m_Speed;
        public float m_Position;

        void FixedUpdate()
        {
            if (m_UpdateMethod == UpdateMethod.FixedUpdate)
                SetCartPosition(m_Position + m_Speed * Time.deltaTime);
        }

        void Update()
        {
            if (m_UpdateMethod == UpdateMethod.Update)
                SetCartPosition(m_Position + m_Speed * Time.deltaTime);
        }

        void LateUpdate()
        {
            if (m_UpdateMethod == UpdateMethod.LateUpdate)
                SetCartPosition(m_Position + m_Speed * Time.deltaTime);
        }

        void SetCartPosition(float distanceAlongPath)
        {
            if (m_Path == null)
                return;
            float native = m_Path.ToNativePathUnits(distanceAlongPath, m_PositionUnits);
            m_Position = m_Path.FromPathNativeUnits(m_Path.StandardizePos(native), m_PositionUnits);
            transform.position = m_Path.EvaluatePosition(native);
            transform.rotation = m_Path.EvaluateOrientation(native);
        }
    }
}
