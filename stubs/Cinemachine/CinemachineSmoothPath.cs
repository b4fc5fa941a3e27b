// Stand-in for Cinemachine: CinemachineSmoothPath, a path through a list of waypoints.
using System;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineSmoothPath : CinemachinePathBase
    {
        [Serializable]
        public struct Waypoint
        {
            /// <summary>
            /// A waypoint here holds a position only; Cinemachine's also has a roll.
            /// </summary>
            public Vector3 position;
        }

        public bool m_Looped;
        public Waypoint[] m_Waypoints = new Waypoint[0];

        public override bool Looped => m_Looped;
        protected override int WaypointCount => m_Waypoints == null ? 0 : m_Waypoints.Length;
        protected override Vector3 LocalWaypoint(int index) => m_Waypoints[index].position;
    }
}
