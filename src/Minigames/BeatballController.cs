/*
 * Runs a rhythm batting minigame. Start parses a beatmap text asset into notes and a song tracker,
 * then FixedUpdate either runs a self-timed tutorial or spawns balls from the notes as the song
 * position reaches them. Spawned balls wait in a first-in-first-out queue, and only the front ball
 * is judged: swings in ButtonPress and late balls in CheckMiss each remove it through RegisterHit
 * or RegisterMiss, which record the outcome. Once the started song stops, Update opens the results
 * screen and later loads the win level, while too many misses load the lose level instead.
 */
using Rhythm;
using UnityEngine;
using System;
using System.Collections.Generic;
using Cinemachine;
using Rewired;
using FMODUnity;
using System.Collections;
using Minigames;

namespace Minigames
{
	public class BeatballController : MonoBehaviour
	{
		/// <summary>
		/// Seconds during which a whiff or a miss blocks new swings; ButtonPress counts it down by
		/// the frame delta.
		/// </summary>
		public float swingCooldown = 0.5f;
		public bool showTutorial = true;
		[Header("UI")]
		[Space(5)]
		public GameObject[] strikes = new GameObject[10];
		public GameObject baseballPrefab;
		public GameObject ballFXPrefab;
		public Animator animator;
		public TextAsset beatmapAsset;
		/// <summary>
		/// When set, FixedUpdate swings for the player in any step where the front ball would score
		/// Perfect.
		/// </summary>
		public bool autoplay;
		[Header("Lose")]
		[Space(5)]
		public string loadLevelLose;
		public string attemptVar;
		[Header("Win")]
		[Space(5)]
		public string loadLevelWin;
		public string completedVar;
		[Header("Cameras")]
		[Space(5)]
		public CinemachineVirtualCamera leftCamera;
		public CinemachineVirtualCamera rightCamera;
		[Header("Effects")]
		[Space(5)]
		public GameObject leftBG;
		public GameObject rightBG;
		[Header("Audio")]
		[Space(5)]
		public EventReference song;
		public EventReference hitEarlySFX;
		public EventReference hitPerfectSFX;
		public EventReference hitHomerunSFX;
		public EventReference hitLateSFX;
		public EventReference missSFX;
		public EventReference tickSFX;
		public EventReference fastBallSFX;
		public EventReference normalBallSFX;
		public EventReference slowBallSFX;
		public EventReference fastBatta;
		public EventReference fastSwing;
        public EventReference slowClick00;
		public EventReference slowClick01;
		public EventReference slowClick02;
		protected Player rewired;
        /// <summary>
        /// Filled once in Start in beatmap order; noteIndex walks it to spawn balls, and results
        /// has one slot per entry.
        /// </summary>
        protected List<BeatballNoteInfo> notes = new List<BeatballNoteInfo>();
		protected Beatmap beatmap;
		protected RhythmTracker tracker;
		/// <summary>
		/// Balls in spawn order; the front one is the only ball that can be hit or missed.
		/// </summary>
		protected Queue<BeatballBall> baseballs = new Queue<BeatballBall>();
		protected BeatballTiming[] results;
		/// <summary>
		/// Stays at 120 until Start reads the beatmap; 120 is the reference tempo, so bpm / 120 is
		/// the animation speed factor used throughout.
		/// </summary>
		protected float bpm = 120F;

		/// <summary>
		/// Milliseconds of tutorial time, advanced each fixed step and wrapped to within one beat
		/// whenever the tutorial moves to the next ball type.
		/// </summary>
		protected float tutorialPosition;
		protected int tutorialBeatCount;
		/// <summary>
		/// Consecutive tutorial hits; a miss resets it, and reaching 3 advances Normal to Fast,
		/// Fast to Slow, and Slow to the real minigame.
		/// </summary>
		protected int tutorialStreak;
		protected BeatballNoteType tutorialNote = BeatballNoteType.Normal;
		protected bool tutorialRightSide;
		private FMOD.Studio.EventInstance tutorialAnticipation;

