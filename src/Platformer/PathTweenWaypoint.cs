using UnityEngine;

namespace Platformer {
	/// <summary>
	/// A stretch of the follow cart's path, in path units, over which PathTweenCamera eases the
	/// camera onto the waypoint's position and rotation.
	/// </summary>
	[System.Serializable]
	public struct PathTweenWaypoint {
		public float startPathPosition;
		public float endPathPosition;
		public Transform waypoint;
	}
}
