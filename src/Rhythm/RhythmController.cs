/*
 * Runs one song of the rhythm game. Start parses a beatmap and turns its flips, notes and commands
 * into queues. Once InitializeAndPlay has set play, each physics step releases whatever the
 * RhythmTracker's position has reached, spawning notes and measure bars a travel time ahead,
 * swapping sides and firing commands. Spawned notes sit under one shared "Note Group" object. They
 * are driven by broadcast RhythmUpdateBegin, RhythmUpdate and RhythmUpdateEnd messages and report
 * back through Hit, Miss, Dodge, CountHit and CountMiss, which change health, combo and the Score.
 * Every frame Update copies the results into QuaroRaController statics and finishes the
 * progression when the song ends or health reaches zero.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using FMODUnity;

using static DialogueVariables;

using Rewired;

namespace Rhythm {
	/// <summary>
	/// GetComponent in Awake relies on this attribute, so the parser is always present.
	/// </summary>
	[RequireComponent(typeof(BeatmapParser))]
	public class RhythmController : MonoBehaviour {
		public bool useSpecialNotes = true;
		public bool enableCountdown = true;
		public float songSpeed = -1f;
		/// <summary>
		/// Leniency is in seconds. leniencyMilliseconds turns it into a half-width hit window: 0.2
		/// gives 200 ms, so a note at 5000 ms can be hit from 4800 ms up to just before 5200 ms.
		/// </summary>
		public float leniency = .2f;
		/// <summary>
		/// These offsets are lengths along x; the left and right point properties multiply them by
		/// Vector3.left or Vector3.right. With 1.9 the left target is (-1.9, 0, 0), so
		/// leftNoteDistance from the default left spawn point (-15, 0, 0) is 13.1.
		/// </summary>
		public float noteTargetOffset = 1.9f;
		public float playerRestOffset = .9f;
		public float playerAttackOffset = 1.2f;
		public float playerHoldOffset = 1.0f;
		/// <summary>
		/// Feeds GetHeightOffset and also sets the up-next indicator height in UpdateFlips.
		/// </summary>
		public float heightOffset = 3.0f;
		/// <summary>
		/// Multiplies the damage taken in both Miss overloads.
		/// </summary>
		public float onHitDamageScale = 1.0f;
		public bool finalHitSlowmo = true;

		[Header("Spawn points and targets")]
		[Space(5)]
		[Tooltip("Where enemies will appear from the left")]
		public Vector3 leftSpawnPoint = new Vector3(-15f, 0, 0);
		[Tooltip("Where enemies will appear from the right")]
		public Vector3 rightSpawnPoint = new Vector3(15f, 0, 0);
		[Tooltip("Where Beat will rest when camera is centered")]
		public Vector3 centerRestPoint = new Vector3(0, 0, 0);
		[Tooltip("Where the camera will look at when aiming left")]
		public Vector3 leftCameraTargetPoint = new Vector3(-5.5f, 2, -6);
		[Tooltip("Where the camera will look at when centered")]
		public Vector3 centerCameraTargetPoint = new Vector3( 0.0f, 2,  -8);
		[Tooltip("Where the camera will look at when aiming right")]
		public Vector3 rightCameraTargetPoint = new Vector3  (5.5f, 2, -6);


		/// <summary>
		/// Start takes index 0, so the array must have at least one entry.
		/// </summary>
		[Header("Note Prefabs")]
		public NotePrefabGroup[] notePrefabGroups;
		/// <summary>
		/// All prefab properties below read through this group, so replacing it changes what every
		/// later CreateNote call instantiates.
		/// </summary>
		[HideInInspector]
		public NotePrefabGroup notePrefabGroup;
		
		/// <summary>
		/// Each of these properties reads the field of the same name from notePrefabGroup when it
		/// is called.
		/// </summary>
		public DefaultNote defaultNotePrefab {
			get { return notePrefabGroup.defaultNotePrefab; }
		}

		public FreestyleNote freestyleNotePrefab {
			get { return notePrefabGroup.freestyleNotePrefab; }
		}

		public DodgeNote dodgeNotePrefab {
			get { return notePrefabGroup.dodgeNotePrefab; }
		}

		public SpamNote spamNotePrefab {
			get { return notePrefabGroup.spamNotePrefab; }
		}

		public DoubleNote doubleNotePrefab {
			get { return notePrefabGroup.doubleNotePrefab; }
		}

		public HoldNote holdNotePrefab {
			get { return notePrefabGroup.holdNotePrefab; }
		}

		public LyricNote lyricNotePrefab {
			get { return notePrefabGroup.lyricNotePrefab; }
		}

		public SetpieceNote setpieceNotePrefab {
			get { return notePrefabGroup.setpieceNotePrefab; }
		}

		[Header("Score Billboards")]
		public BackgroundAccuracyDisplayboard backAccDisplay;
		/// <summary>
		/// Start puts these six billboards into scoreBillboards, keyed by Lane.
		/// </summary>
		public ScoreBillboard topLeftScoreBillboard;
		public ScoreBillboard midLeftScoreBillboard;
		public ScoreBillboard lowLeftScoreBillboard;
		public ScoreBillboard topRightScoreBillboard;
		public ScoreBillboard midRightScoreBillboard;
		public ScoreBillboard lowRightScoreBillboard;

		[Header("Up Next Indicators")]
		public SpriteRenderer upNextIndicatorRight;
		/// <summary>
		/// UpdateFlips fades these in up to two beats before a side swap and fades them out when
		/// the swap happens.
		/// </summary>
		public SpriteRenderer upNextIndicatorLeft;

        /// <summary>
        /// If this prefab is null, UpdateTiming spawns no bars but still advances measureBarIndex.
        /// </summary>
        [Header("Measure Bar Indicator")]
		public MeasureBar measureBarPrefab;

		[Header("Audio")]
		[Space(5)]
		public EventReference countdownStick;
		/// <summary>
		/// PlayOneShot plays these reference events in Hit, Dodge and Miss; Hit plays hitAssistSFX
		/// instead of hitSFX when the opposite height is being held.
		/// </summary>
		public EventReference hitSFX;
		public EventReference hitAssistSFX;
		public EventReference missSFX;
		public EventReference dodgeSFX;
		/// <summary>
		/// Start builds two separate instances from this one event, holdTopEvent and holdLowEvent,
		/// so a top hold and a low hold can each sound on its own.
		/// </summary>
		public EventReference holdSFX;
		/// <summary>
		/// Passed, along with countdownStick, to the RhythmTracker that Start builds.
		/// </summary>
		public EventReference fmodEvent;

		[Header("Text Display")]
		[Space(5)]
		public TextMeshProUGUI scoreDisplay;

		[Header("Effects")]
		[Space(5)]
		public ToggleFourByThree fourByThree;

		[Header("Setpiece Controller")]
		[Space(5)]
		public BaseSetpieceController setpieceController;
		public SetpieceControl setpieceControl;

		[Header("Misc.")]
		[Space(5)]
		public bool playOnStart;
		/// <summary>
		/// Start sets this to false. Only InitializeAndPlay sets it back to true, and it gates the
		/// tracker's Update and FixedUpdate and the spawning done before the tracker starts.
		/// </summary>
		public bool play;
		/// <summary>
		/// When set, the tracker gets a zero offset no matter what the player's options say.
		/// </summary>
		public bool ignorePlayerTimingOffset;
		public bool pauseWhenFinished;
		public bool assistModeOverride;
		public bool noFailOverride;
		/// <summary>
		/// Update applies this to the rhythm SFX bus volume every frame, so it takes effect at once
		/// and stays in force.
		/// </summary>
		public bool muteSFXOverride;
		public float assistLeniency;

		/// <summary>
		/// Read from options each time it is used. Callers pass Mathf.Abs of it to SetTimeScale, so
		/// a negative song speed still gives a positive time scale.
		/// </summary>
		public float timeScale {
			get {
				return FileStorage.beatmapOptions.songSpeed;
			}
		}

		/// <summary>
		/// In seconds. playerTimingOffsetMs converts it, and the tracker receives that value once,
		/// when it is built in Start.
		/// </summary>
		public float playerTimingOffset {
			get {
				return ignorePlayerTimingOffset ? 0f : FileStorage.options.rhythmTrackerPositionOffset;
			}
		}

		public float playerTimingOffsetMs {
			get {
				return 1000f * playerTimingOffset;
			}
		}

		public float leniencyMilliseconds {
			get {
				return leniency * 1000f;
			}
		}

		/// <summary>
		/// A scroll time in seconds. With 1.5 a note timed at 10000 ms is spawned once the tracker
		/// position reaches 8500 ms; measure bars use the same lead time.
		/// </summary>
		public float noteTravelTime {
			get {
				return FileStorage.beatmapOptions.scrollSpeed;
			}
		}

		/// <summary>
		/// True if either the saved option or the inspector override is set; noFail combines its
		/// two sources the same way.
		/// </summary>
		public bool assistMode {
			get {
				return FileStorage.beatmapOptions.useAssistMode || assistModeOverride;
			}
		}

		public bool noFail {
			get {
				return FileStorage.beatmapOptions.noFail || noFailOverride;
			}
		}

		public float noteTravelMs {
			get {
				return noteTravelTime * 1000f;
			}
		}

		public Vector3 leftRestPoint {
			get { return playerRestOffset * Vector3.left; }
		}

		public Vector3 rightRestPoint {
			get { return playerRestOffset * Vector3.right; }
		}

		public Vector3 leftAttackPoint {
			get { return playerAttackOffset * Vector3.left; }
		}

		public Vector3 rightAttackPoint {
			get { return playerAttackOffset * Vector3.right; }
		}

		public Vector3 leftHoldPoint {
			get { return playerHoldOffset * Vector3.left; }
		}

		public Vector3 rightHoldPoint {
			get { return playerHoldOffset * Vector3.right; }
		}

		public Vector3 leftTargetPoint {
			get { return noteTargetOffset * Vector3.left; }
		}

		public Vector3 rightTargetPoint {
			get { return noteTargetOffset * Vector3.right; }
		}

		/// <summary>
		/// Straight-line distance a note covers from its spawn point to its target point on that
		/// side.
		/// </summary>
		public float leftNoteDistance {
			get { return Mathf.Abs(Vector3.Distance(leftTargetPoint, leftSpawnPoint)); }
		}

		public float rightNoteDistance {
			get { return Mathf.Abs(Vector3.Distance(rightTargetPoint, rightSpawnPoint)); }
		}

		/// <summary>
		/// These totals add up the per-height counters. CountNote raises the note counts as notes
		/// spawn, so the totals grow during play and do not start at the beatmap's size.
		/// </summary>
		public int totalNoteCount {
			get { return topNoteCount + midNoteCount + lowNoteCount; }
		}

		public int totalNoteHitCount {
			get { return topNoteHitCount + midNoteHitCount + lowNoteHitCount; }
		}

		public int totalNoteMissCount {
			get { return topNoteMissCount + midNoteMissCount + lowNoteMissCount; }
		}

		/// <summary>
		/// Holds the spawned notes within 10 ms of the last tutorial command's start. FixedUpdate
		/// pauses the song when one of them is reached before all of them report ShouldUnpause.
		/// </summary>
		[HideInInspector]
		public HashSet<BaseNote> pauseNotes = new HashSet<BaseNote>();
		/// <summary>
		/// FixedUpdate adds every pause note whose hit time has been reached while the tutorial
		/// holds; TutorialResume empties both collections.
		/// </summary>
		[HideInInspector]
		public List<BaseNote> missedPauseNotes = new List<BaseNote>();
		/// <summary>
		/// Passed to each ShowTutorial call and flipped afterwards, so successive tutorials
		/// alternate between the two values.
		/// </summary>
		[HideInInspector]
		public bool pauseNoteEven = true;
		
		/// <summary>
		/// UpdateCommands raises this with each due command and commandObject.
		/// TutorialCommandReached has the matching signature and can be its listener.
		/// </summary>
		[Serializable]
		public class CommandEvent : UnityEngine.Events.UnityEvent<CommandInfo, GameObject>{}
		public CommandEvent commandReached;

		/// <summary>
		/// FixedUpdate fetches TutorialOverlay from this object on every step, so it must be
		/// assigned and carry that component.
		/// </summary>
		public GameObject commandObject;

		/// <summary>
		/// Invoked at the end of CountHit, after the attack has been added to the score and shown;
		/// null-conditional, so it may stay unassigned.
		/// </summary>
		[Header("Optional")]
		public CountHitEvent onHitExtendEvent;
		[Serializable]
		public class CountHitEvent : UnityEngine.Events.UnityEvent<AttackInfo>{}
		/// <summary>
		/// Invoked at the end of CountMiss in the same way.
		/// </summary>
		public CountHitEvent onMissExtendEvent;
		/// <summary>
		/// Update invokes this only once, the first frame the song is over and the tracker has
		/// stopped.
		/// </summary>
		public UnityEngine.Events.UnityEvent onComplete;

		[HideInInspector]
		public BeatmapParser parser;
		[HideInInspector]
		public Beatmap beatmap;
		[HideInInspector]
		public AudioSource[] audioSources;

		/// <summary>
		/// Starts at 8 and is then copied from the tracker's CountdownBeat. Update only runs
		/// UpdatePaused once this reaches zero or below, so pause handling waits for the countdown
		/// to end.
		/// </summary>
		[HideInInspector]
		public int countdownPhase = 8;
		[HideInInspector]
		public RhythmPlayer player;
		[HideInInspector]
		public RhythmCamera cameraObject;
		[HideInInspector]
		public SongInfo song;
		/// <summary>
		/// Rebuilt on every UpdateUpcoming call. It maps each lane to its nearest live killable
		/// note, with lanes dropped when a dodge or spam rule takes priority.
		/// </summary>
		[HideInInspector]
		public Dictionary<Lane, BaseKillableNote> upcoming = new Dictionary<Lane, BaseKillableNote>();

		private FMOD.Studio.EventInstance musicInstance;
		
		/// <summary>
		/// the songtracker
		/// </summary>
		[HideInInspector]
		public RhythmTracker songTracker;
		private Dictionary<Lane, ScoreBillboard> scoreBillboards = new Dictionary<Lane, ScoreBillboard>();

		/// <summary>
		/// Set on the first FixedUpdate after the tracker reports Started; it gates the per-step
		/// timing, spawning and flip updates and the SFX pitch tracking.
		/// </summary>
		private bool isPlaying;
		/// <summary>
		/// Makes sure the progression's Finish, or the results load, happens once, on both the
		/// completed path and the game-over path.
		/// </summary>
		private bool isFinished;
		/// <summary>
		/// Makes sure onComplete fires and the finish variable is set only once.
		/// </summary>
		private bool isCompleted;
		/// <summary>
		/// true when tutorial window is on screen
		/// </summary>
		[HideInInspector]
		public bool showingTutorial;
		/// <summary>
		/// goes from 1 to 0 when tutorial window hides. 1 is fully visible, 0 is invisible
		/// </summary>
		[HideInInspector]
		public float tutorialOpacity;
		private float delayTimer;
		/// <summary>
		/// Index of the next timing point in beatmap.timingPoints that UpdateTiming will apply.
		/// </summary>
		private int timingPointIndex;
		/// <summary>
		/// Beat index, counted from the latest applied timing point, at which the next pair of
		/// measure bars will be placed.
		/// </summary>
		private int measureBarIndex;
		
		/// <summary>
		/// Counts notes as they spawn, split by height; freestyle children that join a parent are
		/// not counted.
		/// </summary>
		private int topNoteCount;
		private int midNoteCount;
		private int lowNoteCount;
		/// <summary>
		/// CountHit and CountMiss raise these per-height counters; GetNextLaneIndex adds each pair
		/// to find how many notes in a height have been resolved.
		/// </summary>
		[HideInInspector]
		public int topNoteHitCount;
		[HideInInspector]
		public int midNoteHitCount;
		[HideInInspector]
		public int lowNoteHitCount;
		[HideInInspector]
		public int topNoteMissCount;
		[HideInInspector]
		public int midNoteMissCount;
		[HideInInspector]
		public int lowNoteMissCount;

		/// <summary>
		/// Parent for every spawned note, created in Awake. UpdateUpcoming, TutorialCommandReached
		/// and the rhythm broadcasts find notes through it.
		/// </summary>
		private GameObject noteGroup;
		/// <summary>
		/// Set by UpdateUpcoming to the last non-past dodge note found at each height, or null;
		/// UpcomingTwins returns None while either is set.
		/// </summary>
		[HideInInspector]
		public DodgeNote upcomingDodgeTop;
		[HideInInspector]
		public DodgeNote upcomingDodgeLow;
		/// <summary>
		/// The head note of a run of freestyle notes. While it is set, CreatePendingNotes keeps
		/// dequeuing notes whatever their time, and later freestyle notes on the same side become
		/// its children.
		/// </summary>
		[HideInInspector]
		public FreestyleNote freestyleParent;

		/// <summary>
		/// Copied from the beatmap in Start and consumed from the front. Only the front item's time
		/// is checked, so items are released strictly in queue order.
		/// </summary>
		Queue<FlipInfo> flips;
		Queue<NoteInfo> notes;
		Queue<CommandInfo> commands;

		[HideInInspector]
		public Score score;
		[HideInInspector]
		public bool cameraIsCentered;

		// Misc. trackers for special notes.
		[HideInInspector]
		public bool playerAlreadyHitNote;
		/// <summary>
		/// FixedUpdate resets this to Height.None whenever pHNHresetTimer is at or below zero.
		/// </summary>
		[HideInInspector]
		public Height prevHoldNoteHeight;
		/// <summary>
		/// FixedUpdate lowers this by fixedDeltaTime on each step while it is above zero; from then
		/// on prevHoldNoteHeight is cleared on every step.
		/// </summary>
		[HideInInspector]
		public float pHNHresetTimer = 1f;
		/// <summary>
		/// UpdateTiming writes only slots 0 (left) and 2 (right), replacing them with each new
		/// measure.
		/// </summary>
		[HideInInspector]
		public MeasureBar[] measureBars = new MeasureBar[4]; // Four bars

		/// <summary>
		/// Rewired player 0. It supplies the Top and Low presses that end a pause and the rumble on
		/// each beat.
		/// </summary>
		Player rewired;
		float indicatorHeight;
		/// <summary>
		/// Makes the up-next indicator and zoom set up only once per flip; it is cleared when the
		/// flip fires.
		/// </summary>
		bool indicatingFlip;

		/// <summary>
		/// Created in Start and stopped and released in OnDestroy.
		/// </summary>
		[HideInInspector]
		public FMOD.Studio.EventInstance holdTopEvent;
		[HideInInspector]
		public FMOD.Studio.EventInstance holdLowEvent;


		/// <summary>
		/// After a normal end it counts down in scaled time before the finish. Game over resets it
		/// to 3 and counts it down in unscaled time, because the time scale is then being taken to
		/// zero.
		/// </summary>
		public float waitBeforePausingSeconds = 2f;

		/// <summary>
		/// Resume grace period. It is reset to 0.1 s each paused frame and must count down to
		/// exactly zero before a Top or Low press resumes the song.
		/// </summary>
		private float pauseinputdelay = 0.1f;

		
		/// <summary>
		/// Passed to the progression's Finish on both end paths unless a setlist is running.
		/// </summary>
		[Header("OPTIONAL")]
		public string loadLevelWhenFinished;
		/// <summary>
		/// When non-empty, the variable named through MakeVarName is set to true once the song
		/// completes.
		/// </summary>
		public string setVariableWhenFinished;

		/// <summary>
		/// FindObjectOfType returns the first active RhythmCamera and RhythmPlayer in the scene, so
		/// only one of each should exist.
		/// </summary>
		private void Awake() {
			parser = GetComponent<BeatmapParser>();
			
			audioSources = GetComponents<AudioSource>();
			cameraObject = FindObjectOfType<RhythmCamera>();
			player = FindObjectOfType<RhythmPlayer>();

			// The note group is put at local zero under this object's parent, so notes share the
			// controller's parent space; with no parent it stays at the scene root.
			noteGroup = new GameObject("Note Group");
			if (transform.parent != null) {
				noteGroup.transform.SetParent(transform.parent);
				noteGroup.transform.localPosition = Vector3.zero;
			}
		}

		private void Start() {
			rewired = ReInput.players.GetPlayer(0);

			// The first prefab group is the default; replacing notePrefabGroup later changes the
			// notes spawned afterwards.
			notePrefabGroup = notePrefabGroups[0];

			holdTopEvent = RuntimeManager.CreateInstance(holdSFX);
			holdLowEvent = RuntimeManager.CreateInstance(holdSFX);

			// Parsing must come first, because the queues and the score's significant note count
			// are read from the parsed beatmap.
			parser.ParseBeatmap();
			beatmap = parser.beatmap;
			
			flips = new Queue<FlipInfo>(beatmap.flips);
			notes = new Queue<NoteInfo>(beatmap.notes);
			commands = new Queue<CommandInfo>(beatmap.commands);

			// Built with the leniency in milliseconds and the beatmap's significant note count.
			// Tier names 0 to 5 are added next, and CountHit and Show compare tiers by these
			// numbers.
			score = new Score(5, leniencyMilliseconds, beatmap.GetSignificantNoteCount(), 20, 4);
			score.AddTierName(0, "MISS");
			score.AddTierName(1, "BARELY");
			score.AddTierName(2, "OKAY");
			score.AddTierName(3, "GOOD");
			score.AddTierName(4, "GREAT");
			score.AddTierName(5, "PERFECT");

			scoreBillboards[Lane.TopLeft]   = topLeftScoreBillboard;
			scoreBillboards[Lane.MidLeft]   = midLeftScoreBillboard;
			scoreBillboards[Lane.LowLeft]   = lowLeftScoreBillboard;
			scoreBillboards[Lane.TopRight]  = topRightScoreBillboard;
			scoreBillboards[Lane.MidRight]  = midRightScoreBillboard;
			scoreBillboards[Lane.LowRight]  = lowRightScoreBillboard;
			
			// Play starts with the camera aimed right and the player on the right; UpdateFlips
			// picks later camera targets from the player's side.
			cameraObject.SetTargetPoint(rightCameraTargetPoint);
			player.ChangeSide(Side.Right);

			// The tracker takes the player offset in milliseconds here and preloads audio using
			// the parser's audio key.
			songTracker = new RhythmTracker(fmodEvent, countdownStick, playerTimingOffsetMs);
			songTracker.PreloadFromTable(parser.audioKey);
			
			song.score = 0;
			song.accuracy = 1f;
			song.health = 100f;
			song.damagePerHit = 10f;
			song.regainHealth = 5f;
			song.combo = 0;
			song.hitLast = false;
			song.countdownPhase = 8;
			song.gameOver = false;
			song.over = false;
			song.isPausedWait = false;

            // A setpiece control replaces the default damage of 10 and regain of 5 set just above.
            if (setpieceControl != null)
            {
				song.damagePerHit = setpieceControl.damageOverride;
				song.regainHealth = setpieceControl.regainHealthOverride;
            }

			// In a setlist, health carries over from the previous song instead of starting at 100.
			if (QuaroRaController.rhythmProgression is SetlistProgression) {
				song.health = ((SetlistProgression)QuaroRaController.rhythmProgression).health;
			}

			QuaroRaController.SetTimeScale(Mathf.Abs(timeScale), 0);

			indicatorHeight = heightOffset;

            if (setpieceControl != null)
            {
				setpieceControl.SetUpMinigames();
            }
			
			// Nothing advances until InitializeAndPlay runs; with playOnStart it runs here, using
			// enableCountdown.
			play = false;
			if (playOnStart) {
				InitializeAndPlay(enableCountdown);
			}
		}

		/// <summary>
		/// Begins timing things to make them appear onscreen
		/// </summary>
		/// <param name="countdownOn">if true, add 4 counts of the first bpm you see as a countdown.</param>
		public void InitializeAndPlay(bool countdownOn) {
			// Returns at once if play is already set, so a second call cannot add a second
			// countdown.
			if (play) return;

			if (countdownOn) {
				// Needs at least one timing point; its beat length sets the countdown tempo.
				var tp = beatmap.timingPoints[0];

				// The first argument is 750 ms plus eight beats: with a 500 ms beat it is 750 +
				// 4000 = 4750.
				songTracker.AddCountdown(750.0f + 8 * tp.beatLength, beatmap.countdownEnd, tp.beatLength);
				song.countdownBeatLength = tp.beatLength;
			}
			
			play = true;
		}

		/// <summary>
		/// Releases the tracker and both hold instances. It then leaves the shared rhythm SFX bus
		/// unpaused at full volume, with its pitch set to the current song speed.
		/// </summary>
		private void OnDestroy() {
			QuaroRaController.isPlayingBeatmap = false;

			songTracker.StopAndRelease();

			holdTopEvent.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
			holdTopEvent.release();

			holdLowEvent.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
			holdLowEvent.release();

			/// reset the sfx bus to its default values
			FMOD.Studio.Bus c = RuntimeManager.GetBus("bus:/sfx/rhythm");
			c.setPaused(false);
			c.setVolume(1f);

			FMOD.ChannelGroup channelGroup;
			c.getChannelGroup(out channelGroup);
			channelGroup.setPitch(timeScale);
		}

		/// <summary>
		/// Runs when inspector values change in the editor and reapplies the song speed to the time
		/// scale.
		/// </summary>
		private void OnValidate()
		{
			QuaroRaController.SetTimeScale(Mathf.Abs(timeScale), 0);
		}

		/// <summary>
		/// Per-frame work covers tracker updates, pause input, the SFX bus state, copying results
		/// to QuaroRaController, and the end-of-song and game-over paths.
		/// </summary>
		private void Update() {
			if (play) {
				songTracker.Update();
			}

			// Pause and resume handling is skipped until the countdown has finished.
			if (countdownPhase <= 0) {
				UpdatePaused();
			}

			// Set every frame, so muteSFXOverride can be changed at any time during play.
			if (!muteSFXOverride) {
				FMOD.Studio.Bus rhythmSFX = RuntimeManager.GetBus("bus:/sfx/rhythm");
				rhythmSFX.setVolume(1f);
			} else {
				FMOD.Studio.Bus rhythmSFX = RuntimeManager.GetBus("bus:/sfx/rhythm");
				rhythmSFX.setVolume(0f);
			}

			/// when the timescale goes to zero, pause the bus too.
			if (Time.timeScale <= 0) {
				// With time stopped, the SFX bus is paused too. It is unpaused only while play is
				// set, so a song that has not started leaves the bus as it was.
				FMOD.Studio.Bus rhythmSFX = RuntimeManager.GetBus("bus:/sfx/rhythm");
				rhythmSFX.setPaused(true);
			} else if (play) {
				FMOD.Studio.Bus rhythmSFX = RuntimeManager.GetBus("bus:/sfx/rhythm");
				rhythmSFX.setPaused(false);
			}

			song.countdownPhase = countdownPhase;
			song.isPlaying = songTracker.Playing;
			// Keeps the highest combo seen; Miss resets combo but never lowers maxCombo.
			song.maxCombo = song.maxCombo < song.combo ? song.combo : song.maxCombo;

			// Record data to static class
			QuaroRaController.prevAccuracy = song.accuracy = score.accuracyScore;
			// These statics are refreshed every frame, so they hold the latest results after this
			// object is gone.
			QuaroRaController.prevMaxCombo = song.maxCombo;
			QuaroRaController.prevScore = song.score = (int) score.totalScore;
			QuaroRaController.prevMiss = song.missCount;
			QuaroRaController.prevBarely = song.barelyCount;
			QuaroRaController.prevOk = song.okCount;
			QuaroRaController.prevGood = song.goodCount;
			QuaroRaController.prevGreat = song.greatCount;
			QuaroRaController.prevPerfect = song.perfectCount;
			QuaroRaController.prevFail = song.gameOver;
			// Average latency is written only after at least one precise hit, which avoids
			// dividing by zero.
			if(song.numHitsWithPreciseAccuracy != 0)
			{
				QuaroRaController.prevAvgLatency = song.summedPreciseAccuracy / song.numHitsWithPreciseAccuracy;
			}
			// Title and difficulty version are joined on two lines for display.
			QuaroRaController.prevSongTitle = parser.beatmap.metadata.title + "\n" + parser.beatmap.metadata.version;
			QuaroRaController.prevSongName = parser.beatmap.metadata.title;
			QuaroRaController.prevSongDiff = parser.beatmap.metadata.version;

			// song.over means every note has been spawned, not resolved. The finish path therefore
			// also waits for the tracker to stop playing.
			if (song.over && !song.isPlaying) {
				if (!isCompleted) {
					onComplete.Invoke();

					// Must not be null, since Length is read directly.
					if (setVariableWhenFinished.Length > 0) {
						FileStorage.variables.SetValue(MakeVarName(setVariableWhenFinished), true);
					}
					isCompleted = true;
				}
			
				// Counts down in scaled time. With pauseWhenFinished set, the pause menu state is
				// reasserted every frame; otherwise one finish runs.
				if (waitBeforePausingSeconds <= 0f) {
					if (pauseWhenFinished) {
						QuaroRaController.pausedState = PausedState.InPauseMenu;
					} else if (!isFinished) {
						// With no progression in the OffsetWizard scene, the results scene loads.
						// A setlist receives score and remaining health, and any other progression
						// receives the level name.
						if (QuaroRaController.rhythmProgression == null && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "OffsetWizard") {
							LevelManager.LoadLevel("OffsetWizardResults", 0, true, false);
						} else if (QuaroRaController.rhythmProgression is SetlistProgression) {
							((SetlistProgression)QuaroRaController.rhythmProgression).Finish((int)score.totalScore, (int)song.health);
						} else {
							QuaroRaController.rhythmProgression?.Finish(loadLevelWhenFinished);
						}

						isFinished = true;
					}
				} else {
					waitBeforePausingSeconds -= Time.deltaTime;
				}
			} else {
				// Game over triggers only once, when health has reached zero and no-fail is off.
				if (song.health <= 0f && !noFail && !song.gameOver) {
					song.gameOver = true;

					// The time scale is sent to zero. The wait is then counted in unscaled time so
					// it still runs out, after which a setlist is finished with zero health.
					waitBeforePausingSeconds = 3f;

					QuaroRaController.SetTimeScale(0f, 1f);
				}

				if (song.gameOver) {
					waitBeforePausingSeconds -= Time.unscaledDeltaTime;

					if (waitBeforePausingSeconds <= 0f && !isFinished) {
						if (QuaroRaController.rhythmProgression is SetlistProgression) {
							((SetlistProgression)QuaroRaController.rhythmProgression).Finish((int)score.totalScore, 0);
						} else {
							QuaroRaController.rhythmProgression?.Finish(loadLevelWhenFinished);
						}

						isFinished = true;
					}
				}
			}
		}

		/// <summary>
		/// Physics-rate work covers SFX pitch, tracker stepping, note spawning and the timelines,
		/// tutorial pausing, and the three-phase broadcast that drives notes and the player.
		/// </summary>
		private void FixedUpdate() {
			// After the final hit, the SFX pitch is fixed to the song speed, the tracker is told
			// to ignore the time scale, and the beatmap-playing flag is cleared.
			if (song.hitLast) {
				FMOD.Studio.Bus bus = RuntimeManager.GetBus("bus:/sfx/rhythm");

				FMOD.ChannelGroup g;
				bus.getChannelGroup(out g);
				g.setPitch(timeScale);

				songTracker.IgnoreTimeScale(true);

				QuaroRaController.isPlayingBeatmap = false;
			} else if (isPlaying) {
				// SFX pitch follows both the game's time scale and the tracker's pitch; at half
				// time scale and pitch 1 it is 0.5.
				float t = Time.timeScale * songTracker.Pitch;

				FMOD.Studio.Bus bus = RuntimeManager.GetBus("bus:/sfx/rhythm");
				
				FMOD.ChannelGroup g;
				bus.getChannelGroup(out g);

				g.setPitch(t);
			}

			if (play) {
				songTracker.FixedUpdate();

				// During the countdown, notes due early are already spawned and the upcoming map
				// is filled, so they arrive on time when the song starts.
				if (!songTracker.Started) {
					UpdateCountdown();
					CreatePendingNotes();

					UpdateUpcoming();
				} else if (!isPlaying) {
					// Runs once, on the first step after the tracker starts: it marks play under
					// way, turns off the 4:3 effect and resumes the tracker instantly.
					isPlaying = true;
					QuaroRaController.isPlayingBeatmap = true;

					fourByThree.useFourByThree = false;

					songTracker.Resume(PitchMode.Instant);
				}
			}

			// While some pause note still does not allow unpausing, reaching any one's hit time
			// pauses the song. With no pause notes, or with all of them allowing it,
			// TutorialResume runs and does nothing unless a tutorial is showing.
			if (pauseNotes.Count > 0 && !pauseNotes.All(n => n.ShouldUnpause())) {
				foreach (BaseNote note in pauseNotes) {
					if (songTracker.Position >= note.hitTime) {
						missedPauseNotes.Add(note);
						
						TutorialPause();
					}
				}
			} else {
				TutorialResume();
			}
			
			// Opacity rises at 1/0.15 per second, from 0 to 1.5 in 0.225 s, and falls at 1/0.1 per
			// second, from 1.5 to 0 in 0.15 s.
			if (showingTutorial) {
				tutorialOpacity = Mathf.MoveTowards(tutorialOpacity, 1.5f, Time.deltaTime / 0.15f);
			} else {
				tutorialOpacity = Mathf.MoveTowards(tutorialOpacity, 0.0f, Time.deltaTime / 0.1f);
			}

			// Opacity is mapped from the 0.5 to 1.5 range onto 0 to 1, so values up to 0.5 show
			// nothing and 1.0 gives half.
			commandObject.GetComponent<TutorialOverlay>().FadeTutorial(Mathf.InverseLerp(0.5f, 1.5f, tutorialOpacity));

			// Order matters here: the beat and timing point are refreshed before spawning, and
			// flips and commands come before the upcoming map is rebuilt from the spawned notes.
			if (isPlaying) {
				UpdateTiming();
				UpdateCountdown();
				CreatePendingNotes();
				UpdateFlips();
				UpdateCommands();
				UpdateUpcoming();
			}

				// Each phase reaches every note under the group and then the player before the
				// next phase starts; this runs on every step even before play begins.
				noteGroup.BroadcastMessage("RhythmUpdateBegin", null, SendMessageOptions.DontRequireReceiver);
				player.SendMessage("RhythmUpdateBegin", null, SendMessageOptions.DontRequireReceiver);

				noteGroup.BroadcastMessage("RhythmUpdate", null, SendMessageOptions.DontRequireReceiver);
				player.SendMessage("RhythmUpdate", null, SendMessageOptions.DontRequireReceiver);

				noteGroup.BroadcastMessage("RhythmUpdateEnd", null, SendMessageOptions.DontRequireReceiver);
				player.SendMessage("RhythmUpdateEnd", null, SendMessageOptions.DontRequireReceiver);

				player.input.CycleAssist();

			if (pHNHresetTimer <= 0f) {
				prevHoldNoteHeight = Height.None;
			} else {
				pHNHresetTimer -= Time.fixedDeltaTime;
			}
		}

		/// <summary>
		/// Releases every note whose spawn time, its hit time minus the travel time, has been
		/// reached. A note with the same time as the previous non-dodge note is marked as a twin,
		/// and each new note receives the previous note's transform as linkedTwin.
		/// </summary>
		private void CreatePendingNotes() {
			bool playerAlreadyHitNote = false;
			float timeHitLast = Mathf.NegativeInfinity;
			Transform linkedTwin = null;

			// Once a freestyle head is set, the time test is bypassed. The next non-freestyle note
			// is also dequeued early, and creating it clears freestyleParent so the time test
			// applies again.
			while (notes.Count > 0 && !IsSetpieceOtherMode && ((songTracker.Position >= notes.Peek().time - noteTravelMs) || freestyleParent != null)) {
				NoteInfo peekInfo = notes.Dequeue();
				// Example: two Default notes at 1000 ms and then a Dodge at 1000 ms. The second
				// Default is marked as a twin, while the Dodge is not marked and leaves the saved
				// time alone.
				if (peekInfo.time == timeHitLast && peekInfo.type != NoteType.Dodge) {
					playerAlreadyHitNote = true;
				} else playerAlreadyHitNote = false;
					
				if (peekInfo.type != NoteType.Dodge) {
					/// save the time, because if the next note has the
					/// time, then the player has got to hit multiple notes
					timeHitLast = peekInfo.time;
				}

				linkedTwin = CreateNote(peekInfo, playerAlreadyHitNote, linkedTwin).transform;

				// The song counts as over as soon as the last note is spawned; Update still waits
				// for the tracker to stop.
				if (notes.Count == 0) {
					song.over = true;
				}
			}
		}

		/// <summary>
		/// manages pausing and unpausing the game
		/// </summary>
		private void UpdatePaused() {
			// While the game is paused, each frame keeps the tracker easing into a pause, marks
			// that an unpause must be confirmed and refills the input delay.
			if (QuaroRaController.isPaused) {
				song.isPausedWait = true;

				pauseinputdelay = 0.1f;
				songTracker.Pause(PitchMode.Smooth);
			} else {
				// Once unpaused, the time scale is kept heading to zero until the player presses
				// Top or Low after the delay; the song speed and tracker are then restored.
				if (song.isPausedWait) /// only if the player has pressed unpause
				{
					QuaroRaController.SetTimeScale(0f, 5f);

					// Lowers the delay by unscaled time. When a decrement takes it to zero or
					// below, the next frame clamps it to exactly zero, which the check below
					// requires.
					pauseinputdelay = pauseinputdelay <= 0 ? 0 : pauseinputdelay -= Time.unscaledDeltaTime;

					if(rewired.GetButtonDown("Top") || rewired.GetButtonDown("Low"))
					{
						if(pauseinputdelay == 0)
						{
							QuaroRaController.SetTimeScale(Mathf.Abs(timeScale), 10f);
							song.isPausedWait = false;
							songTracker.Resume(PitchMode.Smooth);
						}
					}
				}
			}
		}

		/// <summary>
		/// Copies the tracker's countdown beat, which Update hands on to song.countdownPhase and
		/// uses to gate pause handling.
		/// </summary>
		void UpdateCountdown() {
			countdownPhase = songTracker.CountdownBeat;
		}

		void UpdateTiming() {
			// isBeat, evenBeat and oddBeat are true only on the step the beat index changes, and
			// false on every other step.
			if (songTracker.BeatLength != 0) {
				var newIndex = songTracker.GetBeatIndex();
				if (song.beatIndex != newIndex) {
					song.beatIndex = newIndex;
					song.isBeat = true;
					song.evenBeat = songTracker.GetBeatIsEven();
					song.oddBeat = songTracker.GetBeatIsOdd();

					if (songTracker.Playing && FileStorage.options.GetRumble()) {
						rewired.SetVibration(0, .5f, .1f);
					}
				} else {
					song.isBeat = false;
					song.evenBeat = false;
					song.oddBeat = false;
				}
			}

			// At most one timing point is applied per step. The index moves on only when the point
			// is uninherited and the tracker's timeline position has passed its time.
			if (timingPointIndex < beatmap.timingPoints.Count) {
				TimingPointInfo tp = beatmap.timingPoints[timingPointIndex];
				if (tp.uninherited && songTracker.TimelinePosition > tp.time) {
					songTracker.SetBeatTiming(tp.time, tp.beatLength);

					// Beat and measure counting restart from the new timing point, so measure bar
					// positions are measured from it.
					song.beatIndex = 0;
					measureBarIndex = 0;

					timingPointIndex++;
				}
			}

			float measureBarPosition = songTracker.GetBeatPosition(measureBarIndex, beatmap.timingPoints);

		    // A bar pair is spawned a travel time before the measure's beat position; no more bars
		    // appear once all notes have been spawned.
		    if (songTracker.Position >= measureBarPosition - noteTravelMs && !song.over) {
				if (measureBarPrefab != null && FileStorage.options.isMeasureBarsOn) {
		      		measureBars[0] = Instantiate(measureBarPrefab, GetSpawnPoint(Side.Left), Quaternion.identity);
					measureBars[0].Init(this, Side.Left, false, measureBarPosition);

					measureBars[2] = Instantiate(measureBarPrefab, GetSpawnPoint(Side.Right), Quaternion.identity);
					measureBars[2].Init(this, Side.Right, false, measureBarPosition);
				}
				measureBarIndex++;
			}
		}

		/// <summary>
		/// When the next flip is due, it toggles the centered camera or swaps the player's side,
		/// retargets the camera and hides the indicators. Within two beats before it, the flip is
		/// announced once.
		/// </summary>
		void UpdateFlips() {
			if (flips.Count > 0 && songTracker.Position >= flips.Peek().time) {
				FlipInfo info = flips.Dequeue();

				if (info.toggleCenter) {
					if (cameraIsCentered) {
						cameraIsCentered = false;
					} else {
						cameraIsCentered = true;
					}
				} else {
					player.ChangeSide(player.side.GetOpposite());
				}

				// Centered takes precedence; otherwise the camera follows the player's side.
				if (cameraIsCentered) {
					cameraObject.SetTargetPoint(centerCameraTargetPoint);
				} else if (player.side == Side.Right) {
					cameraObject.SetTargetPoint(rightCameraTargetPoint);
				} else if (player.side == Side.Left) {
					cameraObject.SetTargetPoint(leftCameraTargetPoint);
				}

				indicatingFlip = false;

				upNextIndicatorLeft.DOFade(0, .2f);
				upNextIndicatorRight.DOFade(0, .2f);
			} else if (flips.Count > 0 && songTracker.Position >= flips.Peek().time - 2f * songTracker.BeatLength) {
				// The indicator height follows what comes next. With the default heightOffset of
				// 3, a twin or mid note gives 2, a top note 3 and a low note 1; with no next note
				// the height is left as it was.
				FlipInfo info = flips.Peek();
				NoteInfo nextNote = info.nextNote;

				if (!indicatingFlip) {
					if (info.twinNote != null) {
						indicatorHeight = heightOffset / 2f + .5f;
					} else {
						if (nextNote != null) {
							if (nextNote.height == Height.Top) {
								indicatorHeight = heightOffset;
							} else if (nextNote.height == Height.Low) {
								indicatorHeight = 1f;
							} else {
								indicatorHeight = heightOffset / 2f + .5f;
							}
						}
					}

					// Nothing is shown for centering flips or while the camera is centered. A
					// player on the right gets the left indicator, placed at (rightSpawnPoint +
					// rightRestPoint) / 2.5 from this object, which is x 6.36 with the defaults.
					if (!info.toggleCenter && !cameraIsCentered) {
						if (player.side == Side.Right && !indicatingFlip) {
							upNextIndicatorLeft.DOFade(1f, .2f);
							upNextIndicatorLeft.transform.position = transform.position + (rightSpawnPoint + rightRestPoint) / 2.5f + new Vector3(0f, indicatorHeight, -1f);
							
							// && binds tighter than ||, so ZoomOut mode always zooms, while All
							// mode zooms only when this flip's own swap mode is ZoomOut. The
							// zoomed target is the center target shifted 1 on x and 0.5 on z.
							if (FileStorage.options.cameraSwapMode == CameraSwapMode.ZoomOut ||
								FileStorage.options.cameraSwapMode == CameraSwapMode.All &&
								info.swapMode == CameraSwapMode.ZoomOut) {
								cameraObject.SetTargetPoint(new Vector3(centerCameraTargetPoint.x + 1f, centerCameraTargetPoint.y, centerCameraTargetPoint.z + 0.5f));
							}
						} else if (!indicatingFlip) {
							upNextIndicatorRight.DOFade(1f, .2f);
							upNextIndicatorRight.transform.position = transform.position + (leftSpawnPoint + leftRestPoint) / 2.5f + new Vector3(0f, indicatorHeight, -1f);

							if (FileStorage.options.cameraSwapMode == CameraSwapMode.ZoomOut ||
								FileStorage.options.cameraSwapMode == CameraSwapMode.All &&
								info.swapMode == CameraSwapMode.ZoomOut) {
								cameraObject.SetTargetPoint(new Vector3(centerCameraTargetPoint.x - 1f, centerCameraTargetPoint.y, centerCameraTargetPoint.z + 0.5f));
							}
						}
					}
					
					indicatingFlip = true;
				}
			}
		}

		/// <summary>
		/// Every command due at this step is sent, in queue order; with no listener assigned it is
		/// still dequeued and dropped.
		/// </summary>
		void UpdateCommands() {
			while (commands.Count > 0 && songTracker.Position >= commands.Peek().start) {
				commandReached?.Invoke(commands.Dequeue(), commandObject);
			}
		}

		/// <summary>
		/// Replaces the pause set each time. For lane 1 commands it gathers the already spawned
		/// notes whose hit time is within 10 ms of the command start; other lanes show the tutorial
		/// with an empty set.
		/// </summary>
		public void TutorialCommandReached(CommandInfo info, GameObject obj)
		{
			TutorialOverlay tutOverlay = obj.GetComponent<TutorialOverlay>();

			pauseNotes.Clear();
			if (info.lane == 1) {
				BaseNote[] allNotes = noteGroup.GetComponentsInChildren<BaseNote>();

				foreach (var note in allNotes) {
					if (Mathf.Abs(note.hitTime - info.start) <= 10f) {
						pauseNotes.Add(note);
					}
				}
			}

			tutOverlay.ShowTutorial(pauseNotes, pauseNoteEven);
			pauseNoteEven = !pauseNoteEven;
		}

		/// <summary>
		/// Rebuilds the upcoming map from every spawned note on each call. It then drops
		/// player-side top or low entries that a sooner dodge or an active spam note should take
		/// over.
		/// </summary>
		void UpdateUpcoming() {
			upcoming.Clear();
			upcomingDodgeTop = null;
			upcomingDodgeLow = null;
			SpamNote spamNote = null;

			BaseNote[] allNotes = noteGroup.GetComponentsInChildren<BaseNote>();
			foreach (var n in allNotes) {
				if (n is BaseKillableNote) {
					BaseKillableNote note = (BaseKillableNote) n;
					// Remembers the last SpamNote found, whether dead or alive.
					if (note is SpamNote) spamNote = (SpamNote) note;
					if (note != null && !note.dead) {
						BaseKillableNote existingNote;
						// The first live note found in a lane is kept. A later one replaces it
						// only if it is due sooner and is neither past nor out of the hit window.
						if (!upcoming.TryGetValue(note.lane, out existingNote)) {
							upcoming.Add(note.lane, note);
						}
						else if (note.hitTime < existingNote.hitTime && !note.isPast && !PastHitRange(note.hitTime)) {
							upcoming[note.lane] = note;
						}
					}
				}
				else if (n is DodgeNote) {
					DodgeNote note = (DodgeNote) n;
					// Of the dodges not yet past, the last one found at each height is kept.
					if (!note.isPast) {
						if (note.height == Height.Top) {
							upcomingDodgeTop = note;
						} else if (note.height == Height.Low) {
							upcomingDodgeLow = note;
						}
					}
				}
			}

			// A dodge due before the killable note in the player's lane at the same height takes
			// the lane over, so that entry is removed.
			if (upcomingDodgeTop != null) {
				BaseKillableNote existingNote;
				if (upcoming.TryGetValue(Lane.Top(player.side), out existingNote)) {
					if (upcomingDodgeTop.hitTime < existingNote.hitTime) {
						upcoming.Remove(Lane.Top(player.side));
					}
				}
			}

			if (upcomingDodgeLow != null) {
				BaseKillableNote existingNote;
				if (upcoming.TryGetValue(Lane.Low(player.side), out existingNote)) {
					if (upcomingDodgeLow.hitTime < existingNote.hitTime) {
						upcoming.Remove(Lane.Low(player.side));
					}
				}
			}

			if (spamNote != null) {
				BaseKillableNote existingNote;
				// While the player holds Top or Low, a note due before the spam note in that lane
				// causes the spam note's lane entry to be removed.
				if (player.input.anyTop && upcoming.TryGetValue(Lane.Top(player.side), out existingNote)) {
					if (existingNote.hitTime < spamNote.hitTime) {
						upcoming.Remove(spamNote.lane);
					}
				}

				if (player.input.anyLow && upcoming.TryGetValue(Lane.Low(player.side), out existingNote)) {
					if (existingNote.hitTime < spamNote.hitTime) {
						upcoming.Remove(spamNote.lane);
					}
				}
			}
		}

		string GetScoreDisplay() {
			return score.GetScoreText();
		}

		/// <summary>
		/// Counts the beatmap's hit objects, not the remaining note queue.
		/// </summary>
		private int GetNoteCount() {
			return beatmap.hitObjects.Count;
		}

		private int GetEndNoteIndex() {
			// Last index in the hitObject list (order of notes in the beatmap file)
			return beatmap.hitObjects.Count - 1;
		}

		/// <summary>
		/// Spawns a note with no twin flag or linked twin.
		/// </summary>
		private void CreateNote(NoteInfo info) {
			CreateNote(info, false, null);
		}

		/// <summary>
		/// Records spawned notes with the setpiece control, if there is one.
		/// </summary>
		void SetpieceTrackNotes(BaseNote note)
		{
			if (setpieceControl == null) return;
			setpieceControl.createdNotes.Add(note);
		}

		/// <param name="twinNote">if true, the player is hitting two notes</param>
		private BaseNote CreateNote(NoteInfo info, bool twinNote, Transform linkedTwin) {
			// Returns null, and spawns nothing, while a setpiece control has rhythm turned off.
			if (IsSetpieceOtherMode) return null;

			// A freestyle note on the other side ends the current run and becomes the head of a
			// new one below.
			if (info.type == NoteType.Freestyle && freestyleParent != null && info.side != freestyleParent.side)
				freestyleParent = null;

			// Each type is instantiated at its side's spawn point. Every non-freestyle type clears
			// the freestyle run, and only Default and Hold receive the twin flag and linked
			// transform.
			switch (info.type) {
				case NoteType.Default:
					DefaultNote defaultNote = Instantiate(defaultNotePrefab, GetSpawnPoint(info.side), Quaternion.identity);
					defaultNote.Init(info, this, noteGroup, twinNote, linkedTwin);
					freestyleParent = null;
					CountNote(info.height);
					SetpieceTrackNotes(defaultNote);
					return defaultNote;
				case NoteType.Freestyle:
					FreestyleNote freestyleNote = Instantiate(freestyleNotePrefab, GetSpawnPoint(info.side), Quaternion.identity);
					freestyleNote.Init(info, this, noteGroup, false, null);
					if (freestyleParent == null) {
						freestyleParent = freestyleNote;
						CountNote(info.height);
					} else {
						freestyleParent.AddChildNote(freestyleNote);
					}
					
					SetpieceTrackNotes(freestyleNote);
					return freestyleNote;
				case NoteType.Dodge:
					DodgeNote dodgeNote = Instantiate(dodgeNotePrefab, GetSpawnPoint(info.side), Quaternion.identity);
					dodgeNote.Init(info, this, noteGroup);
					freestyleParent = null;
					CountNote(info.height);
					SetpieceTrackNotes(dodgeNote);
					return dodgeNote;
				case NoteType.Spam:
					SpamNote spamNote = Instantiate(spamNotePrefab, GetSpawnPoint(info.side), Quaternion.identity);
					spamNote.Init(info, this, noteGroup);
					freestyleParent = null;
					CountNote(info.height);
					SetpieceTrackNotes(spamNote);
					return spamNote;
				case NoteType.Double:
					DoubleNote doubleNote = Instantiate(doubleNotePrefab, GetSpawnPoint(info.side), Quaternion.identity);
					doubleNote.Init(info, this, noteGroup);
					freestyleParent = null;
					CountNote(info.height);
					SetpieceTrackNotes(doubleNote);
					return doubleNote;
				case NoteType.Hold:
					HoldNote holdNote = Instantiate(holdNotePrefab, GetSpawnPoint(info.side), Quaternion.identity);
					holdNote.Init(info, this, noteGroup, twinNote, linkedTwin);
					freestyleParent = null;
					CountNote(info.height);
					SetpieceTrackNotes(holdNote);
					return holdNote;
				case NoteType.Setpiece:
					SetpieceNote setpieceNote = Instantiate(setpieceNotePrefab, GetSpawnPoint(info.side), Quaternion.identity);
					setpieceNote.Init(info, this, noteGroup, false, null);

					// Setpiece notes require setpieceController to be assigned.
					setpieceController.OnNoteSpawn(setpieceNote); // hand it off to our controller so it can do whatever it wants with it

					freestyleParent = null;
					CountNote(info.height);
					SetpieceTrackNotes(setpieceNote);
					return setpieceNote;
				default:
					// Any note type without a case stops spawning with an exception.
					throw new Exception(string.Format("Unhandled note type '{0}'", info.type));
			}
		}

		/// <summary>
		/// Reports whether the player's top and low lanes both hold notes due at the same moment.
		/// Holds compare hitTimeFirst, other notes compare hitTime, and a mixed pair gives None.
		/// </summary>
		public TwinKind UpcomingTwins() {
			var topLane = Lane.Top(player.side);
			var midLane = Lane.Mid(player.side);
			var lowLane = Lane.Low(player.side);

			// Any upcoming dodge, or any note in the mid lane, rules out a twin.
			if (upcomingDodgeTop != null || upcomingDodgeLow != null) {
				return TwinKind.None;
			}

			BaseKillableNote m, t, b;
			if (upcoming.TryGetValue(midLane, out m)) {
				return TwinKind.None;
			}

			if (upcoming.TryGetValue(topLane, out t) && upcoming.TryGetValue(lowLane, out b)) {
				var tIsHold = t is HoldNote;
				var bIsHold = b is HoldNote;

				if (tIsHold && bIsHold) {
					if (t.hitTimeFirst == b.hitTimeFirst) return TwinKind.Hold;
				} else if (!tIsHold && !bIsHold) {
					if (t.hitTime == b.hitTime) return TwinKind.Twin;
				}
			}

			return TwinKind.None;
		}

		/// <summary>
		/// Returns the per-height counts of spawned notes; any other height gives -1, and CountNote
		/// ignores such heights.
		/// </summary>
		public int GetLaneCount(Height height) {
			switch (height) {
				case Height.Low:
					return lowNoteCount;
				case Height.Mid:
					return midNoteCount;
				case Height.Top:
					return topNoteCount;
				default: // Things can break down
					return -1;
			}
		}

		/// <summary>
		/// Called once per spawned note, but not for freestyle children joining an existing head.
		/// </summary>
		public void CountNote(Height height) {
			switch (height) {
				case Height.Low:
					lowNoteCount++;
					break;
				case Height.Mid:
					midNoteCount++;
					break;
				case Height.Top:
					topNoteCount++;
					break;
			}
		}

		/// <summary>
		/// Uses the height's offset extension with 0.5 and heightOffset.
		/// </summary>
		public Vector3 GetHeightOffset(Height height) {
			// temporarily added height offset
			return height.GetNoteOffset(0.5f, heightOffset);
		}

		/// <summary>
		/// Side.Pick selects the left or right spawn point for the side.
		/// </summary>
		public Vector3 GetSpawnPoint(Side side) {
			return side.Pick(leftSpawnPoint, rightSpawnPoint);
		}

		public Vector3 GetTargetPoint(Side side) {
			return side.Pick(leftTargetPoint, rightTargetPoint);
		}

		/// <summary>
		/// The number of resolved notes at a height equals the index of the next one: 3 hits and 1
		/// miss on Top give 4.
		/// </summary>
		public int GetNextLaneIndex(Height height) {
			switch (height) {
				case Height.Low:
					return lowNoteHitCount + lowNoteMissCount;
				case Height.Mid:
					return midNoteHitCount + midNoteMissCount;
				case Height.Top:
					return topNoteHitCount + topNoteMissCount;
				default: // Things can break down
					return -1;
			}
		}

		/// <summary>
		/// Same as GetNextLaneIndex, summed over all three heights.
		/// </summary>
		public int GetNextIndex() {
			return totalNoteHitCount + totalNoteMissCount;
		}

		// Notify player and score systems
		public void Hit(Height height, bool silent = false) {
			// The health regain counter counts hits. A hit that finds it at 5 or more restores
			// health and resets it to 0, so health returns on every sixth hit without a miss.
			int womboComboLength = 5;
			// Silent hits skip all sound. Hitting Low while Top is held, or Top while Low is held,
			// plays the assist sound.
			if (!silent) {
				if (player.heldTop && height == Height.Low) {
					RuntimeManager.PlayOneShot(hitAssistSFX);
				} else if (player.heldLow && height == Height.Top) {
					RuntimeManager.PlayOneShot(hitAssistSFX);
				} else {
					RuntimeManager.PlayOneShot(hitSFX);
				}
			}

			player.alreadyHitHeights.Add(height);

			// Example with a regain of 5: health 97 is above 95, so it becomes 100 and never rises
			// past it; at 90 it becomes 95.
			song.health = song.currentWomboCombo >= womboComboLength ?
				(song.health <= 100f - song.regainHealth ? song.health + song.regainHealth : 100f) :
				song.health;
			song.currentWomboCombo = song.currentWomboCombo >= womboComboLength ?
				0 :
				song.currentWomboCombo + 1;

			// A hit also ends any tutorial pause that is showing.
			RhythmCamera.Shake(.02f, .05f);
			TutorialResume();
		}

		/// <summary>
		/// A dodge records the opposite height as already hit.
		/// </summary>
		public void Dodge(Height height) {
			RuntimeManager.PlayOneShot(dodgeSFX);
			player.alreadyHitHeights.Add(height.GetOpposite());

			TutorialResume();
		}

		/// <summary>
		/// Resets combo and the regain counter, takes damagePerHit scaled by onHitDamageScale and
		/// adds a 0.1 miss penalty to input.
		/// </summary>
		public void Miss() {
			RuntimeManager.PlayOneShot(missSFX);
			song.combo = song.currentWomboCombo = 0;
			song.health -= song.damagePerHit * onHitDamageScale;
			// Example: health 5 with 10 damage gives -5, which is clamped to 0; at zero, Update
			// starts the game over unless no-fail is on.
			song.health = Mathf.Clamp(song.health, 0f, 100f);
			player.input.SetMissPenalty(.1f);
		}

		/// <summary>
		/// Same as Miss but with an explicit damage amount and an optional sound.
		/// </summary>
		public void Miss(float damage, bool sfx = true) {
			if (sfx) {
				RuntimeManager.PlayOneShot(missSFX);
			}
			song.combo = song.currentWomboCombo = 0;
			song.health -= damage * onHitDamageScale;
			song.health = Mathf.Clamp(song.health, 0f, 100f);
			player.input.SetMissPenalty(.1f);
		}

		/// <summary>
		/// Latency is averaged only from hits with a bonus score or tiers 1 to 4, leaving out tier
		/// 0 (MISS) and tier 5 (PERFECT) unless they carry a bonus.
		/// </summary>
		public void Show(AttackInfo attack) {
			backAccDisplay.Display(attack, score);
			if(attack.HasBonusScore(score) || (attack.GetAccuracyTier(score) > 0 && attack.GetAccuracyTier(score) < 5))
			{
				song.numHitsWithPreciseAccuracy = song.numHitsWithPreciseAccuracy + 1;
				song.summedPreciseAccuracy += attack.GetPreciseAccuracy(score);
			}
		}

		/// <summary>
		/// Counts a hit by height, adds it to the score, shows it and then raises onHitExtendEvent.
		/// </summary>
		public void CountHit(Height height, AttackInfo attack) {
			switch (height) {
				case Height.Low:
					lowNoteHitCount++;
					break;
				case Height.Mid:
					midNoteHitCount++;
					break;
				case Height.Top:
					topNoteHitCount++;
					break;
			}

			// Only tiers above BARELY raise the combo; a BARELY hit leaves it unchanged.
			if (attack.GetAccuracyTier(score) > 1) song.combo++;

			score.AddAttack(attack);
			Show(attack);

			onHitExtendEvent?.Invoke(attack);
		}

		/// <summary>
		/// Misses are also added to the score, so they count toward accuracy.
		/// </summary>
		public void CountMiss(Height height, AttackInfo attack) {
			switch (height) {
				case Height.Low:
					lowNoteMissCount++;
					break;
				case Height.Mid:
					midNoteMissCount++;
					break;
				case Height.Top:
					topNoteMissCount++;
					break;
			}

			score.AddAttack(attack);
			Show(attack);

			onMissExtendEvent?.Invoke(attack);
		}

		/// <summary>
		/// The window is from hitTime - leniency up to, but not including, hitTime + leniency: with
		/// 200 ms leniency and a hit time of 5000, from 4800 to just under 5200.
		/// </summary>
		public bool WithinHitRange(float hitTime) {
			return !PastHitRange(hitTime) && songTracker.Position >= hitTime - leniencyMilliseconds;
		}

		public bool PastHitRange(float hitTime) {
			return songTracker.Position >= hitTime + leniencyMilliseconds;
		}

		/// <summary>
		/// Pauses only once per showing; later calls while it shows do nothing.
		/// </summary>
		public void TutorialPause() {
			if (showingTutorial == false) {
				showingTutorial = true;
				songTracker.Pause(PitchMode.Smooth);
			}
		}

		/// <summary>
		/// Resumes instantly and empties the pause sets only if a tutorial is showing, so calls
		/// from Hit and Dodge are harmless otherwise.
		/// </summary>
		public void TutorialResume() {
			if (showingTutorial) {
				showingTutorial = false;
				songTracker.Resume(PitchMode.Instant);
				pauseNotes.Clear();
				missedPauseNotes.Clear();
			}
		}

		/// <summary>
		/// True only when a setpiece control exists and its rhythm is off; note spawning stops
		/// while this is true.
		/// </summary>
		public bool IsSetpieceOtherMode {
			get {
				if (setpieceControl == null) return false;
				if (setpieceControl.RhythmOn) return false;
				return true;
			}
		}
	
		/// <summary>
		/// SongInfo is a struct held in the song field. Code here changes that field in place, and
		/// any copy taken elsewhere will not see later changes.
		/// </summary>
		public struct SongInfo {
			public int beatIndex;
			public bool isBeat;
			public bool evenBeat;
			public bool oddBeat;
			public float dspSongTime;
			public float dspSongTimeOffset;
			public bool over;

			public int countdownPhase;
			public float countdownBeatLength;

			public int score;
			public float accuracy;
			public float health;
			public float damagePerHit;
			public float regainHealth;
			public int combo;
			public int currentWomboCombo;
			public int lastAcc;

			public int perfectCount;
			public int greatCount;
			public int goodCount;
			public int okCount;
			public int barelyCount;
			public int missCount;
			public int maxCombo;
			public int numHitsWithPreciseAccuracy;
			public float summedPreciseAccuracy;
			public bool hitLast;
			public bool isPlaying;
			public bool isPausedWait;
			public bool gameOver;
		}
	}
}