		protected int beat;
		protected int noteIndex;
		protected int strikecount;
		protected BeatballPhase phase;
		protected bool started;
		/// <summary>
		/// Side the batter faces; after each hit or miss it is copied from the resolved ball.
		/// </summary>
		protected bool rightPose;
		protected float swingCooldownTimer;
		/// <summary>
		/// Cleared at the start of every FixedUpdate, so an autoplay swing lasts only for the
		/// ButtonPress call in that same step.
		/// </summary>
		protected bool autohit;

		/// <summary>
		/// Throws once noteIndex reaches notes.Count, so callers test the index first.
		/// </summary>
		protected BeatballNoteInfo currentNote { get { return notes[noteIndex]; } }
		/// <summary>
		/// Peek throws on an empty queue; every caller runs only when at least one ball is queued.
		/// </summary>
		protected BeatballBall currentBall { get { return baseballs.Peek(); } }
		/// <summary>
		/// Timeline in milliseconds that balls are judged against: tutorial time or song time by
		/// phase, and 0 in any other phase.
		/// </summary>
		protected float position
		{
			get
			{
				switch (phase)
				{
					case BeatballPhase.Tutorial:
						return tutorialPosition;
					case BeatballPhase.Minigame:
						return tracker.Position;
					default:
						return 0;
				}
			}
		}

		/// <summary>
		/// Seconds per beat; at 120 bpm this is 0.5, so spb * 1000 gives 500 ms per beat.
		/// </summary>
		public float spb { get { return 60F / bpm; } }
		public bool SongFinished { get {return started && tracker.GetState() == FMOD.Studio.PLAYBACK_STATE.STOPPED; } }

		[Header("FX Offsets")]
		[Space(5)]
		public float normalOffset;
		public float fastOffset;
		public float slowOffset = 1f;
		public float testOffset = 1f;

		protected int normalSoundIndex;
		protected int fastSoundIndex;
		protected int slowSoundIndex;
		protected int testFXIndex;
		protected int normalFXIndex;
		protected int fastFXIndex;
		protected int slowFXIndex;
		/// <summary>
		/// Next beatmap timing point to apply; normalFXIndex and fastFXIndex likewise mark the next
		/// note to check for an effect.
		/// </summary>
		protected int timingPointIndex;

		private void Awake()
		{
			rewired = ReInput.players.GetPlayer(0);
		}

		private void Start()
		{
			// rightPose starts false, so the left camera becomes active after the coroutine's
			// delay.
			SetCameraSide(rightPose);

			// Get beatmap
			BeatmapParserEngine parser = new BeatmapParserEngine();
			beatmap = new Beatmap();
			parser.ReadBeatmap(beatmapAsset.ToString(), ref beatmap);
			// Set background speed based on bpm
			bpm = 60000F / beatmap.timingPoints[0].beatLength;
			animator.speed = bpm / 120F;
			// Get notes
			foreach (HitObjectInfo info in beatmap.hitObjects)
			{
				// One beat in milliseconds is the unit each note scales to get its hitTime.
				notes.Add(new BeatballNoteInfo(info, spb * 1000));
			}

			results = new BeatballTiming[notes.Count];
            
            tracker = new RhythmTracker(song);
            DebugDisplay.SetText("beat length: " + tracker.BeatLength.ToString());

            // Check if there's a tutorial
            phase = showTutorial ? BeatballPhase.Tutorial : BeatballPhase.Minigame;
        }

		/// <summary>
		/// After the started song stops, the first pass counts active strikes, applies the bonuses
		/// and opens the results screen; when CustomResults reports finished, the win level is
		/// loaded.
		/// </summary>
		private void Update()
		{
			if (phase == BeatballPhase.Minigame)
			{
				tracker.Update();

				if (started && tracker.GetState() == FMOD.Studio.PLAYBACK_STATE.STOPPED)
				{
					if(CustomResults.State == CustomResults.ResultsState.isFinished)
					{
						FinishedLoad();
					}
					else if(CustomResults.State == CustomResults.ResultsState.isWaiting)
					{
						int lives = 0;

						for (int s = 0; s < strikes.Length; s++)
						{
							if (strikes[s].activeSelf)
							{
								lives++;
							}
						}

						BeatballScoreAddon.LivesBonus(lives);
						BeatballScoreAddon.StreakBonus();

						CustomResults.ScreenStart();
					}

                }
			}
        }

