// Stand-in for the Unity engine: UnityEngine.AI.NavMesh. The navigation mesh is one open plane of the built-in
// "Walkable" area covering the world: paths are straight lines and a ray crosses it unobstructed.
using System;

namespace UnityEngine.AI
{
    public static class NavMesh
    {
        // The areas Unity defines in every project; the index is the area's bit in an area mask.
        static readonly string[] areaNames = { "Walkable", "Not Walkable", "Jump" };
        const int walkableArea = 0;

        /// The index of the named area, -1 when there is none.
        public static int GetAreaFromName(string areaName) => Array.IndexOf(areaNames, areaName);

        /// A straight path from source to target; none when the mask shuts out the walkable area.
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            if ((areaMask & (1 << walkableArea)) == 0)
            {
                path.corners = new Vector3[0];
                return false;
            }
            path.corners = new[] { sourcePosition, targetPosition };
            return true;
        }

        /// Traces a line over the mesh from source to target; true when it is stopped, which here is only when the
        /// mask shuts out the walkable area it starts on.
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            bool blocked = (areaMask & (1 << walkableArea)) == 0;
            Vector3 end = blocked ? sourcePosition : targetPosition;
            hit = new NavMeshHit
            {
                position = end,
                distance = Vector3.Distance(sourcePosition, end),
                hit = blocked,
                mask = 1 << walkableArea,
                normal = blocked ? (sourcePosition - targetPosition).normalized : Vector3.zero
            };
            return blocked;
        }
    }

    public class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int mask { get; set; }
        public bool hit { get; set; }
    }
}
