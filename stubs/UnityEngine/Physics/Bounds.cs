// Stand-in for the Unity engine: Bounds, an axis-aligned box in world space (colliders' and meshes' bounds).
namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center;
        Vector3 halfSize;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            halfSize = size * 0.5f;
        }

        public Vector3 size { get => halfSize * 2f; set => halfSize = value * 0.5f; }
        public Vector3 extents { get => halfSize; set => halfSize = value; }
        public Vector3 min => center - halfSize;
        public Vector3 max => center + halfSize;

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            halfSize = (max - min) * 0.5f;
            center = min + halfSize;
        }

        public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));

        public bool Intersects(Bounds other)
        {
            Vector3 a = min, b = max, c = other.min, d = other.max;
            return a.x <= d.x && b.x >= c.x && a.y <= d.y && b.y >= c.y && a.z <= d.z && b.z >= c.z;
        }

        public Vector3 ClosestPoint(Vector3 point) => Vector3.Min(Vector3.Max(point, min), max);
    }
}
