// Stand-in for the Unity engine: Hash128, a 128-bit hash of a string, written as 32 hex digits.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    [Serializable]
    public struct Hash128 : IEquatable<Hash128>
    {
        ulong u64_0;
        ulong u64_1;

        public Hash128(ulong u64_0, ulong u64_1) { this.u64_0 = u64_0; this.u64_1 = u64_1; }

        public bool isValid => u64_0 != 0 || u64_1 != 0;

        public static Hash128 Compute(string data)
        {
            byte[] digest = MD5.HashData(Encoding.UTF8.GetBytes(data ?? ""));
            return new Hash128(BitConverter.ToUInt64(digest, 0), BitConverter.ToUInt64(digest, 8));
        }

        public override string ToString()
        {
            var sb = new StringBuilder(32);
            foreach (byte b in BitConverter.GetBytes(u64_0)) sb.Append(b.ToString("x2"));
            foreach (byte b in BitConverter.GetBytes(u64_1)) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        public bool Equals(Hash128 other) => u64_0 == other.u64_0 && u64_1 == other.u64_1;
        public override bool Equals(object obj) => obj is Hash128 h && Equals(h);
        public override int GetHashCode() => u64_0.GetHashCode() ^ u64_1.GetHashCode();
        public static bool operator ==(Hash128 a, Hash128 b) => a.Equals(b);
        public static bool operator !=(Hash128 a, Hash128 b) => !a.Equals(b);
    }
}
