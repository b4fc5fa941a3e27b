/*
 * Carries one frame of movement input to the character controller, either player axis and button
 * values or a NavMesh path with a speed cap.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Platformer.Components {
	public struct CharacterControllerInputs {
		public Vector2 directionalInput;
		public bool jumpInputDown;
		public bool jumpInputHeld;
		public bool jumpInputUp;
		public bool crouching;
		public bool crouchUp;
		public bool sprinting;
		public NavMeshPath goToPoint;
		public bool validPath;
		public float maxSpeed;


		/// <summary>
		/// Read from Camera.main on each access.
		/// </summary>
		public Quaternion cameraRotation {
			get {
				return Camera.main.transform.rotation;
			}
		}

		/// <summary>
		/// Resets to no movement, no path and a speed fraction of 1.
		/// </summary>
		public void SetAllFalse() {
			directionalInput = Vector2.zero;
			jumpInputDown = false;
			jumpInputHeld = false;
			jumpInputUp = false;
			crouching = false;
			sprinting = false;
			goToPoint = null;
			validPath = false;
			maxSpeed = 1f;
		}
	}
}
