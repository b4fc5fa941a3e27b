// Stand-in for the Unity engine: CapsuleCollider, a capsule of the given height and radius along an axis of the
// transform (direction 0 = x, 1 = y, 2 = z).
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        /// The ends of the capsule's inner segment and its radius, in world space.
        internal void Segment(Vector3 position, Quaternion rotation, out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 scale = Abs(Scale);
            Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            float axisScale = direction == 0 ? scale.x : direction == 2 ? scale.z : scale.y;
            float sideScale = direction == 0 ? Mathf.Max(scale.y, scale.z) : direction == 2 ? Mathf.Max(scale.x, scale.y) : Mathf.Max(scale.x, scale.z);
            r = Mathf.Abs(radius) * sideScale;
            float half = Mathf.Max(0f, Mathf.Abs(height) * axisScale * 0.5f - r);
            Vector3 c = position + rotation * Vector3.Scale(center, Scale);
            Vector3 w = rotation * axis;
            a = c - w * half;
            b = c + w * half;
        }

        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len = ab.sqrMagnitude;
            if (len < 1e-12f) return a;
            float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
            return a + ab * t;
        }

        internal override Vector3 ClosestPointAt(Vector3 point, Vector3 position, Quaternion rotation)
        {
            Segment(position, rotation, out Vector3 a, out Vector3 b, out float r);
            Vector3 s = ClosestOnSegment(a, b, point);
            Vector3 d = point - s;
            if (d.sqrMagnitude <= r * r) return point;
            return s + d.normalized * r;
        }

        internal override Bounds BoundsAt(Vector3 position, Quaternion rotation)
        {
            Segment(position, rotation, out Vector3 a, out Vector3 b, out float r);
            var result = new Bounds(a, Vector3.zero);
            result.Encapsulate(b);
            result.extents += Vector3.one * r;
            return result;
        }
    }
}
