/*
 * Drives an Animator from a small state machine. Each LateUpdate, a subclass's Animate sets the
 * state, and the base class then checks the Animator's current clip against the inspector list of
 * AnimationTypes. For a new state it resolves the clip name, works out the camera-relative facing
 * and writes it to the X and Y float parameters, then plays the clip once through the overridable
 * handlers. Start must run before LateUpdate, because it builds the two lookup tables the later
 * steps read. The class also creates FMOD event instances tagged with a surface parameter.
 */
using System.Collections.Generic;
using UnityEngine;
using Platformer.Common;
using FMODUnity;
using FMOD.Studio;
using DG.Tweening;

namespace Platformer.Character {
	[RequireComponent(typeof(Animator))]
	public abstract class BasePlatformerAnimator : MonoBehaviour {
		/// <summary>
		/// Inspector entry that links an Animator state name to a logical state and to the facing
		/// scheme used while that clip plays.
		/// </summary>
		[System.Serializable]
		public struct AnimationType {
			public string name;
			public AnimationState state;
			public AnimatorTurnaroundType turnaroundType;
		}
		public List<AnimationType> AnimationTypes;

		// Unique state for left/right front/back
		protected enum Orientation {
			F, B, R, L, FR, FL, BR, BL
		}

		public Transform rootTransform;

		// References
		protected Vector3 defaultScale;
		protected Animator animator;

		// Orientation data
		protected Orientation orientation = Orientation.F;
		/// <summary>
		/// Signed angle in degrees, from -180 to 180, between the camera's forward and the root's
		/// forward on the XZ plane; positive values map to right-side orientations.
		/// </summary>
		protected float orientationAngle;

		// Name for current animation
		protected string currentAnimationName;
		/// <summary>
		/// Clip played by Custom; an empty string means no custom clip is active.
		/// </summary>
		protected string customAnimationName;

		// Data about its direction scheme
		protected AnimatorTurnaroundType currentTurnaroundType;

		// State machine data
		protected AnimationState state;
		/// <summary>
		/// State seen at the end of the previous LateUpdate; comparing against it makes handlers
		/// fire only once per change.
		/// </summary>
		protected AnimationState oldState;
		/// <summary>
		/// The by-state table skips Transition entries, so several transition clips can share that
		/// state while each stays findable by its hashed name in the table below.
		/// </summary>
		protected Dictionary<AnimationState, AnimationType> animationTypesByState = new Dictionary<AnimationState, AnimationType>();
		protected Dictionary<int, AnimationType> animationTypesByHash = new Dictionary<int, AnimationType>();

		protected abstract void Animate();

		public AnimatorStateInfo currentAnimationState {
			get {
				return animator.GetCurrentAnimatorStateInfo(0);
			}
		}

		public bool isIdle {
			get {
				return state == AnimationState.Idle;
			}
		}

		public bool isRun {
			get {
				return state == AnimationState.Run;
			}
		}

		public bool isJumpUp {
			get {
				return state == AnimationState.JumpUp;
			}
		}

		public bool isJumpDown {
			get {
				return state == AnimationState.JumpDown;
			}
		}

		public bool isWallHang {
			get {
				return state == AnimationState.WallHang;
			}
		}

		public bool isSkid {
			get {
				return state == AnimationState.Skid;
			}
		}

		public void SetState(AnimationState animationState) {
			state = animationState;
		}

		public void SetCustomAnimation(string animationName) {
			state = AnimationState.Custom;
			customAnimationName = animationName;
		}

		/// <summary>
		/// Clears only the name; the state stays Custom, so UsingCustomAnimation turns false but no
		/// state change happens.
		/// </summary>
		public void ResetCustomAnimation() {
			customAnimationName = "";
		}

		public bool UsingCustomAnimation() {
			return (state == AnimationState.Custom) && (customAnimationName != "");
		}

		protected virtual void Start() {
			animator = GetComponent<Animator>();
			state = AnimationState.Idle;
			defaultScale = transform.localScale;
			// Dictionary.Add throws on a repeated key, so two entries with the same name, or two
			// non-Transition entries with the same state, stop Start at that entry.
			foreach (AnimationType at in AnimationTypes) {
				if (at.state != AnimationState.Transition)
					animationTypesByState.Add(at.state, at);
				animationTypesByHash.Add(Animator.StringToHash(at.name), at);
			}
		}