        private void FinishedLoad()
        {
			FileStorage.variables.SetValue(attemptVar, true);
			FileStorage.variables.SetValue(completedVar, true);
			if(FileStorage.variables.TryGetValue<float>("$current_time", out float loadTime))
            {
				LevelManager.LoadLevelStory(loadLevelWin, 1, loadTime);
            }
            else
            {
				LevelManager.LoadLevelStory(loadLevelWin);
            }
		}

		/// <summary>
		/// Applies at most one timing point per call, in list order, once the timeline has passed
		/// it, moving the tracker's beat grid to that point's time and beat length.
		/// </summary>
		private void UpdateTiming()
		{
			if (timingPointIndex < beatmap.timingPoints.Count)
			{
				TimingPointInfo point = beatmap.timingPoints[timingPointIndex];
				if (point.uninherited && tracker.TimelinePosition > point.time)
				{
					tracker.SetBeatTiming(point.time, point.beatLength);
					timingPointIndex++;
				}
			}
		}

		/// <summary>
		/// Step order matters: clear autohit, start the song on the first minigame step, advance
		/// the phase, judge autoplay, drop a late front ball in CheckMiss, then read input, so a
		/// swing never hits a ball already past its window.
		/// </summary>
		private void FixedUpdate()
		{
			autohit = false;

			if (phase == BeatballPhase.Minigame && !started)
			{
				// Start sound
				started = true;
				tracker.Play();
			}

			switch (phase)
			{
				case BeatballPhase.Tutorial:
					// Tutorial
					float oldPosition = tutorialPosition;
					// Time.deltaTime here is the fixed timestep, converted to milliseconds.
					tutorialPosition += Time.deltaTime * 1000f;
					float oldBeat = Mathf.Floor(oldPosition / (spb * 1000));
					float newBeat = Mathf.Floor(tutorialPosition / (spb * 1000));
					// Fires once per beat boundary crossed: with a 500 ms beat, moving from 490 to
					// 510 goes from beat 0 to beat 1.
					if (tutorialPosition >= 0 && oldBeat != newBeat)
					{
						tutorialBeatCount++;

						// Beats 1-4 are for pose changes
						// Beats 1-6 are for ball whiffing
						int poseBeat = (tutorialBeatCount - 1) % 4;
						int hitBeat = (tutorialBeatCount - 1) % 6;
						switch (tutorialNote)
						{
							case BeatballNoteType.Normal:
								if (poseBeat == 3)
								{
									if (tutorialStreak == 3)
									{
										tutorialStreak = 0;
										tutorialNote = BeatballNoteType.Fast;
										// Wrapping keeps the position inside one beat while
										// preserving its offset within that beat, so beat
										// crossings stay on the same grid.
										tutorialPosition %= (spb * 1000);
									}
									else
									{
										RuntimeManager.PlayOneShot(normalBallSFX);
										// The ball starts at the current beat's start: at 1510 ms
										// with a 500 ms beat, startTime is 1500 and a Normal
										// hitTime is 2000.
										BeatballNoteInfo note = new BeatballNoteInfo(tutorialPosition - (tutorialPosition % (spb * 1000)), tutorialNote, spb * 1000, false);
										BeatballBall ball = CreateBall(note, rightPose ? 1 : 0);
										baseballs.Enqueue(ball);
									}
								}
								else
								{
									if (tutorialStreak != 3) RuntimeManager.PlayOneShot(tickSFX);
									if (poseBeat == 1 && tutorialStreak < 3)
									{
										// Index -1 skips track registration, and since -1 % 2 is
										// -1, CreateFX plays the left-side animation.
										CreateFX(transform, bpm / 120f, -1, BeatballNoteType.Normal);
									}
								}
								break;
							case BeatballNoteType.Fast:
								if (poseBeat == 0)
								{
									if (tutorialStreak != 3)
									{
										RuntimeManager.PlayOneShot(tickSFX);
										// The fast ball is announced on the first beat of the
										// cycle but spawned on the fourth, with hitTime half a
										// beat later.
										RuntimeManager.PlayOneShot(fastBallSFX);
									}
								}
								else if (poseBeat == 3)
								{
									if (tutorialStreak == 3)
									{
										tutorialStreak = 0;
										tutorialNote = BeatballNoteType.Slow;
										tutorialPosition %= (spb * 1000);
									}
									else
									{
										BeatballNoteInfo note = new BeatballNoteInfo(tutorialPosition - (tutorialPosition % (spb * 1000)), tutorialNote, spb * 1000, false);
										BeatballBall ball = CreateBall(note, rightPose ? 1 : 0);
										baseballs.Enqueue(ball);
									}
								}
								else
								{
									if (tutorialStreak != 3) RuntimeManager.PlayOneShot(tickSFX);
									if (poseBeat == 1 && tutorialStreak < 3)
									{
										CreateFX(transform, bpm / 120f, -1, BeatballNoteType.Fast);
									}
								}
								break;
							case BeatballNoteType.Slow:
								if (hitBeat == 5)
								{
									if (tutorialStreak == 3)
									{
										// Switching phase makes the next FixedUpdate start the
										// song; the batter's side is kept for every ball created
										// later.
										this.phase = BeatballPhase.Minigame;
										tutorialRightSide = rightPose;
									}
									else
									{
										RuntimeManager.PlayOneShot(slowBallSFX);
										BeatballNoteInfo note = new BeatballNoteInfo(tutorialPosition - (tutorialPosition % (spb * 1000)), tutorialNote, spb * 1000, false);
										BeatballBall ball = CreateBall(note, rightPose ? 1 : 0);
										baseballs.Enqueue(ball);
									}
								}
								else
								{
									if (tutorialStreak != 3) RuntimeManager.PlayOneShot(tickSFX);
								}
								break;
						}
					}
					break;

				case BeatballPhase.Minigame:
					// Go

					// Check timing
					UpdateTiming();

					// Effects spawn ahead of their notes, e.g. with fastOffset 2 the effect
					// appears two tracker beat lengths before startTime; the loop catches up on
					// several notes in one step, and slow notes get no effect here.
					while (fastFXIndex < notes.Count && tracker.Position + tracker.BeatLength * fastOffset >= notes[fastFXIndex].startTime)
					{
						if (notes[fastFXIndex].type == BeatballNoteType.Fast)
						{
							CreateFX(transform, bpm / 120f, fastFXIndex, BeatballNoteType.Fast);
						}
						fastFXIndex++;
                    }

                    while (normalFXIndex < notes.Count && tracker.Position + tracker.BeatLength * normalOffset >= notes[normalFXIndex].startTime)
                    {
                        if (notes[normalFXIndex].type == BeatballNoteType.Normal)
                        {
                            CreateFX(transform, bpm / 120f, normalFXIndex, BeatballNoteType.Normal);
                        }
                        normalFXIndex++;
                    }

					// Spawns every note whose start time has passed, so a long step can enqueue
					// several balls at once.
					while (noteIndex < notes.Count && tracker.Position >= currentNote.startTime)
					{
						BeatballBall ball = CreateBall(currentNote, noteIndex);
						
						baseballs.Enqueue(ball);
						noteIndex++;
					}
					tracker.FixedUpdate();
					break;
			}

			if (baseballs.Count > 0)
			{
				if (autoplay && currentBall.CanHit(position))
				{
					if (currentBall.GetHitTiming(position) == BeatballTiming.Perfect)
					{
						autohit = true;
					}
				}
				CheckMiss();
			}

			// Wait for Rewired to be ready before polling controls
			if (!ReInput.isReady) return;

			ButtonPress();
		}

