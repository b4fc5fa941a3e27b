/*
 * Supplies per-frame inputs to the required BaseCharacterController3D, either from a subclass's
 * CharacterInput or from NavMesh autonavigation. Update checks whether the end of the current path
 * is reached and advances the path-scan timer. Unless the game is paused, it then calls
 * CharacterInput, which calls WaypointNavigate or FollowTargetNavigate according to navType. Both
 * of these route through SetGoToPoint, which computes navMeshPath and validPath for the
 * controller. An optional event ID tied to a speech bubble view is stored with a movement request
 * and removed from that view when the request finishes or is replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Platformer.Common;

namespace Platformer.Components {
	[RequireComponent(typeof(BaseCharacterController3D))]
	public abstract class BaseCharacterControllerInput : MonoBehaviour {
		// Settings
		[Tooltip("Allows or prevents a character from going across off-mesh links that require a jump.")]
		public bool canJumpWhileAutoNavigating = true;
		[Tooltip("Allows or prevents a character from going across off-mesh links that require a crouch.")]
		public bool canCrouchWhileAutoNavigating = true;
		[Tooltip("Fallback navigation type (i.e. behavior after a waypoint sequence is completed).")]
		public NavigationType defaultNavType = NavigationType.NONE;
		[Tooltip("Limit the maximum movement speed to a portion of avaliable speed.")]
		[Range(0f, 1f)]
		public float maximumSpeed = 1f;

		// String and event logic
		private string eventID = "";

		// References
		public BaseCharacterController3D controller;
		protected Rewired.Player rewired;

		// Autonavigation logic
		protected NavMeshPath navMeshPath;
		/// <summary>
		/// False stops path following; it is cleared when a path fails, on arrival and while
		/// waiting at a waypoint.
		/// </summary>
		protected bool validPath;
		protected NavigationType navType = NavigationType.NONE;
		/// <summary>
		/// Speed fraction handed to the controller; SetMaxSpeed caps it at 1.
		/// </summary>
		protected float maxSpeed = 1f;
		/// <summary>
		/// Cleared once a non-looping waypoint run ends, so the distance check in WaypointNavigate
		/// no longer counts the last waypoint as reached.
		/// </summary>
		private bool currentlyRunning = true;
		protected bool disableOnArrive = false;

		// Waypoints
		[Header("Waypoint Settings")]
		[Tooltip("How close to approach the waypoint before setting the next one.")]
		public float waypointArriveDistance = 0.5f;
		protected CharacterControllerWaypoint[] _waypoints;
		protected CharacterControllerWaypointLoopTypes _loopType;
		private int currentWaypoint = 0;
		private float currentWaitTime = 0;
		/// <summary>
		/// Latched by OnArriveAtWaypoint so the wait keeps counting even if the character drifts
		/// out of the arrive radius.
		/// </summary>
		private bool arrivedAtPoint = false;
		/// <summary>
		/// PingPong direction; true while walking back toward index 0.
		/// </summary>
		private bool backwards = false;

		// Follow Target
		[Header("Follow Settings")]
		[Tooltip("How far from the target the character can be before it should start moving.")]
		public float giveStartDistance = 1f;
		[Tooltip("How close to approach the target - should be smaller than start distance.")]
		public float giveArriveDistance = 0.5f;
		public float pathScanDelay = 1f;
		[Tooltip("How far from the target the controller can be before forcing a teleport. Deactivates teleport if the number is negative.")]
		public float maxFollowDistance = 12f;
		[Tooltip("How long before the forced teleport occurs.")]
		public float teleportTimer = 5f;
		protected GameObject _defaultTarget;
		protected GameObject _target;
		/// <summary>
		/// Counts up to pathScanDelay and stops there; FollowTargetNavigate resets it after
		/// recomputing a path, so following rescans at most once per delay.
		/// </summary>
		private float pathScanTimer;
		/// <summary>
		/// Reset to teleportTimer while within maxFollowDistance, and counted down by frame time
		/// while beyond it.
		/// </summary>
		private float teleportCountdown;

		// Events
		private bool hasEvent => eventID != "" && view != null;
		private DialogueSpeechBubbleView view;

		protected abstract void CharacterInput();

		protected virtual void Start() {
			rewired = Rewired.ReInput.players.GetPlayer(0);
			if (navMeshPath == null) {
				navMeshPath = new NavMeshPath();
			}
			SetMaxSpeed(maximumSpeed);
		}

		protected virtual void Update() {
			// Check if the end of the path is reached
			if (validPath && navMeshPath.corners.Length > 1) {
				if (Vector3.Distance(transform.position, navMeshPath.corners[navMeshPath.corners.Length - 1]) < waypointArriveDistance) {
					OnArriveAtPoint();
				}
			}

			// Scan path continuously
			pathScanTimer = pathScanTimer < pathScanDelay ? pathScanTimer + Time.deltaTime : pathScanTimer;

			// And if we're not frozen because some dialogue is happening
			if (!QuaroRaController.isPaused) {
				// Process inputs, but only essentials
				CharacterInput();
			}
		}

		public void SetPosition(Vector3 position) {
			controller.SetPosition(position);
		}

		public void LookAtPosition(Vector3 position, bool constant = false) {
			controller.EnableLookAtPosition(position, constant);
		}

		public void DisableLookAtPosition() {
			controller.DisableLookAtPosition();
		}

		/// <summary>
		/// Caps only the upper end, so 1.5 becomes 1 while 0.4 and negative values pass through
		/// unchanged.
		/// </summary>
		public void SetMaxSpeed(float speed) {
			maxSpeed = Mathf.Min(1f, speed);
		}

		public void SetGoToPoint(Vector3 goToPoint, float speed = 1f, string _eventID = "", DialogueSpeechBubbleView _view = null) {
			if (navMeshPath == null) {
				navMeshPath = new NavMeshPath();
			}

			// The previous path is kept so a failed recalculation can fall back to it instead of
			// leaving the character without a route.
			bool lastValidPath = validPath;
			NavMeshPath lastPath = navMeshPath;
			navMeshPath = new NavMeshPath();

			// Builds a NavMesh area bitmask, one bit per area index: Walkable is always set, and
			// Jump or Crouch only when allowed, while the Not walkable term adds 0; with Walkable
			// at 0, Jump at 2 and crouching off, the mask is 1 + 4 = 5.
			int fullPathMask = 0;

			// SetAutonavigate also clears validPath, so the CalculatePath result below decides
			// whether the controller moves.
			SetAutonavigate(true);
			controller.ResetNavMeshCorners();
			controller.SetAtAutoNavPoint(false);
			controller.SetCanJumpWhileAutoNavigating(canJumpWhileAutoNavigating);
			controller.SetCanCrouchWhileAutoNavigating(canCrouchWhileAutoNavigating);
			fullPathMask += 1 << NavMesh.GetAreaFromName("Walkable");
			fullPathMask += 0 << NavMesh.GetAreaFromName("Not walkable");
			fullPathMask += (canJumpWhileAutoNavigating ? 1 << NavMesh.GetAreaFromName("Jump") : 0 << NavMesh.GetAreaFromName("Jump"));
			fullPathMask += (canCrouchWhileAutoNavigating ? 1 << NavMesh.GetAreaFromName("Crouch") : 0 << NavMesh.GetAreaFromName("Crouch"));

			validPath = NavMesh.CalculatePath(transform.position, goToPoint, fullPathMask, navMeshPath);
			// A failed request while the last path was valid restores that path and keeps
			// validPath true.
			if (!validPath && lastValidPath && lastPath != null) {
				navMeshPath = lastPath;
				validPath = true;
			}

			SetMaxSpeed(speed);

			// Request event
			if (navType == NavigationType.NONE) {
				ResetEvent();
				eventID = _eventID;
				view = _view;
			}
		}

		public void SetAutonavigate(bool useAutonavigate) {
			controller.autoNavigate = useAutonavigate;
			validPath = false;
		}

		public void ResetEvent() {
			if (hasEvent) {
				// Removes this ID from the view's event collection before dropping both
				// references.
				view.eventID.Remove(eventID);
				eventID = "";
				view = null;
			}
		}

		public void SetDefaultNavType(NavigationType _navType) {
			defaultNavType = _navType;
		}

		/// <summary>
		/// For WAYPOINT a path to the current waypoint is issued again, which needs _waypoints set
		/// and currentWaypoint in range.
		/// </summary>
		public void ResetNavType() {
			navType = defaultNavType;
			_target = _defaultTarget;
			if (navType == NavigationType.NONE) {
				SetAutonavigate(false);
			}
			if (navType == NavigationType.WAYPOINT) {
				SetGoToPoint(_waypoints[currentWaypoint].position, _waypoints[currentWaypoint].speed);
			}
		}

		public void SetNoNavType() {
			navType = NavigationType.NONE;
		}

		public void SetWaypointNavType() {
			navType = NavigationType.WAYPOINT;
		}

		/// <summary>
		/// Replaces the route and resets all progress, including the wait timer and ping-pong
		/// direction, and swaps any previous event for the new one.
		/// </summary>
		public void SetWaypoints(CharacterControllerWaypoint[] waypoints, CharacterControllerWaypointLoopTypes loopType = CharacterControllerWaypointLoopTypes.None, bool _useWaypointNavType = true, string _eventID = "", DialogueSpeechBubbleView _view = null) {
			_waypoints = waypoints;
			_loopType = loopType;
			currentWaypoint = 0;
			currentWaitTime = 0;
			arrivedAtPoint = false;
			currentlyRunning = true;
			backwards = false;
			ResetEvent();
			eventID = _eventID;
			view = _view;

			if (_useWaypointNavType) {
				SetWaypointNavType();
			}
		}

		/// <summary>
		/// With an empty route, WaypointNavigate does nothing, because it requires at least one
		/// waypoint.
		/// </summary>
		public void ClearWaypoints() {
			_waypoints = new CharacterControllerWaypoint[0];
			_loopType = CharacterControllerWaypointLoopTypes.None;
		}

		public void WaypointNavigate() {
			if (_waypoints.Length > 0 && navType == NavigationType.WAYPOINT) {
				// Arrival counts when inside the arrive radius while still running, or once
				// latched by arrivedAtPoint.
				if ((Vector3.Distance(transform.position, _waypoints[currentWaypoint].position) < waypointArriveDistance && currentlyRunning) || arrivedAtPoint) {
					// validPath is true only on the first arrival frame, so OnArriveAtWaypoint
					// fires once per arrival; clearing it below stops the controller during the
					// wait.
					if (validPath) {
						OnArriveAtWaypoint();
					}

					validPath = false;
					// Wait time grows by frame time up to waitTime; a waitTime of 0 or less moves
					// on in the same frame.
					currentWaitTime = currentWaitTime < _waypoints[currentWaypoint].waitTime ? currentWaitTime + Time.deltaTime : currentWaitTime;

					if (currentWaitTime >= _waypoints[currentWaypoint].waitTime) {
						arrivedAtPoint = false;
						// Increment or decrement waypoints (decrements if it should backtrack)
						currentWaypoint = backwards ? currentWaypoint - 1 : currentWaypoint + 1;
						float sp = 1f;

						switch (_loopType) {

							// Move on to next waypoint after loop restarts
							case CharacterControllerWaypointLoopTypes.Loop:
								backwards = false;
								if (currentWaypoint >= _waypoints.Length) {
									currentWaypoint = 0;
								}

								sp = _waypoints[currentWaypoint].speed;
								// A speed of 0 or less falls back to full speed.
								sp = sp <= 0 ? 1f : sp;
								SetGoToPoint(_waypoints[currentWaypoint].position, sp);
								currentWaitTime = 0;
								break;

							// Reverse waypoints after ping pong ends
							case CharacterControllerWaypointLoopTypes.PingPong:
								// With four waypoints the order is 0,1,2,3,2,1,0,1…: stepping past
								// 3 jumps to 2 and reverses, and stepping below 0 jumps to 1; a
								// single waypoint stays at 0.
								if (currentWaypoint >= _waypoints.Length) {
									currentWaypoint = _waypoints.Length > 1 ? _waypoints.Length - 2 : 0;
									backwards = true;
								}
								if (currentWaypoint < 0) {
									currentWaypoint = _waypoints.Length > 1 ? 1 : 0;
									backwards = false;
								}

								sp = _waypoints[currentWaypoint].speed;
								sp = sp <= 0 ? 1f : sp;
								SetGoToPoint(_waypoints[currentWaypoint].position, sp);
								currentWaitTime = 0;
								break;

							// Stop moving forever after waypoints ends
							case CharacterControllerWaypointLoopTypes.None:
								backwards = false;
								// After the last waypoint the run ends: the event is cleared, the
								// nav type becomes NONE and the index is clamped to the last
								// waypoint.
								if (currentWaypoint < _waypoints.Length) {
									sp = _waypoints[currentWaypoint].speed;
									sp = sp <= 0 ? 1f : sp;
									SetGoToPoint(_waypoints[currentWaypoint].position, sp);
								} else {
									ResetEvent();
									SetNoNavType();
									currentlyRunning = false;
									currentWaypoint = _waypoints.Length > 0 ? _waypoints.Length - 1 : 0;
								}
								break;

							default:
								break;
						}
					}
				} else if (controller.GetAtAutoNavPoint()) { // is close enough to the point to then set to the next waypoint
					float sp = _waypoints[currentWaypoint].speed;
					sp = sp <= 0 ? 1f : sp;
					SetGoToPoint(_waypoints[currentWaypoint].position, sp);
				}
			}
		}

		public void SetFollowTarget(GameObject target, bool setDefault = false) {
			_target = target;
			if (setDefault) {
				_defaultTarget = _target;
			}
		}

		public void SetFollowNavType() {
			navType = NavigationType.FOLLOW;
		}

		public void FollowTargetNavigate() {
			// Follow target gives dynamic path
			if (navType == NavigationType.FOLLOW && _target != null) {
				// Target is too far...
				if (Vector3.Distance(transform.position, _target.transform.position) > giveStartDistance) {
					if (pathScanTimer >= pathScanDelay) {
						pathScanTimer = 0f;
						// Uses the inspector maximumSpeed rather than the current maxSpeed.
						SetGoToPoint(_target.transform.position, maximumSpeed);
					}
					// A negative maxFollowDistance keeps the countdown at teleportTimer.
					teleportCountdown = Vector3.Distance(transform.position, _target.transform.position) > maxFollowDistance && maxFollowDistance >= 0f ? teleportCountdown - Time.deltaTime : teleportTimer;
				}
				// Target is close enough...
				else if (Vector3.Distance(transform.position, _target.transform.position) < giveArriveDistance) {
					// Clearing validPath stops the character without discarding the path.
					validPath = false;
				}
			}
		}

		protected virtual void OnArriveAtWaypoint() {
			arrivedAtPoint = true;
		}

		/// <summary>
		/// Only NONE requests finish here, releasing the event and dropping the path; SetGoToPoint
		/// recreates a null path on the next request.
		/// </summary>
		protected virtual void OnArriveAtPoint() {
			switch (navType) {
				case NavigationType.WAYPOINT:
				case NavigationType.FOLLOW:
					break;
				case NavigationType.NONE:
					if (hasEvent) {
						ResetEvent();
					}
					validPath = false;
					navMeshPath = null;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Compares GameObject names across all active objects of this type and returns the first
		/// match found; it scans the whole scene on every call.
		/// </summary>
		public static bool TryFind(string name, out BaseCharacterControllerInput character) {
			BaseCharacterControllerInput[] matches = FindObjectsOfType<BaseCharacterControllerInput>().Where(s => s.name == name).ToArray();
			if (matches.Length == 0) {
				character = null;
				return false;
			} else {
				character = matches[0];
				return true;
			}
		}
	}
}
