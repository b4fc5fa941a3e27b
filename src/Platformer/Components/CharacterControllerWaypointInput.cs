/*
 * Walks a character along a fixed list of waypoints with the chosen loop type, sends the base
 * class's navigation output to the controller each frame, and draws the waypoints in the editor
 * when selected.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Platformer.Components {
	public class CharacterControllerWaypointInput : BaseCharacterControllerInput {
		[Header("Loop Settings")]
		public CharacterControllerWaypointLoopTypes loopType;

		[HideInInspector]
		public CharacterControllerWaypoint[] waypoints;

		protected override void Start() {
			base.Start();
			// Loading the route also switches to waypoint mode; the first point is then requested
			// at full speed, and an empty list leaves no path.
			SetWaypoints(waypoints, loopType);
			if (waypoints.Length > 0) {
				SetGoToPoint(waypoints[0].position, 1f);
			}
		}

		protected override void Update() {
			base.Update();
		}

		protected override void CharacterInput() {
			CharacterControllerInputs inputs = new CharacterControllerInputs();
			inputs.SetAllFalse();

			switch (navType) {
				case NavigationType.WAYPOINT:
					WaypointNavigate();
					break;
				case NavigationType.FOLLOW:
					FollowTargetNavigate();
					break;
				default:
					break;
			}

			if (controller.autoNavigate) {
				inputs.goToPoint = navMeshPath;
				inputs.validPath = validPath;
				inputs.maxSpeed = maxSpeed;
			}

			controller.SetInputs(ref inputs);
		}

		/// <summary>
		/// Marks each waypoint with a translucent red cube 0.3 units wide.
		/// </summary>
		private void OnDrawGizmosSelected() {
			Gizmos.color = new Color(1f, 0f, 0f, 0.75f);

			foreach (CharacterControllerWaypoint wp in waypoints) {
				Gizmos.DrawCube(wp.position, new Vector3(0.3f, 0.3f, 0.3f));
			}
		}
	}
}
