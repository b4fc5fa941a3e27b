/*
 * Trigger volume that, when a collider tagged "Player" enters or leaves, gives that character a
 * dolly cart and a path-following flag, then asks CameraOperator to blend to a virtual camera with
 * the configured style and time. Enter and exit are configured and toggled separately. Each runs
 * only while CameraOperator reports an active virtual camera. On exit, the enter camera's priority
 * can be lowered before blending to the exit camera. In the editor, OnDrawGizmos draws the
 * trigger's box.
 */
using UnityEngine;
using Platformer.Components;
using Cinemachine;
using DG.Tweening;

namespace Platformer {
	/// <summary>
	/// Allows you to override the switch to a new camera such that
	/// you can add a custom transition X times the normal length.
	/// </summary>
	public class OverrideCameraTrigger : MonoBehaviour {
		
		/// <summary>
		/// Style and duration passed to CameraOperator.CameraTween on enter; a Cut style also makes
		/// the character run OnCameraCut.
		/// </summary>
		[Tooltip("Blend type used for the camera transition in.")]
		public CinemachineBlendDefinition blendOnEnter = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, 2f);

		[Tooltip("Blend type used for the camera transition out.")]
		public CinemachineBlendDefinition blendOnExit = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, 2f);
		
		[Header("On Trigger Enter")]
		public bool enableOnEnterCheck = true;

		/// <summary>
		/// Camera blended to on enter; when null, only the character's cart and path settings
		/// change.
		/// </summary>
		public CinemachineVirtualCamera vCam;
		
		[Tooltip("If this field is not null, the target cart will track the closest point to the player.")]
		public CinemachineDollyCart cart;
		
		[Tooltip("If true, the player will be forced to follow the given cart's path.")]
		public bool followPath;

		/// <summary>
		/// When set, the enter camera's LookAt is pointed at the entering character's transform.
		/// </summary>
		public bool setLookatTargetEnter;
		
		[Header("On Trigger Exit")]
		public bool enableOnExitCheck = true;

		public CinemachineVirtualCamera vCamOnExit;
		
		[Tooltip("If this field is not null, the target cart will track the closest point to the player.")]
		public CinemachineDollyCart cartOnExit;
		
		[Tooltip("If true, the player will be forced to follow the given cart's path.")]
		public bool followPathOnExit;

		public bool setLookatTargetExit;

		void OnTriggerEnter(Collider other) {
			// The tag is read from the collider's own GameObject. If the brain has no active
			// camera, everything is skipped, including the cart changes.
			if (enableOnEnterCheck && other.tag == "Player" && CameraOperator.brainHasActiveVirtualCamera) {
				Debug.Log("Player entered trigger", this);

				var target = other.GetComponent<BaseCharacterController3D>();
				if (target != null) {
					// OnCameraCut is called before the new cart is assigned, so the character
					// still holds its previous cart at that moment.
					if (blendOnEnter.m_Style == CinemachineBlendDefinition.Style.Cut) {
						target.OnCameraCut();
					}
					// Assigned even when the field is null, which clears any cart set by an
					// earlier trigger.
					target.cart = cart;
					target.followCinemachinePath = followPath;
				}

				// Set follow camera if its assigned
				if (vCam != null) {
					CameraOperator.CameraTween(vCam, blendOnEnter.m_Style, blendOnEnter.m_Time);
					if (setLookatTargetEnter && target != null) vCam.LookAt = target.transform;
				}

			}
		}

		void OnTriggerExit(Collider other) {
			if (enableOnExitCheck && other.tag == "Player" && CameraOperator.brainHasActiveVirtualCamera) {
				Debug.Log("Player exited trigger", this);

				var target = other.GetComponent<BaseCharacterController3D>();
				if (target != null) {
					if (blendOnExit.m_Style == CinemachineBlendDefinition.Style.Cut) {
						target.OnCameraCut();
					}
					// Replaces whatever the enter side set; a null cartOnExit clears the
					// character's cart.
					target.cart = cartOnExit;
					target.followCinemachinePath = followPathOnExit;
				}

				// Set follow camera if its assigned
				if (vCamOnExit != null) {
					// The check reads the currently active camera, not vCam. For example, if the
					// active camera is at priority 20 and vCam is set, vCam drops to 5 before the
					// exit blend. At priority 15 or lower, vCam keeps its priority.
					if (vCam != null &&
					    CameraOperator.ActiveVirtualCamera.Priority > 15) {
						vCam.Priority = 5;
					}
					CameraOperator.CameraTween(vCamOnExit, blendOnExit.m_Style, blendOnExit.m_Time);
					if (setLookatTargetExit && target != null) vCamOnExit.LookAt = target.transform;
				}

			}
		}

		// set the gizmo cube to the size of the collider so its easy to visualize
		void OnDrawGizmos() {
			// The matrix is built from the collider's world position, rotation and lossy scale, so
			// the local center and size draw in place. Without a BoxCollider, a unit cube is drawn
			// at the transform instead.
			var collider = GetComponent<BoxCollider>();
			Gizmos.color = new Color(0f, 0f, 1f, 0.5f);
			if(collider != null) {
				Gizmos.matrix = Matrix4x4.TRS (collider.transform.position, collider.transform.rotation, collider.transform.lossyScale);
				Gizmos.DrawCube(collider.center, collider.size);
				return;
			}
			// default to point
			Gizmos.matrix = this.transform.localToWorldMatrix;
			Gizmos.DrawCube(Vector3.zero , Vector3.one);
		}
		
	}	
}
