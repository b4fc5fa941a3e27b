// Stand-in for Cinemachine: impulses. GenerateImpulse starts a signal at the source's position
// that rises over the attack time, holds for the sustain time and dies over the decay time,
// scaled by the amplitude gain; CinemachineImpulseListener adds the signals to its camera.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    [Serializable]
    public class CinemachineImpulseDefinition
    {
        public float m_AmplitudeGain = 1f;
        public CinemachineImpulseManager.EnvelopeDefinition m_TimeEnvelope = new CinemachineImpulseManager.EnvelopeDefinition();
    }

    public class CinemachineImpulseManager
    {
        [Serializable]
        public class EnvelopeDefinition
        {
            public float m_AttackTime;
            public float m_SustainTime = 0.2f;
            public float m_DecayTime = 0.7f;

            public float Duration => m_AttackTime + m_SustainTime + m_DecayTime;

            /// <summary>
            /// Attack and decay are straight ramps here, while Cinemachine shapes them with attack
            /// and decay curves.
            /// </summary>
            public float GetValueAt(float offset)
            {
                if (offset < 0f || offset > Duration)
                    return 0f;
                if (offset < m_AttackTime)
                    return offset / m_AttackTime;
                offset -= m_AttackTime;
                if (offset <= m_SustainTime)
                    return 1f;
                offset -= m_SustainTime;
                return m_DecayTime > 0f ? 1f - offset / m_DecayTime : 0f;
            }
        }

        internal struct ImpulseEvent
        {
            public float startTime;
            public EnvelopeDefinition envelope;
            public Vector3 velocity;
        }

        internal static readonly List<ImpulseEvent> events = new List<ImpulseEvent>();

        static CinemachineImpulseManager()
        {
            StandIn.Host.Resetting += () => events.Clear();
        }

        internal static void Add(ImpulseEvent e)
        {
            events.RemoveAll(x => Time.time - x.startTime > x.envelope.Duration);
            events.Add(e);
        }

        /// <summary>
        /// Takes no position, and each event counts in full. In Cinemachine an impulse fades with
        /// the listener's distance from the source, and listeners filter impulses by channel.
        /// </summary>
        internal static Vector3 GetImpulseAt()
        {
            Vector3 sum = Vector3.zero;
            foreach (var e in events)
                sum += e.velocity * e.envelope.GetValueAt(Time.time - e.startTime);
            return sum;
        }
    }

    public class CinemachineImpulseSource : MonoBehaviour
    {
        public CinemachineImpulseDefinition m_ImpulseDefinition = new CinemachineImpulseDefinition();
        public Vector3 m_DefaultVelocity = Vector3.down;

        public void GenerateImpulse()
        {
            var envelope = m_ImpulseDefinition.m_TimeEnvelope;
            CinemachineImpulseManager.Add(new CinemachineImpulseManager.ImpulseEvent
            {
                startTime = Time.time,
                envelope = new CinemachineImpulseManager.EnvelopeDefinition
                {
                    m_AttackTime = envelope.m_AttackTime,
                    m_SustainTime = envelope.m_SustainTime,
                    m_DecayTime = envelope.m_DecayTime
                },
                velocity = m_DefaultVelocity * m_ImpulseDefinition.m_AmplitudeGain
            });
        }
    }

    public class CinemachineImpulseListener : CinemachineExtension
    {
        public float m_Gain = 1f;

        protected override void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
        {
            if (stage == CinemachineCore.Stage.Aim)
                state.PositionCorrection += CinemachineImpulseManager.GetImpulseAt() * m_Gain;
        }
    }
}
