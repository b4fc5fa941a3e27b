using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using DG.Tweening;
using Rewired;
using Rhythm;

namespace Minigames {
	public class MinigameTeleportMaster : MonoBehaviour, IMinigame {
		public static GameObject fetchedPlayer;              // Assigned by Player Motor, everything else fetches this object if necessary
		public KinematicCharacterController.KinematicCharacterMotor playerMotor;

		private static bool minigameActive;
		public static bool MinigameActive { get { return minigameActive; } }
		public static bool InputOK {
			get {
				if( !minigameActive ) return false;
				if( Instance == null ) return false;
				if( Instance.inMovement ) return false;
				if( Instance.hasJumped ) return false;
				return true;
			}
		}
		public static bool TimingOK {
			get {
				if( Instance == null ) return false;
				return Instance.timing;
			}
		}
		public bool customBeatEvent;
		public bool isDebug;
		public float customTimeScale = 1f;
		public bool timing = true;                          // Simulated state - represents a beat event if the master is working
		public RhythmController rhythmController;
		[Range( 0, 3 )] public int beatOffset = 0;          // Offset by a number of beat events; otherwise the animation is always 1 beat behind
		public int leniency = 100;                          // In milliseconds
		public float debugBeatLength = 3000;				// In milliseconds
		[Range( 1, 4 )] public int perBeat = 1;             // Allows skipping a number of beat events before attack/indicators happen	(default one for every beat)
		private int beatCounter;                            // Counter for beat events; Behaviours tied to beats are keyed to how this counter behaves
		private float lastBeat = 0;                         // Time.time of last beat event
		public bool directionalStretch = false;
		public static float BeatLength {					// If there is a RhythmController, effectively returns jump arc beat length; otherwise will return a debug value
			get { 
				if( Instance == null ) return -1f;
				if( Instance.rhythmController == null ) return Instance.debugBeatLength;
				return Instance.jumpArc.beatLength;
			}
		}
		public static Vector3 Anchor {						// Tracked null object that sits between jump waypoints; player sprite locks to a floating anchor
			get { 
				if(Instance != null ) return Instance.jumpArc.nullAnchor.position;
				else return Vector3.zero;
			}
		}
		public static string LandAnim {						// Get the default landing anim for player motor
			get
			{
				return Instance.defaultLandingAnimClip;
			}
		}
		public bool inMovement;                     // True when the player is moving between waypoints; should be used to block input and combat
		public static Vector3 targetPosition = Vector3.zero;
		public static MinigameTeleportMaster Instance { get; private set; }
		private bool hasJumped;                     // Player has jumped once this beat (invalidates it, need to listen to beat event)

		private Player rewired;
		[SerializeField] private List<string> buttons = new List<string>();
		[SerializeField] private bool allowLooping;
		[SerializeField] private List<WaypointData> teleportWaypoints = new List<WaypointData>();
		public string defaultLandingAnimClip;
		
		// Tracker scripting object player uses to keep track of currently jumping,
		//      since jumping is split across two waypoints and must be calculated from info in both waypoints		
		private int currentWaypoint;
		[System.Serializable]
		public struct JumpArc {
			public float beatLength;            // If no RhythmController, beats are assumed of this length
			public float beatPercentage;        // Fallback for scrolling layer - jump arc should finish prior to end of beat
			public Transform nullAnchor;        // Player motor sprite should parent to this object as it floats between waypoints
			public float jumpHeight;            // Y value of curve middle
			public float goodJumpSlowAnim;      // Slow the player anim down if they hit on beat so they can wait at middle position
			public float goodJumpPauseRatio;    // Stop at the middle point based on this ratio
			public float startTime;             // Quasi-timestamp of jump start

			public float AdjustedLength { get { return beatLength * beatPercentage; } }
			public float ElapsedTime { get { return Time.fixedTime - startTime; } }
			public float ElapsedPercent { get { return ElapsedTime / AdjustedLength; } }
		}
		public JumpArc jumpArc;