		/// <summary>
		/// Only a hit leaves the cooldown at zero; a whiff with no ball, or a swing outside the
		/// front ball's window, starts the cooldown, and presses are ignored until it runs out.
		/// </summary>
		protected void ButtonPress()
		{
			if (swingCooldownTimer == 0)
			{
				if (rewired.GetButtonDown("Low") || rewired.GetButtonDown("Top") || autohit)
				{

					// Swing
					if (baseballs.Count == 0)
					{
						// Whiff
						swingCooldownTimer = swingCooldown;
						animator.Play(rightPose ? "Beatball_whiff_right" : "Beatball_whiff_left", 0, 0);
					}
					else
					{
						if (currentBall.CanHit(position))
						{
							BeatballTiming timing = currentBall.GetHitTiming(position);
							// The offset is read before RegisterHit dequeues, because currentBall
							// changes afterward.
							float offset = currentBall.GetTimingOffset(position);
							BeatballBall ball = RegisterHit(timing);
							SendHitInfo(ball);

                            // Both backgrounds are switched off on every hit and switched back on
                            // only for a Perfect.
                            leftBG.SetActive(false);
                            rightBG.SetActive(false);

                            rightPose = ball.rightSide;
							SetCameraSide(rightPose);
							animator.Play(rightPose ? "Beatball_attack_left" : "Beatball_attack_right", 0, 0);
							Animator ballAnim = ball.GetComponent<Animator>();
							switch (timing)
							{
								case BeatballTiming.Early:
									ball.CreateWeakHitEffect(rightPose);
									ballAnim.Play(ball.rightSide ? "Baseball_early_right" : "Baseball_early_left");
									RuntimeManager.PlayOneShot(hitEarlySFX);
									break;
								case BeatballTiming.Perfect:
									leftBG.SetActive(true);
									rightBG.SetActive(true);
                                    ball.CreateHitEffect(rightPose);
									if (ball.noteInfo.homerun)
									{
										RuntimeManager.PlayOneShot(hitHomerunSFX);
										ballAnim.Play(ball.rightSide ? "Baseball_homerun_right" : "Baseball_homerun_left");
									}
									else
									{
										RuntimeManager.PlayOneShot(hitPerfectSFX);
										ballAnim.Play(ball.rightSide ? "Baseball_hit_right" : "Baseball_hit_left");
									}
									break;
								case BeatballTiming.Late:
									ball.CreateWeakHitEffect(rightPose);
									ballAnim.Play(ball.rightSide ? "Baseball_late_right" : "Baseball_late_left");
									RuntimeManager.PlayOneShot(hitLateSFX);
									break;
							}

							// Tutorial hits play effects but add no score.
							if (phase == BeatballPhase.Minigame)
							{
								BeatballScoreAddon.AddScore(timing, offset);
							}
						}
						else
						{
							swingCooldownTimer = swingCooldown;
							animator.SetTrigger("whiff");
						}
					}
				}
			}
			else
			{
				swingCooldownTimer = Mathf.Max(0, swingCooldownTimer - Time.deltaTime);
			}
		}

