// Stand-in for the Unity engine: Rect, an axis-aligned rectangle by position and size.
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine
{
    [Serializable]
    [JsonObject(MemberSerialization.Fields)]
    public struct Rect : IEquatable<Rect>
    {
        [SerializeField] [JsonProperty("x")] float m_XMin;
        [SerializeField] [JsonProperty("y")] float m_YMin;
        [SerializeField] [JsonProperty("width")] float m_Width;
        [SerializeField] [JsonProperty("height")] float m_Height;

        public Rect(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }

        public static Rect zero => new Rect(0f, 0f, 0f, 0f);

        public float x { get => m_XMin; set => m_XMin = value; }
        public float y { get => m_YMin; set => m_YMin = value; }
        public float width { get => m_Width; set => m_Width = value; }
        public float height { get => m_Height; set => m_Height = value; }
        public Vector2 position { get => new Vector2(m_XMin, m_YMin); set { m_XMin = value.x; m_YMin = value.y; } }
        public Vector2 size { get => new Vector2(m_Width, m_Height); set { m_Width = value.x; m_Height = value.y; } }
        public Vector2 center
        {
            get => new Vector2(x + m_Width / 2f, y + m_Height / 2f);
            set { m_XMin = value.x - m_Width / 2f; m_YMin = value.y - m_Height / 2f; }
        }
        public Vector2 min => new Vector2(xMin, yMin);
        public Vector2 max => new Vector2(xMax, yMax);
        /// <summary>
        /// With a negative width or height, these four give the lower and upper edge either way
        /// round, so Contains and Overlaps treat an inverted rect as normal. In Unity, xMin is the
        /// stored x and xMax is x + width, and all four can also be set; here they are read-only.
        /// </summary>
        public float xMin => Math.Min(m_XMin, m_XMin + m_Width);
        public float yMin => Math.Min(m_YMin, m_YMin + m_Height);
        public float xMax => Math.Max(m_XMin, m_XMin + m_Width);
        public float yMax => Math.Max(m_YMin, m_YMin + m_Height);

        public bool Contains(Vector2 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        public bool Contains(Vector3 point) => Contains((Vector2)point);
        public bool Overlaps(Rect other) => other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;

        public static bool operator ==(Rect lhs, Rect rhs) => lhs.Equals(rhs);
        public static bool operator !=(Rect lhs, Rect rhs) => !lhs.Equals(rhs);
        public bool Equals(Rect other) => x == other.x && y == other.y && width == other.width && height == other.height;
        public override bool Equals(object other) => other is Rect r && Equals(r);
        public override int GetHashCode() => x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1);

        public override string ToString()
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            return "(x:" + x.ToString("F2", ci) + ", y:" + y.ToString("F2", ci) + ", width:" + width.ToString("F2", ci) + ", height:" + height.ToString("F2", ci) + ")";
        }
    }
}