		[System.Serializable]
		public struct WaypointData {
			public Transform transform;
			public bool attackFromThisSpot;
			[SerializeField] bool useSpecificAttack;
			[SerializeField] [Range( 1, 10 )] int atkClip;
			[SerializeField] string resetAnim;
			public int AtkClip { get { return useSpecificAttack ? atkClip : -1; } }
			public Vector3 position { get { return transform.position; } }
			public Quaternion rotation { get { return transform.rotation; } }
			public string ResetAnim { get { return ( resetAnim == "" || resetAnim == " " ) ? null : resetAnim; } }
		}
		private int PreviousWaypoint {      // While the last waypoint and index is debateable, we return the end point of a looped course
			get {
				int previous = currentWaypoint - 1;
				if( allowLooping ) return ( previous < 0 ) ? teleportWaypoints.Count - 1 : previous;
				else return Mathf.Clamp( previous, 0, teleportWaypoints.Count - 1 );
			}
		}
		private int NextWaypoint { get {
				int next = currentWaypoint + 1;
				if( allowLooping ) return ( next >= teleportWaypoints.Count ) ? 0 : next;
				else return Mathf.Clamp( next, 0, teleportWaypoints.Count - 1 );
			}
		}
		public bool HasRhythmController { get { return rhythmController; } }
		public bool BeatTiming {			// A beat will 'pass' while a player is moving on a two-note jump if called during the first half of the jump
			get {
				if( !BeatPerBeat ) return false;
				float timeElapsedSinceBeat = Time.time - lastBeat;
				if( timeElapsedSinceBeat < jumpArc.beatLength / 2 )         // if we are in the first half of the movement we want to time ourselves based on the last beat
				if( timeElapsedSinceBeat <= leniency / 1000f ) return true;
				if( timeElapsedSinceBeat >= jumpArc.beatLength / 2 )		// in the second half we time ourselves based on the next beat
				if( Mathf.Abs( jumpArc.beatLength - timeElapsedSinceBeat ) <= leniency / 1000f ) return true;
				return false;
			}
		}
		public bool BeatPerBeat {
			get {
				if( beatCounter < 0 ) return false;
				return ( beatCounter % perBeat == 0 );
			}
		}

		public void SetUp() {
			
		}
		public void Reset( int i ) {
			Toggle( i == 1 );
			currentWaypoint = Mathf.Clamp( i, 0, teleportWaypoints.Count - 1 );
			targetPosition = teleportWaypoints[currentWaypoint].position;
			jumpArc.nullAnchor.position = targetPosition;
			playerMotor.SetRotation( teleportWaypoints[currentWaypoint].rotation );
			inMovement = false;
		}
		private void Reset( bool state, string animClip = null ) {
			Toggle( state );
			targetPosition = teleportWaypoints[currentWaypoint].position;
			playerMotor.SetRotation( teleportWaypoints[currentWaypoint].rotation );
			if( animClip == null ) MinigameTeleportPlayer.SetLand();
			else MinigameTeleportPlayer.PlayAnim( animClip );
			inMovement = false;
		}
		private void Start() {
			Instance = this;
			rewired = ReInput.players.GetPlayer( 0 );
			
			beatCounter -= beatOffset;
		}

		private void FixedUpdate() {
			if( !minigameActive ) return;

			if( rhythmController != null ) {	// If we have a RhythmController we want to listen to it for beats
				timing = rhythmController.song.isBeat;
				if( timing ) OnBeat();
			}
			else OnBeat();						// Otherwise we assume steady debug values

			GetInputs();
		}
		private void Update() {
			if( rhythmController != null ) jumpArc.beatLength = rhythmController.songTracker.BeatLength / 1000;

			if( Input.GetKeyDown( KeyCode.B ) ) {
				bool state = !minigameActive;
				if( state ) Reset( 0 );
				Toggle( state );
			}
			if( rhythmController != null ) if( Input.GetKeyDown( KeyCode.H ) ) timing = !timing;

			if( minigameActive ) playerMotor.SetPosition( Anchor );
		}

