// The minigame scenes: the batting cage (BeatballController with its results screen) and the set-piece
// stages (a song whose commands switch to the batting minigame, or to the beat-jump in the jump stage,
// open QTE windows and change set-piece scenes; the QTE overlay lives there too).
using Cinemachine;
using FMODUnity;
using Minigames;
using QTE;
using Rhythm;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public static partial class Scenes
{
    static partial void RegisterMinigames()
    {
        // Each scene name maps to a builder that the host runs to fill that scene. Both set-piece
        // names share one builder, and their lambdas fix which minigame the chart's first minigame
        // command starts: batting for "SetpieceStage", the beat-jump for "SetpieceJumpStage".
        StandIn.Host.RegisterScene("BattingCage", BattingCage);
        StandIn.Host.RegisterScene("SetpieceStage", () => SetpieceStage(Minigames.Type.Beatball));
        StandIn.Host.RegisterScene("SetpieceJumpStage", () => SetpieceStage(Minigames.Type.Teleport));
    }

    /// The batting minigame: a tutorial (three of each ball), then the song's pitches, then the results.
    static void BattingCage()
    {
        // The boot objects and the loading screen come first, so the LevelManager exists before
        // the minigame objects that read it are added.
        Boot();
        LoadingScreen();
        // The templates below hang under this inactive holder. As children of an inactive object,
        // they don't run Awake or Update until the controller instantiates copies of them.
        GameObject prefabs = MinigamePrefabs();
        var batting = Add<BeatballController>("BeatballController");
        batting.beatmapAsset = Resources.Load<TextAsset>("Beatmaps/BattingCage/Beatball");
        batting.animator = Add<Animator>("Beat", batting.transform);
        // There are three strike markers, named "Strike 1" to "Strike 3" from i + 1. The array is
        // sized first, and the loop runs to its Length, so changing the 3 changes both.
        batting.strikes = new GameObject[3];
        for (int i = 0; i < batting.strikes.Length; i++)
            batting.strikes[i] = new GameObject("Strike " + (i + 1));
        batting.baseballPrefab = Baseball(prefabs.transform);
        batting.ballFXPrefab = Add<AnimEvents.BB_Drone_AnimEvents>("BallFX", prefabs.transform).gameObject;
        batting.ballFXPrefab.AddComponent<Animator>();
        batting.leftCamera = Add<CinemachineVirtualCamera>("Left Camera");
        batting.rightCamera = Add<CinemachineVirtualCamera>("Right Camera");
        batting.leftBG = new GameObject("Left BG");
        batting.rightBG = new GameObject("Right BG");
        // Winning and losing both load the same scene.
        batting.loadLevelWin = batting.loadLevelLose = "C2_TrainStationNight";
        // These two dialogue variable names are handed to the controller as strings. They must
        // match the "$"-prefixed variables the dialogue storage holds, or the attempt and
        // completion flags land on other names.
        batting.attemptVar = "$beatball_attempted";
        batting.completedVar = "$beatball_completed";
        BeatballSounds(batting);
        batting.song = Sound("event:/music/beatball");
        // The results screen is built last, as a root object of its own, and stays hidden until
        // the minigame shows it.
        MinigameResults();
    }

    /// <summary>
    /// BattingCage and SetpieceBatting both use this. SetpieceBeatballController can be passed
    /// here, so it is a BeatballController, and both controllers get the same fourteen batting
    /// sounds.
    /// </summary>
    static void BeatballSounds(BeatballController batting)
    {
        batting.hitEarlySFX = Sound("event:/sfx/beatball/hit_early");
        batting.hitPerfectSFX = Sound("event:/sfx/beatball/hit_perfect");
        batting.hitHomerunSFX = Sound("event:/sfx/beatball/hit_homerun");
        batting.hitLateSFX = Sound("event:/sfx/beatball/hit_late");
        batting.missSFX = Sound("event:/sfx/beatball/miss");
        batting.tickSFX = Sound("event:/sfx/beatball/tick");
        batting.fastBallSFX = Sound("event:/sfx/beatball/ball_fast");
        batting.normalBallSFX = Sound("event:/sfx/beatball/ball_normal");
        batting.slowBallSFX = Sound("event:/sfx/beatball/ball_slow");
        batting.fastBatta = Sound("event:/sfx/beatball/fast_batta");
        batting.fastSwing = Sound("event:/sfx/beatball/fast_swing");
        batting.slowClick00 = Sound("event:/sfx/beatball/slow_click_0");
        batting.slowClick01 = Sound("event:/sfx/beatball/slow_click_1");
        batting.slowClick02 = Sound("event:/sfx/beatball/slow_click_2");
    }


    /// An inactive holder of the templates a scene instantiates (prefabs are not assets here).
    static GameObject MinigamePrefabs()
    {
        var prefabs = new GameObject("Prefabs");
        // Deactivating the holder before anything is parented to it keeps every template inactive
        // in the hierarchy from the moment it is added.
        prefabs.SetActive(false);
        return prefabs;
    }

    /// The ball template: its animation, hit effects and the drone events (IBaseball).
    static GameObject Baseball(Transform prefabs)
    {
        var ball = Add<BeatballBall>("Baseball", prefabs);
        ball.gameObject.AddComponent<Animator>();
        ball.gameObject.AddComponent<AnimEvents.BB_Drone_AnimEvents>();
        // All three hit effects share one object, and so do all three weak hits. Only the first of
        // each is reparented, which moves the shared object, so the holder gets one "HitEffect"
        // and one "WeakHit".
        ball.hitEffect1 = ball.hitEffect2 = ball.hitEffect3 = new GameObject("HitEffect");
        ball.weakHit1 = ball.weakHit2 = ball.weakHit3 = new GameObject("WeakHit");
        // Without this parenting, the effect objects would sit at the scene root, active, instead
        // of inactive under the template holder.
        ball.hitEffect1.transform.SetParent(prefabs, false);
        ball.weakHit1.transform.SetParent(prefabs, false);
        return ball.gameObject;
    }

    /// The scene's LevelManager (its transition animator on a canvas).
    /// The minigame results screen (CustomResults), hidden until the minigame ends.
    public static CustomResults MinigameResults()
    {
        // Everything the results screen shows hangs under the canvas below. The letter, the grades
        // and the score evaluation sit on the results object itself.
        var results = Add<CustomResults>("CustomResults");
        results.canvas = new GameObject("Results Canvas");
        results.canvas.transform.SetParent(results.transform, false);
        // The canvas starts inactive. Activating it later is what fires the thump emitter, which
        // plays on ObjectEnable.
        results.canvas.SetActive(false);
        results.itemizedText = Add<TextMeshProUGUI>("Itemized", results.canvas.transform);
        results.totalText = Add<TextMeshProUGUI>("Total", results.canvas.transform);
        results.wiggle = Add<UITransformWiggle3D>("Wiggle", results.canvas.transform);
        // The canvas thumps as it shows and the results slide in on the thump (called from the canvas's own
        // OnEnable, Setup would start the screen a second time, inside CustomResults.Activate).
        var thump = results.canvas.AddComponent<StudioEventEmitter>();
        thump.EventReference = Sound("event:/ui/score_thump");
        thump.PlayEvent = EmitterGameEvent.ObjectEnable;
        var intro = results.canvas.AddComponent<Audio.TriggerEventAtAudioPosition>();
        intro.emitter = thump;
        intro.canTriggerEvent = true;
        // The wiggle's Setup runs only through this listener, when the thump reaches its trigger,
        // and not from the canvas being enabled.
        intro.unityEvent.AddListener(results.wiggle.Setup);
        results.FX1 = new GameObject("FX1");
        results.FX2 = new GameObject("FX2");
        results.FX1.transform.SetParent(results.transform, false);
        results.FX2.transform.SetParent(results.transform, false);
        var letter = results.gameObject.AddComponent<CustomScoreLetter>();
        Fill(letter);
        // Each name is a non-public instance field of CustomScoreLetter. Reflection fills it with
        // a MeshRenderer object under the canvas. A name that doesn't match a field makes GetField
        // return null, and SetValue then throws.
        foreach (string part in new[] { "letter", "plus", "scribbles", "how" })
        {
            var go = new GameObject(part);
            go.transform.SetParent(results.canvas.transform, false);
            go.AddComponent<MeshRenderer>();
            typeof(CustomScoreLetter).GetField(part, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(letter, go);
        }
        // The letter's own grade list is read, not replaced, and the grades below are added to
        // that same list object. GradePrinter is then handed the same reference, so its index into
        // the list matches the letter's.
        var grades = (System.Collections.Generic.List<CustomScoreLetter.Grade>)typeof(CustomScoreLetter)
            .GetField("letterGrades", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(letter);
        // Eight grades are built with identical timing: a 1 s draw, a white flash starting at half
        // the draw and decaying by 0.5, and linear 0-to-1 color curves over 1 s. Only the index
        // passed to Validate tells them apart.
        for (int i = 0; i < 8; i++)
        {
            var grade = new CustomScoreLetter.Grade { values = new CustomScoreLetter.LetterValues { drawSeconds = 1f, whiteStartPercent = 0.5f, whiteDecay = 0.5f } };
            grade.scribble.durationRGB = 1f;
            grade.scribble.animR = grade.scribble.animG = grade.scribble.animB = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            grade.scribble.durationFlash = 0.5f;
            grade.Validate(i);
            grades.Add(grade);
        }
        results.gameObject.AddComponent<GradePrinter>().grades = grades;
        results.addDelayNearFinish = 0;   // the last points count up in shrinking steps, with no wait added between them
        var evaluation = results.gameObject.AddComponent<CustomScoreEvaluation>();
        // There are seven thresholds, from 9000 down to 1000, each holding only a score. They are
        // added out of any required order and then put in order by SortList.
        foreach (int score in new[] { 9000, 8000, 6500, 5000, 3500, 2000, 1000 })
            evaluation.scoreThresholds.Add(new CustomScoreEvaluation.Threshold { score = score });
        evaluation.SortList();
        return results;
    }

    /// The set-piece song "Curveball/Normal": rhythm notes, a pressed QTE window, the first minigame (whistle
    /// command to the next command), notes again, a mashed QTE window, then a cutscene. SetpieceStage holds the
    /// batting minigame first, SetpieceJumpStage the beat-jump.
    static void SetpieceStage(Minigames.Type first)
    {
        Boot();
        LoadingScreen();
        GameObject prefabs = MinigamePrefabs();
        // The main camera carries the "MainCamera" tag so that Camera.main lookups find it. The
        // chromatic aberration settings are added to the post-process profile of the volume just
        // added.
        Add<Camera>("Main Camera").tag = "MainCamera";
        Add<PostProcessVolume>("PostProcess").profile.AddSettings<ChromaticAberration>();
        Add<CurveConstructor>("CurveConstructor");
        var smoke = Add<SmokeRingPooling>("SmokeRingPooling");
        // The pool is told not to search for a player, and each of its three lists gets one ring.
        smoke.findPlayer = false;
        foreach (string list in new[] { "smokeRings", "boringRings", "smokeIndicators" })
        {
            var ring = new SmokeRingPooling.SmokeRing { transform = new GameObject(list).transform };
            ring.transform.SetParent(smoke.transform, false);
            // The pool's lists are fetched by field name through MinigameField with no value, so
            // nothing is written. Each returned list is added to in place.
            MinigameField<System.Collections.Generic.List<SmokeRingPooling.SmokeRing>>(smoke, list).Add(ring);
        }

        // The rhythm stage
        var rhythmCam = Add<RhythmCamera>("Rhythm Camera");
        // The rendering camera is a child of the RhythmCamera object. The SetpieceController below
        // gets this child Camera, while SetpieceControl gets the parent object.
        var rhythmCamera = Add<Camera>("Camera", rhythmCam.transform);
        rhythmCamera.gameObject.AddComponent<VHS_Effect>();
        var player = Add<RhythmPlayer>("Beat");
        player.gameObject.AddComponent<RhythmPlayerInput>();
        Add<SpriteRenderer>("Sprite", player.transform).gameObject.AddComponent<Animator>();
        player.landingEffect = new GameObject("Landing");
        player.landingEffect.transform.SetParent(prefabs.transform, false);
        player.dustCloud = Add<SpriteRenderer>("Dust", prefabs.transform).gameObject;
        var assist = Add<RhythmAssist>("Assist");
        assist.player = player;
        Add<SpriteRenderer>("Sprite", assist.transform).gameObject.AddComponent<Animator>();
        // The parser and the RhythmController share one object. The chart is named by the path
        // "Curveball/Normal", and playOnStart starts the song as the scene starts.
        var parser = Add<BeatmapParser>("RhythmController");
        parser.beatmapPath = "Curveball/Normal";
        var rhythm = parser.gameObject.AddComponent<RhythmController>();
        rhythm.playOnStart = true;
        rhythm.fmodEvent = Sound("event:/music/song");
        rhythm.countdownStick = Sound("event:/sfx/rhythm/countdown_stick");
        rhythm.hitSFX = Sound("event:/sfx/rhythm/hit");
        rhythm.hitAssistSFX = Sound("event:/sfx/rhythm/hit_assist");
        rhythm.missSFX = Sound("event:/sfx/rhythm/miss");
        rhythm.dodgeSFX = Sound("event:/sfx/rhythm/dodge");
        rhythm.holdSFX = Sound("event:/sfx/rhythm/hold");
        // The stage has one note group, built from templates under the inactive holder.
        rhythm.notePrefabGroups = new[] { SetpieceNotes(prefabs.transform) };
        var tutorial = Add<TutorialOverlay>("Commands");
        tutorial.rhythm = rhythm;
        tutorial.backgroundDisplay = Add<UnityEngine.UI.Image>("Tutorial Background", tutorial.transform);
        tutorial.imageDisplay = Add<UnityEngine.UI.Image>("Tutorial Image", tutorial.transform);
        tutorial.promptDisplay = Add<TextMeshProUGUI>("Tutorial Prompt", tutorial.transform);
        // The rhythm controller's command object is the tutorial overlay, which points back at the
        // controller.
        rhythm.commandObject = tutorial.gameObject;

        // The set-piece: its scenes, QTE windows and minigames
        var setpiece = Add<Setpiece>("Setpiece");
        // Two set-piece scenes are set up: the combat scene from 0 s, and the out-of-combat
        // "Cutscene" from 15 s into the song.
        setpiece.combatRootTransform = setpiece.transform;
        setpiece.scenes = new[]
        {
            new SetpieceScene { mode = SetpieceMode.InCombat, startTimeInSeconds = 0f },
            new SetpieceScene { mode = SetpieceMode.OutOfCombat, rootSetpieceObjectName = "Cutscene", startTimeInSeconds = 15f },
        };
        // The object's name must equal the second scene's rootSetpieceObjectName, "Cutscene". The
        // "SetpieceObject" tag is set in the initializer, on the object's creation.
        var cutscene = new GameObject("Cutscene") { tag = "SetpieceObject" };
        Add<UnityEngine.UI.Image>("Cutscene Art", cutscene.transform);
        // The scene switcher, the QTE controller and the QTE UI all share the same Setpiece and
        // RhythmController instances built above.
        var sceneSwitch = Add<SetpieceController>("SetpieceController");
        sceneSwitch.setpiece = setpiece;
        sceneSwitch.rhythmController = rhythm;
        sceneSwitch.rhythmCamera = rhythmCamera;
        var qte = Add<SetpieceQTEController>("SetpieceQTEController");
        qte.setpiece = setpiece;
        qte.rhythmController = rhythm;
        var qteUI = Add<SetpieceQTEUIController>("SetpieceQTEUI");
        qteUI.setpiece = setpiece;
        qteUI.rhythmController = rhythm;
        qteUI.hitEvent = Sound("event:/sfx/qte/hit");
        qteUI.missEvent = Sound("event:/sfx/qte/miss");
        Fill(qteUI);
        QTEControl overlay = QTEOverlay(out GameObject pressRef, out QTERefMash mashRef);
        // There are two QTE windows, index 0 and index 1. Their events are created before any
        // listener is added, because AddListener on a missing event would throw.
        setpiece.qteTriggers = new[] { new SetpieceQTETriggers { index = 0 }, new SetpieceQTETriggers { index = 1 } };
        foreach (SetpieceQTETriggers trigger in setpiece.qteTriggers)
        {
            trigger.onStart = new SetpieceQTEEvent();
            trigger.onSuccess = new SetpieceQTEEvent();
            trigger.onFail = new SetpieceQTEEvent();
        }
        // Window 0 is the press window and shows the press reference. Window 1 is the mash window:
        // it shows the mash reference, and it stops mashing on either outcome.
        setpiece.qteTriggers[0].onStart.AddListener(() => pressRef.SetActive(true));
        setpiece.qteTriggers[1].onStart.AddListener(() => mashRef.gameObject.SetActive(true));
        setpiece.qteTriggers[1].onSuccess.AddListener(() => mashRef.MashToggle(false));
        setpiece.qteTriggers[1].onFail.AddListener(() => mashRef.MashToggle(false));
        // Whichever window ends, the overlay's success or failure hides both references. Hiding
        // the one that isn't showing has no effect.
        overlay.success.AddListener(() => { pressRef.SetActive(false); mashRef.gameObject.SetActive(false); });
        overlay.failure.AddListener(() => { pressRef.SetActive(false); mashRef.gameObject.SetActive(false); });

        // The beat-jump is built for both scene names. Only the order of MinigameList below
        // decides which minigame the chart's first minigame command starts.
        MinigameTeleportMaster jump = BeatJump(rhythm);
        var control = Add<SetpieceControl>("SetpieceControl");
        control.controller = rhythm;
        control.rhythmCam = rhythmCam.gameObject;
        control.cutsceneCam = Add<Camera>("Cutscene Camera");
        control.ignoreSetpieceObjects = new System.Collections.Generic.List<string>();
        rhythm.setpieceControl = control;
        var batting = SetpieceBatting(rhythm, prefabs.transform, out GameObject battingCam);
        // Batting goes in first with its own camera object, and the beat-jump second with a plain
        // "Jump Camera" object.
        control.MinigameList.Add(new SetpieceControl.SetpieceMinigame { type = Minigames.Type.Beatball, minigameController = batting.gameObject, cam = battingCam });
        control.MinigameList.Add(new SetpieceControl.SetpieceMinigame { type = Minigames.Type.Teleport, minigameController = jump.gameObject, cam = new GameObject("Jump Camera") });
        // Reverse swaps the two entries, so in "SetpieceJumpStage" the beat-jump is at index 0.
        if (first == Minigames.Type.Teleport) control.MinigameList.Reverse();   // the chart's command starts the first
        // The command event is replaced with a fresh one, and then SetpieceControl and the QTE
        // controller subscribe in that order. A command reaches the minigame switch before the QTE
        // controller.
        rhythm.commandReached = new RhythmController.CommandEvent();
        rhythm.commandReached.AddListener(control.SetpieceCommandReached);
        rhythm.commandReached.AddListener(qte.RhythmCommand);
        // The board reads from the same RhythmController, with a fade delay of 1 s.
        rhythm.backAccDisplay = Add<BackgroundAccuracyDisplayboard>("Accuracy Board");
        rhythm.backAccDisplay.controller = rhythm;
        rhythm.backAccDisplay.fadeDelay = 1f;
        rhythm.backAccDisplay.top = Add<TextMeshProUGUI>("Top Rating", rhythm.backAccDisplay.transform);
        rhythm.backAccDisplay.mid = Add<TextMeshProUGUI>("Mid Rating", rhythm.backAccDisplay.transform);
        rhythm.backAccDisplay.low = Add<TextMeshProUGUI>("Low Rating", rhythm.backAccDisplay.transform);
        // There are six billboards, three on each side, each a TextMeshPro under the rhythm object
        // with a ScoreBillboard added by SetpieceBillboard.
        rhythm.topLeftScoreBillboard = SetpieceBillboard(rhythm, "Top Left Score");
        rhythm.midLeftScoreBillboard = SetpieceBillboard(rhythm, "Mid Left Score");
        rhythm.lowLeftScoreBillboard = SetpieceBillboard(rhythm, "Low Left Score");
        rhythm.topRightScoreBillboard = SetpieceBillboard(rhythm, "Top Right Score");
        rhythm.midRightScoreBillboard = SetpieceBillboard(rhythm, "Mid Right Score");
        rhythm.lowRightScoreBillboard = SetpieceBillboard(rhythm, "Low Right Score");
        rhythm.upNextIndicatorLeft = Add<SpriteRenderer>("Up Next Left", rhythm.transform);
        rhythm.upNextIndicatorRight = Add<SpriteRenderer>("Up Next Right", rhythm.transform);
        rhythm.scoreDisplay = Add<TextMeshProUGUI>("Score", rhythm.transform);
        rhythm.scoreDisplay.gameObject.AddComponent<RhythmScoreDisplay>();
        rhythm.fourByThree = Add<ToggleFourByThree>("FourByThree", rhythm.transform);
        rhythm.fourByThree.gameObject.AddComponent<Animator>();
    }

    /// <summary>
    /// The billboard's text and its ScoreBillboard share one object under the rhythm controller.
    /// The ScoreBillboard is returned, not the text.
    /// </summary>
    static ScoreBillboard SetpieceBillboard(RhythmController rhythm, string name)
    {
        var billboard = Add<TextMeshPro>(name, rhythm.transform);
        return billboard.gameObject.AddComponent<ScoreBillboard>();
    }

    /// The set-piece's batting minigame: the batter under its own camera, pitched from the song's chart.
    static SetpieceBeatballController SetpieceBatting(RhythmController rhythm, Transform prefabs, out GameObject cam)
    {
        var batting = Add<SetpieceBeatballController>("SetpieceBeatball");
        cam = new GameObject("Batting Camera");
        // The animator sits on the camera object, so the batter's animation moves with whichever
        // object the set-piece activates as this minigame's camera.
        batting.animator = cam.AddComponent<Animator>();   // the batter shows (over the shoulder) with its camera
        // The strike array is empty, unlike the batting cage's three markers.
        batting.strikes = new GameObject[0];
        batting.baseballPrefab = Baseball(prefabs);
        batting.ballFXPrefab = Add<AnimEvents.BB_Drone_AnimEvents>("BallFX", prefabs).gameObject;
        batting.ballFXPrefab.AddComponent<Animator>();
        batting.leftCamera = Add<CinemachineVirtualCamera>("Left Camera", cam.transform);
        batting.rightCamera = Add<CinemachineVirtualCamera>("Right Camera", cam.transform);
        batting.leftBG = new GameObject("Left BG");
        batting.rightBG = new GameObject("Right BG");
        BeatballSounds(batting);
        // The rhythm controller and the health bar go into fields that GetField reaches only by
        // reflection. A field on the base class is found through MinigameField's lookup of
        // BaseType.
        MinigameField<RhythmController>(batting, "rhythmController", rhythm);
        var health = Add<RhythmHealthDisplay>("Healthbar");
        Fill(health);
        MinigameField<GameObject>(batting, "healthbar", health.gameObject);
        batting.indicators = Add<MinigameIndicatorController>("Indicators", cam.transform);
        // There is one indicator, parented under the indicator controller. Its index 0 is set
        // right after it is added.
        batting.indicators.indicators.Add(new GameObject("Indicator").transform);
        batting.indicators.indicators[0].SetParent(batting.indicators.transform, false);
        batting.indicatorOffset = 500f;
        return batting;
    }

    /// The beat-jump minigame: Beat jumps between three waypoints on the song's beats.
    static MinigameTeleportMaster BeatJump(RhythmController rhythm)
    {
        var jumper = Add<MinigameTeleportPlayer>("Jumper");
        // The jumper's render, tele sprite and scale anchor are set by name through reflection.
        // The tele sprite starts inactive.
        MinigameField<SpriteRenderer>(jumper, "rootRender", Add<SpriteRenderer>("Sprite", jumper.transform));
        var teleSprite = Add<Animator>("TeleSprite", jumper.transform).gameObject;
        teleSprite.AddComponent<SpriteRenderer>();
        teleSprite.SetActive(false);
        MinigameField<GameObject>(jumper, "teleSprite", teleSprite);
        MinigameField<Transform>(jumper, "scaleAnchor", jumper.transform);
        // JumpPrinter sits on the jumper, so the position it prints is the jumper's.
        jumper.gameObject.AddComponent<JumpPrinter>();
        var jump = Add<MinigameTeleportMaster>("BeatJump");
        jump.rhythmController = rhythm;
        jump.playerMotor = jumper.gameObject.AddComponent<KinematicCharacterController.KinematicCharacterMotor>();
        jump.defaultLandingAnimClip = "BeatCombatLand";
        // Here goodJumpSlowAnim is 0.5. JumpPrinter counts a jump as good when the jumper's
        // animator speed equals exactly this value.
        jump.jumpArc = new MinigameTeleportMaster.JumpArc { beatPercentage = 0.8f, nullAnchor = new GameObject("Anchor").transform, jumpHeight = 2f, goodJumpSlowAnim = 0.5f, goodJumpPauseRatio = 0.4f };
        // The jump master's own "buttons" list is fetched and extended in place, with "Top" and
        // "Low".
        MinigameField<System.Collections.Generic.List<string>>(jump, "buttons").AddRange(new[] { "Top", "Low" });
        // The value is passed as true, so this call writes the field instead of only reading it.
        MinigameField(jump, "allowLooping", true);
        var waypoints = MinigameField<System.Collections.Generic.List<MinigameTeleportMaster.WaypointData>>(jump, "teleportWaypoints");
        // There are three waypoints, at x = 0, 4 and 8 (i * 4). Only the last, Waypoint 2 at x =
        // 8, attacks from its spot.
        for (int i = 0; i < 3; i++)
        {
            var point = new GameObject("Waypoint " + i).transform;
            point.position = new Vector3(i * 4f, 0f, 0f);
            waypoints.Add(new MinigameTeleportMaster.WaypointData { transform = point, attackFromThisSpot = i == 2 });
        }
        return jump;
    }

    /// The QTE overlay: a press group and a mash group, each shown while its reference object is active.
    static QTEControl QTEOverlay(out GameObject pressRef, out QTERefMash mashRef)
    {
        var overlay = Add<QTEControl>("QTE Overlay");
        overlay.mainColorEditor = Color.white;
        overlay.backColorEditor = Color.gray;
        overlay.pressGroup = QTEGroup(overlay.transform, QTE.Type.press);
        overlay.mashGroup = QTEGroup(overlay.transform, QTE.Type.mash);
        // The press reference is bound to PressButton.Top1. Both references start inactive, and
        // the QTE windows' onStart listeners in SetpieceStage activate them.
        pressRef = Add<QTERefPress>("Press Reference", overlay.transform).gameObject;
        pressRef.GetComponent<QTERefPress>().button = PressButton.Top1;
        pressRef.SetActive(false);
        mashRef = Add<QTERefMash>("Mash Reference", overlay.transform);
        mashRef.gameObject.SetActive(false);
        // Each reference is registered in the overlay's own list, so the overlay can tell which
        // group's reference is active.
        overlay.pressReference.Add(pressRef);
        overlay.mashReference.Add(mashRef.gameObject);
        return overlay;
    }

    static GameObject QTEGroup(Transform overlay, QTE.Type type)
    {
        // A press group is named "Press" and anything else "Mash". Both kinds get the same timing
        // values.
        var single = Add<QTESingle>(type == QTE.Type.press ? "Press" : "Mash", overlay);
        single.type = type;
        single.mainText = Add<TextMeshProUGUI>("Main", single.transform);
        single.backText = Add<TextMeshProUGUI>("Back", single.transform);
        // Both texts also go into textList, so code working on the list reaches the main and back
        // text together.
        single.textList.Add(single.mainText);
        single.textList.Add(single.backText);
        single.indicator = Add<QTEIndicator>("Indicator", single.transform);
        single.readyIndicator = Add<QTEIndicator>("Ready", single.transform);
        single.pressDelay = 0.5f;
        single.pressLeniency = 0.3f;
        single.mashLimit = 5;
        single.mashEntryDuration = 0.25f;
        // The group starts inactive.
        single.gameObject.SetActive(false);
        return single.gameObject;
    }

    /// The note prefabs of the stage (default notes and set-piece notes).
    static NotePrefabGroup SetpieceNotes(Transform prefabs)
    {
        // The note group is a runtime ScriptableObject instance, not an asset, and the stage's one
        // group is returned to SetpieceStage.
        var group = ScriptableObject.CreateInstance<NotePrefabGroup>();
        DefaultNote note = group.defaultNotePrefab = Add<DefaultNote>("DefaultNote", prefabs);
        note.sprite = Add<SpriteRenderer>("Sprite", note.transform);
        note.sprite.gameObject.AddComponent<Animator>();
        note.staticCircle = Add<SpriteRenderer>("Static Circle", note.transform);
        note.shrinkCircle = Add<SpriteRenderer>("Shrink Circle", note.transform);
        note.twinBar = Add<SpriteRenderer>("Twin Bar", note.transform);
        // The hit effect templates are a list with one ParticleEffects under the template holder.
        group.defaultNotePrefab.hitEffects = new System.Collections.Generic.List<ParticleEffects> { Add<ParticleEffects>("HitEffect", prefabs) };
        return group;
    }

    static T MinigameField<T>(object target, string name, T value = default)
    {
        // The lookup searches public and non-public instance fields on the object's own type. If
        // nothing is found, it searches the non-public fields of the direct base type only, since
        // a base class's private fields aren't returned through the derived type. If neither
        // search finds the name, the field stays null and the calls below throw.
        var field = target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
            ?? target.GetType().BaseType.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        // For a reference type, leaving out the value reads the field without writing it. For a
        // non-nullable value type, value != null is always true, so the call always writes, even
        // when it writes the default. The field is then read back and cast to T.
        if (value != null) field.SetValue(target, value);
        return (T)field.GetValue(target);
    }
}

/// The host's view of the beat-jump minigame (not part of the game): prints the jumper's moves as a player would
/// see them: the waypoint it stands on, and each jump, good when it leaves on the beat (the slowed jump animation).
public sealed class JumpPrinter : MonoBehaviour
{
    string last = "";

    void LateUpdate()
    {
        var master = MinigameTeleportMaster.Instance;
        // Each frame the state reduces to three strings: "" when no minigame is active, "jump"
        // while moving, and "on waypoint" otherwise. It reads the static Instance without a check,
        // and that read happens only while MinigameActive is true.
        string now = !MinigameTeleportMaster.MinigameActive ? "" : master.inMovement ? "jump" : "on waypoint";
        // A line is printed only on a change of state. Going back to inactive updates last but
        // prints nothing, so a later return to the same state prints again.
        if (now == last) return;
        last = now;
        if (now == "") return;
        // A jump is good only when the jumper's animator speed equals goodJumpSlowAnim exactly,
        // which is 0.5 in this scene. Any other speed prints "plain jump".
        if (now == "jump") now = MinigameTeleportPlayer.Instance.Anim.speed == master.jumpArc.goodJumpSlowAnim ? "good jump" : "plain jump";
        Vector3 p = transform.position;
        System.Console.WriteLine(System.FormattableString.Invariant($"[{Time.unscaledTime:0.00}] {name}: {now} at ({p.x:0.0}, {p.y:0.0}, {p.z:0.0})"));
    }
}

/// The host's view of the minigame results (not part of the game): prints the grade letter once the screen draws it.
public sealed class GradePrinter : MonoBehaviour
{
    public System.Collections.Generic.List<CustomScoreLetter.Grade> grades;
    bool shown;

    void LateUpdate()
    {
        var letter = GetComponent<CustomScoreLetter>();
        // This prints once, on the first frame the letter's drawStep is above zero. The shown flag
        // stops any repeat while the letter keeps drawing.
        if (shown || letter.drawStep <= 0f) return;
        shown = true;
        // The letter's score enum is cast to an int and used as an index into the grade list.
        // MinigameResults fills that list with eight grades, so the value must fall in 0 to 7.
        System.Console.WriteLine(System.FormattableString.Invariant($"[{Time.unscaledTime:0.00}] grade: {grades[(int)letter.score].Name}"));
    }
}