		/// <summary>
		/// Hook for subclasses, called with the ball already removed from the queue.
		/// </summary>
		protected virtual void SendHitInfo(BeatballBall ball) { }

		/// <summary>
		/// Only the front ball is checked, so at most one miss is registered per step.
		/// </summary>
		protected virtual void CheckMiss()
		{
			if (currentBall.PastHit(position))
			{
				BeatballBall ball = RegisterMiss();
				swingCooldownTimer = swingCooldown;
				rightPose = ball.rightSide;
				SetCameraSide(rightPose);
				ball.GetComponent<Animator>().Play(ball.rightSide ? "Baseball_miss_right" : "Baseball_miss_left");
				animator.Play(rightPose ? "Beatball_damage_left" : "Beatball_damage_right", 0, 0);
				// strikecount rises only in the minigame. With 10 strikes, the first miss turns
				// off strikes[0], the tenth turns off strikes[9], and the eleventh (11 > 10) loads
				// the lose level; in the tutorial the count stays 0 and nothing changes.
				if (strikecount <= strikes.Length)
				{
					if (strikecount > 0)
					{
						strikes[strikecount - 1].SetActive(false);
					}
				}
				else
				{
                    FileStorage.variables.SetValue(attemptVar, true);
                    LevelManager.LoadLevelStory(loadLevelLose);
                }

				if (phase == BeatballPhase.Minigame)
				{
					BeatballScoreAddon.ResetStreak();
				}

				RuntimeManager.PlayOneShot(missSFX);
			}
		}

