/*
 * Moves, and optionally rotates, a virtual camera along a chain of waypoints, driven by the dolly
 * cart's position on its path rather than by time. Each LateUpdate finds the waypoint whose
 * start-to-end path range holds the cart. It turns the cart's place in that range into a
 * smoothstep fraction. It then blends from the previous waypoint's pose, or from the camera's
 * starting pose for the first waypoint, to the current one. Start must run first to capture that
 * starting pose.
 */
using UnityEngine;
using Cinemachine;

namespace Platformer {
	/// <summary>
	/// Cutscene overriding component that lets you un-paralell the camera
	/// from the follow cart's path.
	/// </summary>
	[RequireComponent(typeof(CinemachineVirtualCamera))]
	public class PathTweenCamera : MonoBehaviour {

		public CinemachineDollyCart followCart;
		public bool ignoreRotation = false;

		/// Waypoint rotation checking
		[HideInInspector]
		public PathTweenWaypoint[] waypoints;
		
		/// <summary>
		/// Index of the last waypoint whose range held the cart; it keeps its value when no range
		/// matches.
		/// </summary>
		private int currentWaypoint;
		private CinemachineVirtualCamera cam;
		private Vector3 startPos;
		private Quaternion startRot;

		void Start(){
			cam = GetComponent<CinemachineVirtualCamera>();
			startPos = transform.position;
			startRot = transform.rotation;
		}

		void LateUpdate () {
			// The first match wins, so where ranges overlap, the lower index is used.
			for (int i = 0; i < waypoints.Length; i++) {
				if(isBetween(followCart.m_Position, waypoints[i].startPathPosition, waypoints[i].endPathPosition)){
					currentWaypoint = i;
					break;
				}
			}
			float segmentProgress = GetNormalizedSegmentDistance(waypoints[currentWaypoint]);
			// A result of -1 means the cart is outside the kept waypoint's range, so the camera
			// stays where it last was.
			if(segmentProgress != -1){
				cam.transform.position = currentWaypoint > 0 ? Vector3.Lerp(waypoints[currentWaypoint-1].waypoint.position, waypoints[currentWaypoint].waypoint.position, segmentProgress)
					: Vector3.Lerp(startPos, waypoints[currentWaypoint].waypoint.position, segmentProgress);
					if(!ignoreRotation){
					cam.transform.rotation = currentWaypoint > 0 ? Quaternion.Slerp(waypoints[currentWaypoint-1].waypoint.rotation, waypoints[currentWaypoint].waypoint.rotation, segmentProgress)
						: Quaternion.Slerp(startRot, waypoints[currentWaypoint].waypoint.rotation, segmentProgress);}
			}
		}

		// Returns the normalized distance of the follow cart from this waypoint's position in path distance units from the previous waypoint
		float GetNormalizedSegmentDistance(PathTweenWaypoint waypoint){
			float pathDistance = Mathf.Abs(waypoint.endPathPosition-waypoint.startPathPosition);
			if(isBetween(followCart.m_Position, waypoint.startPathPosition, waypoint.endPathPosition)){
				// Computes the fraction t of the range covered, then eases it with smoothstep
				// 3t²−2t³. For a range of 10 to 20 with the cart at 15, t is 0.5 and the result is
				// 0.5. With the cart at 12.5, t is 0.25 and the result is 0.15625. Mathf.Abs
				// allows a start position greater than the end.
				float distance = Mathf.Abs(followCart.m_Position-waypoint.startPathPosition)/pathDistance;
				return distance*distance*(3 - 2*distance);
			}
			return -1f;
		}

		/// <summary>
		/// Inclusive at both ends, and the order of a and b does not matter.
		/// </summary>
		private bool isBetween(float num, float a, float b){
			return num <= Mathf.Max(a, b) && num >= Mathf.Min(a, b);
		}

	}	
}
