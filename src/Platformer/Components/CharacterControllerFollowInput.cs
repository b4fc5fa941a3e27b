/*
 * Moves a character toward a target: Start records the inspector target as the default follow
 * target and can switch to follow mode, and each frame the current mode's path is forwarded to the
 * controller.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Platformer.Components {
	public class CharacterControllerFollowInput : BaseCharacterControllerInput {
		[Header("Target Settings")]
		public GameObject target;
		public bool isFollowingTarget = true;

		protected override void Start() {
			base.Start();
			_defaultTarget = target;

			if (isFollowingTarget) {
				SetFollowNavType();
			}
		}

		protected override void Update() {
			base.Update();
		}

		protected override void CharacterInput() {
			// Tests the inspector field, not the follow target set later; when it is null, no
			// inputs are sent this frame.
			if (target != null) {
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
		}
	}
}