		protected virtual void CheckForFX() { }

		/// <summary>
		/// An effect's side comes from its note index parity, even giving right; a type outside the
		/// three cases keeps the default entrance animation.
		/// </summary>
		protected virtual GameObject CreateFX(Transform parent, float speed, int index, BeatballNoteType type)
		{
			GameObject fx = Instantiate(ballFXPrefab, Vector3.zero, Quaternion.identity);
			if (index >= 0) SetpieceBeatballFXTracker.SetTrack(fx, index);
			fx.transform.SetParent(parent);
			fx.GetComponent<Animator>().speed = speed;
			fx.GetComponent<IBaseball>().SetType(type);
			string animName = "BBDFX_TestEntrance";
			bool rightSide = tutorialRightSide;
			rightSide = index % 2 == 0;

			switch (type)
			{
				case BeatballNoteType.Fast:
					animName = (rightSide) ? "BBDFX_fast_right" : "BBDFX_fast_left";
                    break;
				case BeatballNoteType.Normal:
					animName = (rightSide) ? "BBDFX_normal_right" : "BBDFX_normal_left";
                    break;
				case BeatballNoteType.Slow:
					animName = (rightSide) ? "BBDFX_slow_right" : "BBDFX_slow_left";
                    break;
			}
            fx.GetComponent<Animator>().Play(animName);
			return fx;
		}

		protected virtual BeatballBall CreateBall(BeatballNoteInfo noteInfo, int noteIndex)
		{
			GameObject obj = Instantiate(baseballPrefab, Vector3.zero, Quaternion.identity);
			BeatballBall ball = obj.GetComponent<BeatballBall>();
			// The ball gets the bpm / 120 speed factor, its index and the side stored when the
			// tutorial ended.
			ball.Init(transform, noteInfo, bpm / 120f, noteIndex, tutorialRightSide);
			if (noteInfo.type == BeatballNoteType.Normal)
			{
				obj.GetComponent<IBaseball>().SetType(noteInfo.type);
			}
			return ball;
		}

		/// <summary>
		/// Both register methods read currentBall before dequeuing it, so results is indexed by the
		/// ball being resolved.
		/// </summary>
		protected virtual BeatballBall RegisterHit(BeatballTiming timing)
		{
			switch (phase)
			{
				case BeatballPhase.Tutorial:
					tutorialStreak++;
					break;
				case BeatballPhase.Minigame:
					results[currentBall.index] = timing;
					break;
			}
			return baseballs.Dequeue();
		}

		protected BeatballBall RegisterMiss()
		{
			switch (phase)
			{
				case BeatballPhase.Tutorial:
					tutorialStreak = 0;
					break;
				case BeatballPhase.Minigame:
					results[currentBall.index] = BeatballTiming.Miss;
					strikecount++;
					break;
			}
			return baseballs.Dequeue();
		}

		/// <summary>
		/// The switch happens 0.25 s later in a coroutine, so several quick calls take effect in
		/// call order after the delay.
		/// </summary>
		protected virtual void SetCameraSide(bool rightPose)
		{
			StartCoroutine(SetCameraSideCo(rightPose));
		}

		IEnumerator SetCameraSideCo(bool rightPose)
		{
			yield return new WaitForSeconds(0.25f);
			if (rightPose)
			{
				leftCamera.gameObject.SetActive(false);
				rightCamera.gameObject.SetActive(true);
			}
			else
			{
				leftCamera.gameObject.SetActive(true);
				rightCamera.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Same switch as SetCameraSide but immediate, with no delay.
		/// </summary>
		public void ForceCameraSide(bool rightPose)
		{
			if (rightPose)
			{
				leftCamera.gameObject.SetActive(false);
				rightCamera.gameObject.SetActive(true);
			}
			else
			{
				leftCamera.gameObject.SetActive(true);
				rightCamera.gameObject.SetActive(false);
			}
		}
	}
}
