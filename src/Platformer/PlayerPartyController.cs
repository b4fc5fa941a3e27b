/*
 * Sets up the three party members, Quaver, Clef and Treble, from the follower name saved in
 * FileStorage.variables.follower. The named member follows the beat object at max speed 1. The
 * other two take their own configured FollowerMode: hidden, idle, walking a named cutscene path,
 * or following. "All" makes every member follow. Start applies this once, and TryRefreshFollowers
 * reapplies it to every controller it finds in the scene.
 */
using UnityEngine;
using System.Collections;
using Platformer.Components;
using InGameCutsceneStuff.Runtime;

namespace Platformer {
	public class PlayerPartyController : MonoBehaviour {
		
		/// <summary>
		/// Filled by TryRefreshFollowers with every controller found, including inactive ones.
		/// </summary>
		public static PlayerPartyController[] cache;

		[Header("Beat")]
		public GameObject beat;

		[Header("Quaver")]
		[Space(5)]
		public BaseCharacterControllerInput quaverFollower;
		/// <summary>
		/// Mode used for Quaver whenever it is not the chosen follower.
		/// </summary>
		public FollowerMode quaverNotFollower;
		/// <summary>
		/// Name passed to CutsceneReferences.GetWalkPath for FollowWaypoint mode; an empty or null
		/// name yields no path.
		/// </summary>
		public string quaverWaypointRef;
		public CharacterControllerWaypointLoopTypes quaverLoopType;
		
		[Header("Clef")]
		[Space(5)]
		public BaseCharacterControllerInput clefFollower;
		public FollowerMode clefNotFollower;
		public string clefWaypointRef;
		public CharacterControllerWaypointLoopTypes clefLoopType;
		
		[Header("Treble")]
		[Space(5)]
		public BaseCharacterControllerInput trebleFollower;
		public FollowerMode trebleNotFollower;
		public string trebleWaypointRef;
		public CharacterControllerWaypointLoopTypes trebleLoopType;

		void SetCurrentFollower(string follower) {
			// Unassigned followers are found as children named Quaver, Clef or Treble. The result
			// is stored in the field, so each lookup happens only once.
			if(quaverFollower == null) {
				quaverFollower = transform.Find("Quaver").GetComponent<BaseCharacterControllerInput>();
			}
			if (clefFollower == null) {
				clefFollower = transform.Find("Clef").GetComponent<BaseCharacterControllerInput>();
			}
			if (trebleFollower == null) {
				trebleFollower = transform.Find("Treble").GetComponent<BaseCharacterControllerInput>();
			}
			// A named follower is activated and set to follow beat, then the other two take their
			// not-follower modes. For example, "Clef" follows while Quaver and Treble use
			// quaverNotFollower and trebleNotFollower.
			switch(follower) {
				case "Quaver":
					quaverFollower.gameObject.SetActive(true);
					quaverFollower.SetFollowTarget(beat, true);
					quaverFollower.SetDefaultNavType(NavigationType.FOLLOW);
					quaverFollower.SetFollowNavType();
					quaverFollower.SetMaxSpeed(1f);
					SetFollowerMode(clefFollower, clefNotFollower, clefWaypoints, clefLoopType);
					SetFollowerMode(trebleFollower, trebleNotFollower, trebleWaypoints, trebleLoopType);
					break;
				case "Clef":
					clefFollower.gameObject.SetActive(true);
					clefFollower.SetFollowTarget(beat, true);
					clefFollower.SetDefaultNavType(NavigationType.FOLLOW);
					clefFollower.SetFollowNavType();
					clefFollower.SetMaxSpeed(1f);
					SetFollowerMode(quaverFollower, quaverNotFollower, quaverWaypoints, quaverLoopType);
					SetFollowerMode(trebleFollower, trebleNotFollower, trebleWaypoints, trebleLoopType);
					break;
				case "Treble":
					trebleFollower.gameObject.SetActive(true);
					trebleFollower.SetFollowTarget(beat, true);
					trebleFollower.SetDefaultNavType(NavigationType.FOLLOW);
					trebleFollower.SetFollowNavType();
					trebleFollower.SetMaxSpeed(1f);
					SetFollowerMode(quaverFollower, quaverNotFollower, quaverWaypoints, quaverLoopType);
					SetFollowerMode(clefFollower, clefNotFollower, clefWaypoints, clefLoopType);
					break;
				// Forces Follow for each member, ignoring the per-member modes.
				case "All":
					SetFollowerMode(quaverFollower, FollowerMode.Follow, quaverWaypoints, quaverLoopType);
					SetFollowerMode(trebleFollower, FollowerMode.Follow, trebleWaypoints, trebleLoopType);
					SetFollowerMode(clefFollower, FollowerMode.Follow, clefWaypoints, clefLoopType);
					break;
				// With no chosen follower, each member uses its own mode. Unknown names do the
				// same after logging a warning.
				case "":
					SetFollowerMode(quaverFollower, quaverNotFollower, quaverWaypoints, quaverLoopType);
					SetFollowerMode(clefFollower, clefNotFollower, clefWaypoints, clefLoopType);
					SetFollowerMode(trebleFollower, trebleNotFollower, trebleWaypoints, trebleLoopType);
					break;
				default:
					Debug.LogWarning("Could not configure party with unknown follower " + FileStorage.variables.follower, gameObject);
					SetFollowerMode(quaverFollower, quaverNotFollower, quaverWaypoints, quaverLoopType);
					SetFollowerMode(clefFollower, clefNotFollower, clefWaypoints, clefLoopType);
					SetFollowerMode(trebleFollower, trebleNotFollower, trebleWaypoints, trebleLoopType);
					break;
			}
		}

