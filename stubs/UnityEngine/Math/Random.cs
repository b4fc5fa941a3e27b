// Stand-in for the Unity engine: Random, a seeded xorshift128 generator (deterministic: same seed, same sequence).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint s0, s1, s2, s3;

        /// <summary>
        /// The generator starts at seed 0 and goes back to seed 0 whenever StandIn.Host.Resetting
        /// fires, so every run repeats the same sequence; Unity instead seeds its generator from an
        /// arbitrary value at startup.
        /// </summary>
        static Random()
        {
            InitState(0);
            StandIn.Host.Resetting += () => InitState(0);
        }

        public static void InitState(int seed)
        {
            s0 = (uint)seed;
            s1 = s0 * 1812433253u + 1u;
            s2 = s1 * 1812433253u + 1u;
            s3 = s2 * 1812433253u + 1u;
        }

        static uint NextUInt()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        /// A float in [0, 1], both ends included.
        public static float value => (NextUInt() & 0x7FFFFFu) / (float)0x7FFFFF;

        /// min and max both included.
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        /// min included, max excluded; min when they are equal.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive < maxExclusive)
                return (int)(minInclusive + (long)(NextUInt() % (ulong)((long)maxExclusive - minInclusive)));
            return (int)(minInclusive - (long)(NextUInt() % (ulong)((long)minInclusive - maxExclusive)));
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = value * Mathf.PI * 2f;
                float radius = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = value * 2f - 1f;
                float angle = value * Mathf.PI * 2f;
                float r = Mathf.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3(Mathf.Cos(angle) * r, Mathf.Sin(angle) * r, z);
            }
        }

        public static Quaternion rotation
        {
            get
            {
                // Uniform random rotation (Shoemake).
                float u1 = value, u2 = value * Mathf.PI * 2f, u3 = value * Mathf.PI * 2f;
                float a = Mathf.Sqrt(1f - u1), b = Mathf.Sqrt(u1);
                return new Quaternion(a * Mathf.Sin(u2), a * Mathf.Cos(u2), b * Mathf.Sin(u3), b * Mathf.Cos(u3));
            }
        }
    }
}
