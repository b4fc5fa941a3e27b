// Stand-in for the Unity engine: AnimationCurve and Keyframe, evaluated as cubic Hermite segments between
// keys (infinite tangents step), clamped before the first and after the last key.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine
{
    [Serializable]
    [JsonObject(MemberSerialization.Fields)]
    public struct Keyframe
    {
        [SerializeField] [JsonProperty("time")] float m_Time;
        [SerializeField] [JsonProperty("value")] float m_Value;
        [SerializeField] [JsonProperty("inSlope")] float m_InTangent;
        [SerializeField] [JsonProperty("outSlope")] float m_OutTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent;
        }

        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InTangent; set => m_InTangent = value; }
        public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
    }

    [Serializable]
    [JsonObject(MemberSerialization.Fields)]
    public class AnimationCurve : IEquatable<AnimationCurve>
    {
        [SerializeField] [JsonProperty("m_Curve")] Keyframe[] m_Curve;

        public AnimationCurve() { m_Curve = new Keyframe[0]; }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        /// A copy of the keys, in time order; setting replaces them.
        public Keyframe[] keys
        {
            get => (Keyframe[])(m_Curve ?? new Keyframe[0]).Clone();
            set
            {
                var sorted = new List<Keyframe>(value ?? new Keyframe[0]);
                sorted.Sort((a, b) => a.time.CompareTo(b.time));
                m_Curve = sorted.ToArray();
            }
        }
        public int length => m_Curve?.Length ?? 0;
        public Keyframe this[int index] => m_Curve[index];

        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));
        public int AddKey(Keyframe key)
        {
            var list = new List<Keyframe>(m_Curve ?? new Keyframe[0]);
            foreach (Keyframe k in list) if (k.time == key.time) return -1;
            list.Add(key);
            list.Sort((a, b) => a.time.CompareTo(b.time));
            m_Curve = list.ToArray();
            return list.IndexOf(key);
        }

        /// <summary>
        /// Outside the key range this always holds the first or last value, as Unity does under its
        /// default clamp wrap mode; Unity's curve also has preWrapMode and postWrapMode settings
        /// and weighted tangents, which this stub does not model.
        /// </summary>
        public float Evaluate(float time)
        {
            Keyframe[] k = m_Curve;
            if (k == null || k.Length == 0) return 0f;
            if (k.Length == 1 || time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 0;
            while (time > k[i + 1].time) i++;
            Keyframe a = k[i], b = k[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float t = (time - a.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            float m0 = a.outTangent * dt, m1 = b.inTangent * dt;
            return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * m0 + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * m1;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }
        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
            => Linear(timeStart, value, timeEnd, value);

        public bool Equals(AnimationCurve other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (length != other.length) return false;
            for (int i = 0; i < length; i++)
                if (!m_Curve[i].Equals(other.m_Curve[i])) return false;
            return true;
        }
        public override bool Equals(object o) => o is AnimationCurve c && Equals(c);
        public override int GetHashCode() => length;
    }
}
