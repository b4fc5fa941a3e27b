/*
 * Builds a ball list from a rhythm controller's beatmap and plays it back against that
 * controller's song tracker. SetUp must run first, because FixedUpdate does nothing until isSetup
 * is set. Each fixed step advances several independent forward-only indices over the same note
 * list, each firing when the tracker position passes a note's start time plus its own lead time.
 * These indices drive indicators, per-type flashes, per-type sounds and ball creation. Ball
 * creation, sounds, miss checks and the health bar only act while the animator's object is active,
 * and hits and misses are reported back to the rhythm controller.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using Rhythm;

// Dirty Copy-pasta of BeatballController
//
// On Fixed Update for 'pitches', creates balls off of a Rhythm Controller's Song Tracker
//

namespace Minigames{
	public class SetpieceBeatballController : BeatballController, IMinigame {
		[Header("Setpiece Assignments")]
		[SerializeField] protected RhythmController rhythmController;
		[SerializeField] protected GameObject healthbar;
		[SerializeField] protected List<SetpieceAnimReset> animResets = new List<SetpieceAnimReset>();
		public float ballDamage = 10;
		protected bool isSetup = false;
		public MinigameIndicatorController indicators;
		protected int indicatorIndex;
		public float indicatorOffset;

		/// <summary>
		/// True when the animator's GameObject is active. This gates sounds, ball spawning, miss
		/// checks and health bar visibility.
		/// </summary>
		protected bool OverTheShoulderState { get { return animator.gameObject.activeSelf; } }

		/// <summary>
		/// Returns a base length per note type, which FixedUpdate scales by bpm / 120. Any other
		/// type returns 0.
		/// </summary>
		protected float GetBeatballClipLength( BeatballNoteType type ) {
			switch( type ) {
				case BeatballNoteType.Fast:
					return 25 / 60f;
				case BeatballNoteType.Normal:
					return 40 / 60f;
				case BeatballNoteType.Slow:
					return 100 / 60f;
			}
			return 0;
		}
		private void Start() {
			SetCameraSide( rightPose );
		}
		public void SetUp() {
			AssignBeatmap();
			isSetup = true;
		}
		/// <summary>
		/// With no anim resets configured this returns early and also skips the idle-side change. A
		/// non-negative i only resets states. An i of -1 sets the right idle pose, and any other
		/// negative value sets the left one.
		/// </summary>
		public void Reset( int i ) {
			if( animResets.Count < 1 ) return;
			foreach( SetpieceAnimReset reset in animResets ) {
				reset.ResetStates();
			}
			if( i >= 0 ) return;
			bool state = i == -1;
			SetIdleSide( state );
		}
		public void AssignBeatmap() {
			beatmap = rhythmController.beatmap;
			// Tempo comes from the first timing point's beat length in milliseconds. For example,
			// 500 ms gives 120 bpm and animator speed 1, while 400 ms gives 150 bpm and speed
			// 1.25.
			bpm = 60000f / beatmap.timingPoints[0].beatLength;
			animator.speed = bpm / 120;
			tracker = rhythmController.songTracker;
			bool isPitch = false;
			bool rightNote = true;
			// Lane 1 objects act as section markers: Normal ends a pitch section, and Whistle
			// starts one with the side reset to right. Other hit sounds leave the state unchanged.
			// Only normal notes inside a section become balls, with sides alternating, so three
			// notes give Right, Left, Right.
			foreach( HitObjectInfo hitObject in beatmap.hitObjects ) {
				if( hitObject.laneNumber == 1 ) {
					switch( hitObject.hitSound ) {
						case HitObjectInfo.HitSound.Normal:
							isPitch = false; break;
						case HitObjectInfo.HitSound.Whistle:
							isPitch = true;
							rightNote = true; break;
					}
				}
				if( !isPitch ) continue;
				if( !hitObject.IsNormalNote() ) continue;
				NoteInfo noteInfo;
				Side side = rightNote ? Side.Right : Side.Left;
				// If the NoteInfo constructor throws, that object is skipped, and the side does
				// not flip for it.
				try { 
					noteInfo = new NoteInfo( hitObject, side );
				} catch {
					noteInfo = null;
				}
				if( noteInfo == null ) continue;
				BeatballNoteInfo note = new BeatballNoteInfo( hitObject, spb * 1000, noteInfo );
				notes.Add( note );
				rightNote = !rightNote;
			}
			// Results are sized to the note count and indexed by each ball's index in RegisterHit.
			results = new BeatballTiming[ notes.Count ];
			phase = BeatballPhase.Minigame;
		}
		private void Update() {
		}
		private void FixedUpdate() {
			if( !isSetup ) return;
			autohit = false;
			// Each loop consumes every note whose trigger time has passed, so several can fire in
			// one step. Indicators fire indicatorOffset ahead of the note start.
			if( indicators != null ) while( indicatorIndex < notes.Count ) {
				if( tracker.Position + indicatorOffset >= notes[indicatorIndex].startTime ) {
					float length = GetBeatballClipLength( notes[indicatorIndex].type ) * ( bpm / 120 );
					indicators.SetIndicator( length, 1 );
					indicatorIndex++;
				}
				else break;
			}
			// Each flash loop walks every note but only creates FX for its own type. The lead time
			// is its offset multiplied by the tracker's beat length.
			while( fastFXIndex < notes.Count ) {		// Fast notes - red flash
				if( tracker.Position + tracker.BeatLength * fastOffset >= notes[fastFXIndex].startTime ) {
					if( notes[fastFXIndex].type == BeatballNoteType.Fast ) CreateFX( transform, bpm / 120, fastFXIndex, BeatballNoteType.Fast );
					fastFXIndex++;
				}
				else break;
			}
			while( normalFXIndex < notes.Count ) {		// Normal notes - blue flash
				if( tracker.Position + tracker.BeatLength * normalOffset >= notes[normalFXIndex].startTime ) {
					if( notes[normalFXIndex].type == BeatballNoteType.Normal ) CreateFX( transform, bpm / 120, normalFXIndex, BeatballNoteType.Normal );
					normalFXIndex++;
				}
				else break;
			}
			while( slowFXIndex < notes.Count ) {        // Slow notes - yellow flash
				if( tracker.Position + tracker.BeatLength * slowOffset >= notes[slowFXIndex].startTime ) {
					if( notes[slowFXIndex].type == BeatballNoteType.Slow ) CreateFX( transform, bpm / 120, slowFXIndex, BeatballNoteType.Slow );
					slowFXIndex++;
				}
				else break;
			}

			// These sound indices only advance while the animator object is active.
			if( OverTheShoulderState ) {
				while( normalSoundIndex < notes.Count ) { 	// Normal note sound effects
					if( tracker.Position >= notes[normalSoundIndex].startTime ) {
						if( notes[normalSoundIndex].type == BeatballNoteType.Normal )
							FMODUnity.RuntimeManager.PlayOneShot( normalBallSFX, bpm / 120 );
						normalSoundIndex++;
					}
					else break;
				}
				while( fastSoundIndex < notes.Count ) {     // Fast note sound effects
					if( tracker.Position >= notes[fastSoundIndex].startTime ) {
						if( notes[fastSoundIndex].type == BeatballNoteType.Fast )
							FMODUnity.RuntimeManager.PlayOneShot( fastSwing, bpm / 120 );
						fastSoundIndex++;
					}
					else break;
				}
				while( slowSoundIndex < notes.Count ) {		// Slow note sound effects
					if( tracker.Position >= notes[slowSoundIndex].startTime ) {
						if( notes[slowSoundIndex].type == BeatballNoteType.Slow )
							FMODUnity.RuntimeManager.PlayOneShot( slowBallSFX, bpm / 120 );
						slowSoundIndex++;
					}
					else break;
				}
			}

			// noteIndex advances even while the animator object is inactive, so notes passing then
			// get no ball and keep their FX tracker entry.
			while( noteIndex < notes.Count ) {      // Create baseball
				if( tracker.Position >= currentNote.startTime ) {
					if( OverTheShoulderState ) {
						BeatballBall ball = CreateBall( currentNote, noteIndex );
						baseballs.Enqueue( ball );
						SetpieceBeatballFXTracker.DisableIndex( noteIndex );
					}
					noteIndex++;
				}
				else break;
			}
			if( baseballs.Count > 0 && OverTheShoulderState ) {
				// autohit was cleared at the start of this step and is set only when the front
				// ball is hittable with Perfect timing.
				if( autoplay ) if( currentBall.CanHit( position ) ) if( currentBall.GetHitTiming( position ) == BeatballTiming.Perfect ) {
						autohit = true;
					}
				CheckMiss();
			}
			// Input is read only once Rewired is ready. Everything above still runs without it.
			if( !ReInput.isReady ) return;
			ButtonPress();
		}
		private void LateUpdate() {
			// Toggles the health bar only when the state changes, and forces a display refresh
			// when it is shown.
			if( healthbar.activeSelf != OverTheShoulderState ) {
				healthbar.SetActive( OverTheShoulderState );
				if( OverTheShoulderState ) healthbar.GetComponentInChildren<RhythmHealthDisplay>().ForceUpdate();
			}
		}
		protected override void SendHitInfo( BeatballBall ball ) {
			rhythmController.CountHit( Height.Top, new AttackInfo( ball.noteInfo.noteInfo, tracker.Position, false, ball.noteInfo.hitTime ) );
		}
		protected override void CheckMiss() {
			// A ball past the hit position is dequeued as a miss, triggers the swing cooldown,
			// turns the camera to the ball's side, and applies ballDamage through the rhythm
			// controller.
			if( currentBall.PastHit( position ) ) {
				BeatballBall ball = RegisterMiss();
				swingCooldownTimer = swingCooldown;
				rightPose = ball.rightSide;
				SetCameraSide( rightPose );
				ball.GetComponent<Animator>().Play( ball.rightSide ? "Baseball_miss_right" : "Baseball_miss_left" );
				animator.Play( rightPose ? "Beatball_damage_left" : "Beatball_damage_right", 0, 0 );
				rhythmController.Miss( ballDamage );
				FMODUnity.RuntimeManager.PlayOneShot( missSFX, default( Vector3 ) );
			}
		}
		protected override void CheckForFX() {
			
		}
		protected override BeatballBall CreateBall( BeatballNoteInfo noteInfo, int noteIndex ) {
			GameObject fab = Instantiate( baseballPrefab, Vector3.zero, Quaternion.identity );
			BeatballBall ball = fab.GetComponent<BeatballBall>();
			ball.Init( transform, noteInfo, bpm / 120, noteIndex, tutorialRightSide );
			// Only slow notes get an explicit type set on the IBaseball component.
			if( noteInfo.type == BeatballNoteType.Slow ) fab.GetComponent<IBaseball>().SetType( noteInfo.type );
			rhythmController.setpieceControl.AddBeatballBall( ball, fab );
			return ball;
		}
		protected override BeatballBall RegisterHit( BeatballTiming timing ) {
			// A timing is recorded only during the Minigame phase, but the front ball is dequeued
			// in every phase.
			if( phase == BeatballPhase.Minigame )
				results[currentBall.index] = timing;
			return baseballs.Dequeue();
		}
		public void ClearBallQueue() {
			baseballs.Clear();
		}
		public void SetIdleSide( bool rightSide ) {
			animator.Play( rightSide ? "Beatball_idle_right" : "Beatball_idle_left", 0, 0 );
		}
	}
}
