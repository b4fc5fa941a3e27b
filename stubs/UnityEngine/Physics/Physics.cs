// Stand-in for the Unity engine: Physics queries. Colliders are tested by their world bounds; layer masks are ints.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        internal const int AllLayers = -1;

        /// Every live collider whose bounds come within the radius of the position, on a layer of the mask.
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var found = new List<Collider>();
            foreach (Collider c in PhysicsWorld.Query(layerMask, queryTriggerInteraction))
                if ((c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius) found.Add(c);
            return found.ToArray();
        }

        /// The point of the collider's shape, placed at the given pose, nearest to the point; the point itself when inside.
        public static Vector3 ClosestPoint(Vector3 point, Collider collider, Vector3 position, Quaternion rotation)
            => collider.ClosestPointAt(point, position, rotation);
    }
}