		/// <summary>
		/// Animate runs first so that the subclass's state for this frame is what the checks below
		/// compare with oldState.
		/// </summary>
		protected virtual void LateUpdate() {
			Animate();

			AnimationType at;

			// Get the type of animation by animation name, and its turnaround type
			if (animationTypesByHash.TryGetValue(animator.GetCurrentAnimatorStateInfo(0).shortNameHash, out at)) {
				currentTurnaroundType = at.turnaroundType;
			}
			// Else if we don't have the animation...
			else {
				state = AnimationState.Invalid;
				currentAnimationName = "Invalid";
			}

			// Get the animation name only if the state is new
			if (oldState != state) {
				// A state with no list entry, such as Custom when no entry uses it, also falls to
				// Invalid, so its handler never runs.
				if (animationTypesByState.TryGetValue(state, out at)) {
					currentAnimationName = at.name;
				}
				// Else if we don't have the animation...
				else {
					state = AnimationState.Invalid;
					currentAnimationName = "Invalid";
				}
			}

			// Get orientation
			GetOrientation();

			// Define what happens on certain states
			if (oldState != state) {
				switch (state) {
					case AnimationState.Idle:
						Idle();
						break;
					case AnimationState.Run:
						Run();
						break;
					case AnimationState.JumpUp:
						JumpUp();
						break;
					case AnimationState.JumpDown:
						JumpDown();
						break;
					case AnimationState.WallHang:
						WallHang();
						break;
					case AnimationState.Skid:
						Skid();
						break;
					case AnimationState.Custom:
						Custom();
						break;
					default:
						Invalid();
						break;
				}
			}

			// Save the old state for another check for a fresh state
			oldState = state;
		}

		private void GetOrientation() {
			// Projecting both forwards onto XZ ignores pitch; with the root facing the camera's
			// own direction the angle is near 0 (back view), and with the root facing the camera
			// it is near ±180 (front view).
			orientationAngle = Vector3.SignedAngle(((Camera.main.transform.forward).onlyXZ()), (rootTransform.forward).onlyXZ(), Vector3.up);

			// Billboard leaves orientation unchanged; the other schemes split the circle into
			// sectors, and exactly 0 falls into the negative branch and gives B.
			if (currentTurnaroundType != AnimatorTurnaroundType.Billboard) {
				if (orientationAngle > 0) {
					// Eight-way uses 45° sectors centred on the eight directions; for example 100°
					// lies in (67.5, 112.5] and gives R.
					if (currentTurnaroundType == AnimatorTurnaroundType.EightWay) {
						if (orientationAngle <= 22.5 && orientationAngle > 0) {
							orientation = Orientation.B;
						} else if (orientationAngle > 22.5 && orientationAngle <= 67.5) {
							orientation = Orientation.BR;
						} else if (orientationAngle > 67.5 && orientationAngle <= 112.5) {
							orientation = Orientation.R;
						} else if (orientationAngle > 112.5 && orientationAngle <= 157.5) {
							orientation = Orientation.FR;
						} else if (orientationAngle > 157.5) {
							orientation = Orientation.F;
						}
					} else if (currentTurnaroundType == AnimatorTurnaroundType.FourWayPerpendicular) {
						// Four-way sectors are uneven: back covers 0–50°, side 50–140° and front
						// beyond 140°, mirrored for negative angles.
						if (orientationAngle <= 50 && orientationAngle > 0) {
							orientation = Orientation.B;
						} else if (orientationAngle > 50 && orientationAngle <= 140) {
							orientation = Orientation.R;
						} else if (orientationAngle > 140) {
							orientation = Orientation.F;
						}
					} else if (currentTurnaroundType == AnimatorTurnaroundType.TwoWayLeftRight) {
						// Two-way picks only the diagonals, split at 67.5°, so 30° gives BR and
						// 120° gives FR.
						if (orientationAngle <= 67.5 && orientationAngle > 0) {
							orientation = Orientation.BR;
						} else if (orientationAngle > 67.5) {
							orientation = Orientation.FR;
						}
					}
				} else {
					if (currentTurnaroundType == AnimatorTurnaroundType.EightWay) {
						if (orientationAngle > -22.5 && orientationAngle <= 0) {
							orientation = Orientation.B;
						} else if (orientationAngle <= -22.5 && orientationAngle > -67.5) {
							orientation = Orientation.BL;
						} else if (orientationAngle <= -67.5 && orientationAngle > -112.5) {
							orientation = Orientation.L;
						} else if (orientationAngle <= -112.5 && orientationAngle > -157.5) {
							orientation = Orientation.FL;
						} else if (orientationAngle <= -157.5) {
							orientation = Orientation.F;
						}
					} else if (currentTurnaroundType == AnimatorTurnaroundType.FourWayPerpendicular) {
						if (orientationAngle > -50 && orientationAngle <= 0) {
							orientation = Orientation.B;
						} else if (orientationAngle <= -50 && orientationAngle > -140) {
							orientation = Orientation.L;
						} else if (orientationAngle <= -140) {
							orientation = Orientation.F;
						}
					} else if (currentTurnaroundType == AnimatorTurnaroundType.TwoWayLeftRight) {
						if (orientationAngle > -67.5 && orientationAngle <= 0) {
							orientation = Orientation.BL;
						} else if (orientationAngle <= -67.5) {
							orientation = Orientation.FL;
						}
					}
				}
			}

			SetOrientationParam();
		}

