// Stand-in for Cinemachine: CinemachineBlendDefinition, the shape and length of a blend between
// two virtual cameras, with the blend curves.
using System;
using UnityEngine;

namespace Cinemachine
{
    [Serializable]
    public struct CinemachineBlendDefinition
    {
        public enum Style { Cut, EaseInOut, EaseIn, EaseOut, HardIn, HardOut, Linear }

        public Style m_Style;
        public float m_Time;

        public CinemachineBlendDefinition(Style style, float time)
        {
            m_Style = style;
            m_Time = time;
        }

        public float BlendTime => m_Style == Style.Cut ? 0f : m_Time;

        // Weight of the incoming camera at normalized blend time t. "In" is the incoming camera's
        // end of the blend, "Out" the outgoing camera's.
        internal float Evaluate(float t)
        {
            t = Mathf.Clamp01(t);
            switch (m_Style)
            {
                case Style.EaseInOut: return t * t * (3f - 2f * t);
                case Style.EaseIn: return t + t * t - t * t * t;
                case Style.EaseOut: return 2f * t * t - t * t * t;
                case Style.HardIn: return t * t;
                case Style.HardOut: return 2f * t - t * t;
                case Style.Cut: return 1f;
                default: return t;
            }
        }
    }
}
