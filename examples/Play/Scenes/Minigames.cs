// The minigame scenes: the batting cage (BeatballController with its results screen) and the set-piece
// stage (a song whose commands switch to the batting minigame, open QTE windows and change set-piece
// scenes; the beat-jump minigame and the QTE overlay live there too).
using Cinemachine;
using FMODUnity;
using Minigames;
using QTE;
using TMPro;
using UnityEngine;

public static partial class Scenes
{
    static partial void RegisterMinigames()
    {
        StandIn.Host.RegisterScene("BattingCage", BattingCage);
    }

    /// The batting minigame: a tutorial (three of each ball), then the song's pitches, then the results.
    static void BattingCage()
    {
        Boot();
        MinigameLevelManager();
        GameObject prefabs = MinigamePrefabs();
        var batting = Add<BeatballController>("BeatballController");
        batting.beatmapAsset = Resources.Load<TextAsset>("Beatmaps/BattingCage/Beatball");
        batting.animator = Add<Animator>("Beat", batting.transform);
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
        batting.loadLevelWin = batting.loadLevelLose = "C2_TrainStationNight";
        batting.attemptVar = "$beatball_attempted";
        batting.completedVar = "$beatball_completed";
        BeatballSounds(batting);
        batting.song = Sound("event:/music/beatball");
        MinigameResults();
    }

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

    static EventReference Sound(string path) => new EventReference { Path = path };

    /// An inactive holder of the templates a scene instantiates (prefabs are not assets here).
    static GameObject MinigamePrefabs()
    {
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        return prefabs;
    }

    /// The ball template: its animation, hit effects and the drone events (IBaseball).
    static GameObject Baseball(Transform prefabs)
    {
        var ball = Add<BeatballBall>("Baseball", prefabs);
        ball.gameObject.AddComponent<Animator>();
        ball.gameObject.AddComponent<AnimEvents.BB_Drone_AnimEvents>();
        ball.hitEffect1 = ball.hitEffect2 = ball.hitEffect3 = new GameObject("HitEffect");
        ball.weakHit1 = ball.weakHit2 = ball.weakHit3 = new GameObject("WeakHit");
        ball.hitEffect1.transform.SetParent(prefabs, false);
        ball.weakHit1.transform.SetParent(prefabs, false);
        return ball.gameObject;
    }

    /// The scene's LevelManager (its transition animator on a canvas).
    static void MinigameLevelManager()
    {
        var canvas = Add<Canvas>("LevelManager Canvas");
        Add<LevelManager>("LevelManager", canvas.transform).gameObject.AddComponent<Animator>();
    }

    /// The minigame results screen (CustomResults), hidden until the minigame ends.
    static CustomResults MinigameResults()
    {
        var results = Add<CustomResults>("CustomResults");
        results.canvas = new GameObject("Results Canvas");
        results.canvas.transform.SetParent(results.transform, false);
        results.canvas.SetActive(false);
        results.itemizedText = Add<TextMeshProUGUI>("Itemized", results.canvas.transform);
        results.totalText = Add<TextMeshProUGUI>("Total", results.canvas.transform);
        results.wiggle = Add<UITransformWiggle3D>("Wiggle", results.canvas.transform);
        var intro = results.canvas.AddComponent<EventOnEnDisable>();   // the canvas's intro slides the results in
        intro.requireInit = false;
        intro.enable.AddListener(results.wiggle.Setup);
        results.FX1 = new GameObject("FX1");
        results.FX2 = new GameObject("FX2");
        results.FX1.transform.SetParent(results.transform, false);
        results.FX2.transform.SetParent(results.transform, false);
        var letter = results.gameObject.AddComponent<CustomScoreLetter>();
        Fill(letter);
        foreach (string part in new[] { "letter", "plus", "scribbles", "how" })
        {
            var go = new GameObject(part);
            go.transform.SetParent(results.canvas.transform, false);
            go.AddComponent<MeshRenderer>();
            typeof(CustomScoreLetter).GetField(part, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(letter, go);
        }
        var grades = (System.Collections.Generic.List<CustomScoreLetter.Grade>)typeof(CustomScoreLetter)
            .GetField("letterGrades", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(letter);
        for (int i = 0; i < 8; i++)
        {
            var grade = new CustomScoreLetter.Grade { values = new CustomScoreLetter.LetterValues { drawSeconds = 1f, whiteStartPercent = 0.5f, whiteDecay = 0.5f } };
            grade.scribble.durationRGB = 1f;
            grade.scribble.durationFlash = 0.5f;
            grade.Validate(i);
            grades.Add(grade);
        }
        var evaluation = results.gameObject.AddComponent<CustomScoreEvaluation>();
        foreach (int score in new[] { 9000, 8000, 6500, 5000, 3500, 2000, 1000 })
            evaluation.scoreThresholds.Add(new CustomScoreEvaluation.Threshold { score = score });
        evaluation.SortList();
        return results;
    }
}
