// Stand-in for the Unity engine: BoxCollider, a box of the given size around its center, in the transform's space.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal override Vector3 ClosestPointAt(Vector3 point, Vector3 position, Quaternion rotation)
        {
            Vector3 scale = Scale;
            Vector3 c = Vector3.Scale(center, scale);
            Vector3 half = Abs(Vector3.Scale(size, scale)) * 0.5f;
            Vector3 local = Quaternion.Inverse(rotation) * (point - position) - c;
            Vector3 clamped = Vector3.Max(-half, Vector3.Min(half, local));
            if (clamped == local) return point;
            return position + rotation * (clamped + c);
        }

        internal override Bounds BoundsAt(Vector3 position, Quaternion rotation)
        {
            Vector3 scale = Scale;
            Vector3 c = position + rotation * Vector3.Scale(center, scale);
            Vector3 half = Abs(Vector3.Scale(size, scale)) * 0.5f;
            // The extents of a rotated box: each world axis takes the absolute projections of the box's half axes.
            Vector3 x = Abs(rotation * new Vector3(half.x, 0f, 0f));
            Vector3 y = Abs(rotation * new Vector3(0f, half.y, 0f));
            Vector3 z = Abs(rotation * new Vector3(0f, 0f, half.z));
            return new Bounds(c, (x + y + z) * 2f);
        }
    }
}
