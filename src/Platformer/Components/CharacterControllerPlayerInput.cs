/*
 * Turns input from the first Rewired player into controller inputs; while the controller is
 * autonavigating, it runs waypoint or follow navigation instead. It also fades a shadow
 * projector's alpha toward a set value each frame.
 */
using System;
using UnityEngine;

namespace Platformer.Components {
	public class CharacterControllerPlayerInput : BaseCharacterControllerInput {
		// Public Data
		[Header("Player Settings")]
		public bool canJump = true;
		public bool canSprint = true;
		public bool canCrouch;
		public Projector shadowProjector;
		[Range(0f, 1f)]
		public float shadowAlpha;

		private bool isCrouching = false;
		private bool isSprinting = false;

		protected override void Start() {
			base.Start();
		}

		protected override void Update() {
			base.Update();

			// Shadows
			if (shadowProjector != null) {
				ShadowProjector();
			}
		}

		protected override void CharacterInput() {
			CharacterControllerInputs inputs = new CharacterControllerInputs();
			inputs.SetAllFalse();

			bool canMove;

			// Get input if the controller isn't being forced into anything...
			if (!controller.autoNavigate) {
				// Get input only if the player hasn't been frozen due to a yarn interaction
				canMove = QuaroRaController.playerCanMove;

				if (canMove) {
					inputs.directionalInput = new Vector2(rewired.GetAxisRaw("Horizontal"), rewired.GetAxisRaw("Vertical"));
					inputs.jumpInputDown = canJump && rewired.GetButtonDown("Jump");
					inputs.jumpInputHeld = canJump && rewired.GetButton("Jump");
					inputs.jumpInputUp = canJump && rewired.GetButtonUp("Jump");

					// Order matters: releasing Crouch clears it, holding it sets it, and a Toggle
					// Crouch press flips the result, so toggling while Crouch is held gives false
					// for that frame only.
					if (rewired.GetButtonUp("Crouch")) { isCrouching = false; }
					if (rewired.GetButton("Crouch")) { isCrouching = true; }
					if (rewired.GetButtonDown("Toggle Crouch")) { isCrouching = !isCrouching; }
					inputs.crouching = canCrouch && isCrouching;

					// Sprint also drops when the stick is below the ground-to-sprint speed ratio;
					// with 6 and 10, input under 0.6 ends sprinting.
					if (rewired.GetButtonUp("Sprint") || controller.GetCurrentReorientedInputVector().magnitude < controller.maxGroundMoveSpeed / controller.maxSprintMoveSpeed) { isSprinting = false; }
					if (rewired.GetButton("Sprint")) { isSprinting = true; }
					if (rewired.GetButtonDown("Toggle Sprint")) { isSprinting = !isSprinting; }
					inputs.sprinting = canSprint && isSprinting;
				}

				// Manual control clears validPath so any stored path is not followed.
				inputs.validPath = validPath = false;
			}
			// Otherwise return inputs that make the character go towards the destination
			else {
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

				inputs.goToPoint = navMeshPath;
				inputs.validPath = validPath;
			}

			// The speed cap applies in both modes.
			inputs.maxSpeed = maxSpeed;

			controller.SetInputs(ref inputs);
		}

		private void ShadowProjector() {
			Color shadowColor = shadowProjector.material.color;
			// Each frame, alpha moves 10 × frame time of the way toward shadowAlpha, about a sixth
			// of the gap at 60 frames per second, while RGB is kept.
			shadowProjector.material.color = Color.Lerp(shadowProjector.material.color, new Color(shadowColor.r, shadowColor.g, shadowColor.b, shadowAlpha), 10.0f * Time.deltaTime);
		}

		/// <summary>
		/// Re-applies the cap when the inspector value changes in the editor.
		/// </summary>
		private void OnValidate() {
			SetMaxSpeed(maximumSpeed);
		}
	}
}
