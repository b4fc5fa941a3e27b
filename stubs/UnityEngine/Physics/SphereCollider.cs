// Stand-in for the Unity engine: SphereCollider, a sphere around its center, its radius scaled by the largest axis scale.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;

        Vector3 WorldCenter(Vector3 position, Quaternion rotation) => position + rotation * Vector3.Scale(center, Scale);
        float WorldRadius => Mathf.Abs(radius) * MaxComponent(Scale);

        internal override Vector3 ClosestPointAt(Vector3 point, Vector3 position, Quaternion rotation)
        {
            Vector3 c = WorldCenter(position, rotation);
            Vector3 d = point - c;
            float r = WorldRadius;
            if (d.sqrMagnitude <= r * r) return point;
            return c + d.normalized * r;
        }

        internal override Bounds BoundsAt(Vector3 position, Quaternion rotation)
            => new Bounds(WorldCenter(position, rotation), Vector3.one * (2f * WorldRadius));
    }
}