		/// <summary>
		/// Resolved on each read rather than cached. It is evaluated on every SetFollowerMode call,
		/// even when the mode does not use a path.
		/// </summary>
		CharacterControllerWaypoint[] quaverWaypoints {
			get {
				if(quaverWaypointRef == "" || quaverWaypointRef == null) return null;
				else return CutsceneReferences.GetWalkPath(quaverWaypointRef);
			}
		}

		CharacterControllerWaypoint[] clefWaypoints {
			get {
				if(clefWaypointRef == "" || clefWaypointRef == null) return null;
				else return CutsceneReferences.GetWalkPath(clefWaypointRef);
			}
		}

		CharacterControllerWaypoint[] trebleWaypoints {
			get {
				if(trebleWaypointRef == "" || trebleWaypointRef == null) return null;
				else return CutsceneReferences.GetWalkPath(trebleWaypointRef);
			}
		}
		
		void Start() {
			SetCurrentFollower(FileStorage.variables.follower);
		}

		/// <summary>
		/// Waits until the end of the frame, then applies the same setup as Start.
		/// </summary>
		IEnumerator Initialize() {
			yield return new WaitForEndOfFrame();
			SetCurrentFollower(FileStorage.variables.follower);
		}

		public static bool TryRefreshFollowers() {
			// Passing true includes inactive objects, so hidden party controllers are refreshed
			// too. When none exist, cache is left as an empty array and the method returns false.
			cache = FindObjectsOfType<PlayerPartyController>(true);
			if(cache.Length == 0) return false;
			foreach(var member in cache) {
				member.SetCurrentFollower(FileStorage.variables.follower);
			}
			return true;
		}

		/// <summary>
		/// A mode that matches no case leaves the follower unchanged.
		/// </summary>
		void SetFollowerMode(BaseCharacterControllerInput follower, FollowerMode mode, CharacterControllerWaypoint[] waypoints, CharacterControllerWaypointLoopTypes loopType) {
			switch(mode) {
				case FollowerMode.StayHidden:
					follower.gameObject.SetActive(false);
					break;
				case FollowerMode.StayIdle:
					follower.gameObject.SetActive(true);
					follower.SetDefaultNavType(NavigationType.NONE);
					follower.SetNoNavType();
					break;
				case FollowerMode.FollowWaypoint:
					follower.gameObject.SetActive(true);
					follower.SetDefaultNavType(NavigationType.WAYPOINT);
					follower.SetWaypoints(waypoints, loopType);
					// Sends the follower to the first waypoint so the walk begins at the start of
					// the path. An empty path sets the waypoints but no goal.
					if(waypoints.Length > 0) follower.SetGoToPoint(waypoints[0].position);
					break;
				case FollowerMode.Follow:
					follower.gameObject.SetActive(true);
					// Same setup as the chosen follower gets in SetCurrentFollower: follow beat,
					// FOLLOW as the default nav type, max speed 1.
					follower.SetFollowTarget(beat, true);
					follower.SetDefaultNavType(NavigationType.FOLLOW);
					follower.SetFollowNavType();
					follower.SetMaxSpeed(1f);
					break;
				
			}
		}
	}
}