		private void OnBeat() {
			bool beat = false;
			if( Time.fixedTime - lastBeat > BeatLength * 0.9f ) {      // This bullshit is chiefly to make editor playtimes act accordingly; and as a check
				lastBeat = Time.fixedTime;
				beatCounter++;
				beat = true;
			}
			if( beatCounter < 1 ) return;

			if( perBeat > 1 && ( ( beatCounter + 1 ) % perBeat == 0 ) && beat ) {
				if( jumpArc.ElapsedPercent > 0.5f )
					SmokeRingPooling.PlayIndicator( teleportWaypoints[currentWaypoint].position );
			}
			else if( beatCounter % perBeat == 0 && beat ) {
				if( perBeat == 1 && jumpArc.ElapsedPercent > 0.5f )
					SmokeRingPooling.PlayIndicator( teleportWaypoints[currentWaypoint].position );
				beatCounter = 0;
			}
			if( beat ) hasJumped = false;
		}

		private void GetInputs() {
			if( !InputOK ) return;
			if( ButtonPressed() ) TryJump();
		}
		private bool ButtonPressed() {
			foreach( string button in buttons ) if( rewired.GetButtonDown( button ) ) {
					return true;
				}
			return false;
		}
		private void TryJump() {
			hasJumped = true;

			SmokeRingPooling.StopIndicators();
			MinigameTeleportPlayer.SetJump( teleportWaypoints[currentWaypoint].attackFromThisSpot, teleportWaypoints[currentWaypoint].AtkClip );

			if( allowLooping ) {
				currentWaypoint++;
				if( currentWaypoint >= teleportWaypoints.Count ) currentWaypoint = 0;
			}
			else {
				currentWaypoint = Mathf.Clamp( currentWaypoint + 1, 0, teleportWaypoints.Count - 1 );
			}

			inMovement = true;
			Vector3 start = teleportWaypoints[PreviousWaypoint].position;
			Vector3 end = teleportWaypoints[currentWaypoint].position;
			Vector3[] waypoints = new Vector3[] { start, end };
			StartCoroutine( DoJump( waypoints, BeatTiming ) );
		}

		IEnumerator DoJump( Vector3[] waypoints, bool goodTiming ) {
			jumpArc.startTime = Time.fixedTime;
			Vector3 start = waypoints[0];
			Vector3 end = waypoints[1];
			CurveConstructor.SetConstructor( start, end );

			float teleportPause = goodTiming ? jumpArc.goodJumpPauseRatio : 0;
			Vector3 startAnchorTarget = CurveConstructor.CurveLerp( start, end, 0, teleportPause );
			jumpArc.nullAnchor.position = startAnchorTarget;

			if( goodTiming ) {		// Animation handling and smoke
				if( directionalStretch && goodTiming ) MinigameTeleportPlayer.SetStretch( ( startAnchorTarget - start ).normalized );
				MinigameTeleportPlayer.SetAnimSpeed( jumpArc.goodJumpSlowAnim );
				SmokeRingPooling.PlaySmoke( teleportWaypoints, PreviousWaypoint, currentWaypoint );
			}
			else SmokeRingPooling.PlaySmoke( waypoints[0] );
			while( jumpArc.ElapsedPercent < 1 ) {
				if( goodTiming && jumpArc.ElapsedPercent >= teleportPause ) {
					MinigameTeleportPlayer.SetAnimSpeed( -1 );
				}
				jumpArc.nullAnchor.position = CurveConstructor.CurveLerp( start, end, jumpArc.ElapsedPercent, teleportPause );
				yield return new WaitForFixedUpdate();
			}
			MinigameTeleportPlayer.SetAnimSpeed( -1 );
			jumpArc.nullAnchor.position = CurveConstructor.CurveLerp( start, end, 1, teleportPause );
			Reset( true, teleportWaypoints[currentWaypoint].ResetAnim );
		}

		public static void Toggle( bool state ) {
			minigameActive = state;
			QuaroRaController.playerCanMove = !state;
			Instance.inMovement = false;
			MinigameTeleportPlayer.Toggle( state );
		}

		private void OnValidate() {
			if( !isDebug ) return;
			if( HasRhythmController ) Time.timeScale = 1;
			else Time.timeScale = customTimeScale;
		}
	}
}