		/// <summary>
		/// Y is 1 for front, -1 for back and 0 for pure side views, while X is 1 for every side or
		/// diagonal, so left and right variants write the same pair; Billboard writes (0,0).
		/// </summary>
		private void SetOrientationParam() {
			Vector2 val = new Vector2Int(0, 0);

			if (currentTurnaroundType != AnimatorTurnaroundType.Billboard) {
				switch (orientation) {
					case Orientation.FL:
						val = new Vector2Int(1, 1);
						break;
					case Orientation.F:
						val = new Vector2Int(0, 1);
						break;
					case Orientation.FR:
						val = new Vector2Int(1, 1);
						break;
					case Orientation.R:
						val = new Vector2Int(1, 0);
						break;
					case Orientation.BR:
						val = new Vector2Int(1, -1);
						break;
					case Orientation.B:
						val = new Vector2Int(0, -1);
						break;
					case Orientation.BL:
						val = new Vector2Int(1, -1);
						break;
					case Orientation.L:
						val = new Vector2Int(1, 0);
						break;
				}
			}

			animator.SetFloat("X", val.x);
			animator.SetFloat("Y", val.y);
		}

		/// <summary>
		/// Each handler re-sets the state and plays the name resolved earlier this frame; an
		/// override that skips the base call skips the Play as well.
		/// </summary>
		protected virtual void Idle() {
			SetState(AnimationState.Idle);
			animator.Play(currentAnimationName);
		}

		protected virtual void Run() {
			SetState(AnimationState.Run);
			animator.Play(currentAnimationName);
		}

		protected virtual void JumpUp() {
			SetState(AnimationState.JumpUp);
			animator.Play(currentAnimationName);
		}

		protected virtual void JumpDown() {
			SetState(AnimationState.JumpDown);
			animator.Play(currentAnimationName);
		}

		protected virtual void WallHang() {
			SetState(AnimationState.WallHang);
			animator.Play(currentAnimationName);
		}

		protected virtual void Skid() {
			SetState(AnimationState.Skid);
			animator.Play(currentAnimationName);
		}

		/// <summary>
		/// Plays the stored custom name rather than a name resolved from the list.
		/// </summary>
		protected virtual void Custom() {
			animator.Play(customAnimationName);
		}

		protected virtual void Invalid() { }

		/// <summary>
		/// Maps a surface tag to the FMOD surface value: Grass gives 1, while Concrete, an empty
		/// tag and any other tag give 0.
		/// </summary>
		protected float SurfaceTag(string tag = "") {
			switch (tag) {
				case "Concrete":
					return 0f;
				case "Grass":
					return 1f;
				default:
					return 0f;
			}
		}

		/// <summary>
		/// Attaches the new instance to this transform so it follows the object, sets its surface
		/// parameter and returns it without starting it.
		/// </summary>
		protected EventInstance CreateInstanceSurfaceTag(EventReference eventRef, string surfaceTag) {
			EventInstance instance = RuntimeManager.CreateInstance(eventRef);
			RuntimeManager.AttachInstanceToGameObject(instance, transform);

			instance.setParameterByName("surface", SurfaceTag(surfaceTag));
			return instance;
		}
	}
}
