// Stand-in for Cinemachine: CinemachinePathBase, a path through waypoints in the path object's
// local space. Native path units count waypoints (1.5 is halfway from the second to the third);
// Distance measures along the path; Normalized runs 0..1 over its length. Points between two
// waypoints lie on the straight line between them.
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachinePathBase : MonoBehaviour
    {
        public enum PositionUnits { PathUnits, Distance, Normalized }

        public abstract bool Looped { get; }
        protected abstract int WaypointCount { get; }
        protected abstract Vector3 LocalWaypoint(int index);

        public float MaxPos => WaypointCount < 2 ? 0f : Looped ? WaypointCount : WaypointCount - 1;

        /// <summary>
        /// Sums the straight segment lengths anew on each read, and ToNativePathUnits and
        /// FromPathNativeUnits do the same. Cinemachine reads these from a distance cache sampled
        /// at the path's resolution.
        /// </summary>
        public float PathLength
        {
            get
            {
                float length = 0f;
                for (int i = 0; i < (int)MaxPos; i++)
                    length += Vector3.Distance(WorldWaypoint(i), WorldWaypoint(i + 1));
                return length;
            }
        }

        public float StandardizePos(float pos)
        {
            float max = MaxPos;
            if (Looped && max > 0f)
            {
                pos %= max;
                return pos < 0f ? pos + max : pos;
            }
            return Mathf.Clamp(pos, 0f, max);
        }

        public Vector3 EvaluatePosition(float pos)
        {
            if (WaypointCount == 0)
                return transform.position;
            pos = StandardizePos(pos);
            int i = Mathf.Min((int)pos, Mathf.Max(0, (int)MaxPos - 1));
            float t = pos - i;
            return Vector3.Lerp(WorldWaypoint(i), WorldWaypoint(i + 1), t);
        }

        public Vector3 EvaluateTangent(float pos)
        {
            if (WaypointCount < 2)
                return transform.rotation * Vector3.forward;
            pos = StandardizePos(pos);
            int i = Mathf.Min((int)pos, (int)MaxPos - 1);
            return WorldWaypoint(i + 1) - WorldWaypoint(i);
        }

        /// <summary>
        /// No waypoint roll is applied. Cinemachine's paths turn this result about the tangent by
        /// the roll.
        /// </summary>
        public Quaternion EvaluateOrientation(float pos)
        {
            Vector3 tangent = EvaluateTangent(pos);
            if (tangent.sqrMagnitude < 0.000001f)
                return transform.rotation;
            return Quaternion.LookRotation(tangent, transform.up);
        }

        // The closest point of the path to p, in native units. searchRadius < 0 searches every segment.
        public float FindClosestPoint(Vector3 p, int startSegment, int searchRadius, int stepsPerSegment)
        {
            // stepsPerSegment is ignored. Each straight segment is projected onto exactly, where
            // Cinemachine samples each segment that many steps.
            int segments = (int)MaxPos;
            if (segments < 1)
                return 0f;
            int first = 0, last = segments - 1;
            if (searchRadius >= 0)
            {
                first = startSegment - searchRadius;
                last = startSegment + searchRadius;
            }
            float best = 0f, bestDistance = float.MaxValue;
            for (int s = first; s <= last; s++)
            {
                int i = Looped ? ((s % segments) + segments) % segments : s;
                if (i < 0 || i >= segments)
                    continue;
                Vector3 a = WorldWaypoint(i), b = WorldWaypoint(i + 1);
                Vector3 ab = b - a;
                float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude) : 0f;
                float d = (a + ab * t - p).sqrMagnitude;
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = i + t;
                }
            }
            return best;
        }

        public float ToNativePathUnits(float pos, PositionUnits units)
        {
            if (units == PositionUnits.PathUnits)
                return pos;
            float length = PathLength;
            float distance = units == PositionUnits.Normalized ? pos * length : pos;
            if (Looped && length > 0f)
            {
                distance %= length;
                if (distance < 0f)
                    distance += length;
            }
            if (distance <= 0f)
                return 0f;
            for (int i = 0; i < (int)MaxPos; i++)
            {
                float segment = Vector3.Distance(WorldWaypoint(i), WorldWaypoint(i + 1));
                if (distance <= segment)
                    return segment > 0f ? i + distance / segment : i;
                distance -= segment;
            }
            return MaxPos;
        }

        public float FromPathNativeUnits(float pos, PositionUnits units)
        {
            if (units == PositionUnits.PathUnits)
                return pos;
            pos = StandardizePos(pos);
            float distance = 0f;
            int whole = (int)pos;
            for (int i = 0; i < whole && i < (int)MaxPos; i++)
                distance += Vector3.Distance(WorldWaypoint(i), WorldWaypoint(i + 1));
            if (whole < (int)MaxPos)
                distance += (pos - whole) * Vector3.Distance(WorldWaypoint(whole), WorldWaypoint(whole + 1));
            if (units == PositionUnits.Normalized)
            {
                float length = PathLength;
                return length > 0f ? distance / length : 0f;
            }
            return distance;
        }

        Vector3 WorldWaypoint(int index)
        {
            return transform.TransformPoint(LocalWaypoint(index % WaypointCount));
        }
    }
}
