using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MinigamesTests : SceneTest
{
    static string Example(string name)
    {
        string dir = System.AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "examples", name))) dir = Path.GetDirectoryName(dir);
        return Path.Combine(dir, "examples", name);
    }

    [Fact]
    public void BattingTutorialThenTheSongsPitchesThenTheResultsCountedWithNoKeyHeldAndTheWinScene()
    {
        var script = InputScript.Read(Example("minigames-batting.txt"));
        Host.Load("BattingCage");

        Player.Run(43.5f, script.Where(e => e.time < 43.5f).ToList());   // tutorial, then the song to its end
        var results = Object.FindObjectOfType<CustomResults>();
        Assert.Equal(CustomResults.ResultsState.isStarted, CustomResults.State);
        Assert.True(results.canvas.activeSelf);
        Assert.Equal(3, Object.FindObjectOfType<Minigames.BeatballController>().strikes.Count(s => s.activeSelf));

        Player.Run(45f, new System.Collections.Generic.List<InputEvent>());   // no key held: the count ends by itself
        Assert.Equal("06915", System.Text.RegularExpressions.Regex.Match(results.totalText.text, @"\d+(?=</mspace>)").Value);
        Assert.Equal(CustomScoreLetter.LetterIs.A, results.GetComponent<CustomScoreLetter>().score);
        Player.Run(3f, script.Where(e => e.time >= 43.5f).ToList());   // event times are since the start
        Assert.Equal(CustomResults.ResultsState.isNull, CustomResults.State);
        Assert.Equal("C2_TrainStationNight", SceneManager.GetActiveScene().name);
        Assert.True(FileStorage.variables.GetValueDefault("$beatball_completed", false));
    }

    [Fact]
    public void MissingEveryPitchStrikesOutAndLoadsTheLoseScene()
    {
        var script = InputScript.Read(Example("minigames-batting.txt")).Where(e => e.time < 27f).ToList();
        Host.Load("BattingCage");
        var batting = Object.FindObjectOfType<Minigames.BeatballController>();
        batting.loadLevelLose = "BattingCageLost";

        Player.Run(40f, script);   // the tutorial passed, then no swing at the five pitches
        Assert.Equal("BattingCageLost", SceneManager.GetActiveScene().name);
        Assert.True(FileStorage.variables.GetValueDefault("$beatball_attempted", false));
        Assert.False(FileStorage.variables.GetValueDefault("$beatball_completed", false));
    }

    /// Runs the frames up to `time` (unscaled, since the scene started), pressing the script's keys that fall in them.
    static void RunTo(System.Collections.Generic.List<InputEvent> script, float time)
    {
        float now = Time.unscaledTime;
        Player.Run(time - now, script.Where(e => e.time >= now && e.time < time).ToList());
    }

    [Fact]
    public void ASetpieceSongSwitchesToBattingOnItsCommandsAndTheBallsScoreIntoTheSong()
    {
        var script = InputScript.Read(Example("minigames-setpiece.txt"));
        Host.Load("SetpieceStage");
        FileStorage.beatmapOptions.scrollSpeedIndex = 2;   // slower notes: the first after batting is due while the batting shows
        var rhythm = Object.FindObjectOfType<Rhythm.RhythmController>();
        var control = Object.FindObjectOfType<SetpieceControl>();

        RunTo(script, 11f);   // the whistle command at 6 s of the song
        Assert.True(control.MinigameOn);
        Assert.False(control.RhythmOn);
        RunTo(script, 12.5f);   // a ball hit on time grades as a note hit on time
        Assert.Equal("PERFECT + 016", rhythm.backAccDisplay.mid.GetParsedText());
        RunTo(script, 14.5f);   // two balls hit, then the command back to the rhythm view
        Assert.True(control.RhythmOn);
        Assert.False(control.MinigameOn);
        Assert.Equal(100f, rhythm.song.health);

        RunTo(script, 20f);   // the rest of the notes; the cutscene scene from 15 s of the song
        Assert.Equal((7, 7, 0), (rhythm.score.totalNoteCount, rhythm.score.hitCount, rhythm.score.missCount));   // five notes and two balls
        Assert.Equal("Cutscene", Rhythm.SetpieceController.CutsceneOn.name);
        Assert.False(Object.FindObjectOfType<Rhythm.SetpieceController>().rhythmCamera.enabled);
    }

    [Fact]
    public void AnUnhitBallCostsTheSongHealth()
    {
        Host.Load("SetpieceStage");
        var rhythm = Object.FindObjectOfType<Rhythm.RhythmController>();
        Player.Run(14.5f, InputScript.Read(Example("minigames-setpiece.txt")).Where(e => e.time < 11f).ToList());   // no swing in the batting section
        Assert.Equal(80f, rhythm.song.health);
        Assert.True(SetpieceControl.Instance.RhythmOn);
    }

    [Fact]
    public void AnEffectTheBattingCageLeftBehindDoesNotKeepTheSetpiecesOwnOn()
    {
        Host.Load("BattingCage");
        Player.Run(30f, InputScript.Read(Example("minigames-batting.txt")).Where(e => e.time < 30f).ToList());   // the first pitch's effect is up
        Host.Load("SetpieceStage");
        Player.Run(14.5f);   // the batting section: each ball's effect is switched off as the ball comes
        Assert.Empty(SetpieceBeatballFXTracker.FXTracks);
    }

    [Fact]
    public void TheChartsCommandStartsTheBeatJumpWhichJumpsOnTheBeatOrPlainlyOffIt()
    {
        var script = InputScript.Read(Example("minigames-beat-jump.txt"));
        Host.Load("SetpieceJumpStage");
        Object.FindObjectOfType<SmokeRingPooling>().findPlayer = true;   // as by default: no object here is tagged Player
        var jumper = Object.FindObjectOfType<Minigames.MinigameTeleportPlayer>().transform;

        RunTo(script, 11f);   // the whistle command at 10.75 s
        Assert.True(Minigames.MinigameTeleportMaster.MinigameActive);
        Assert.Equal(new Vector3(4f, 0f, 0f), jumper.position);
        RunTo(script, 11.3f);   // pressed on the beat: a good jump springs to the top of its arc at once
        Assert.True(jumper.position.y > 2f);
        RunTo(script, 12.3f);   // a second good jump, landing on the last waypoint and looping to the first
        Assert.Equal(Vector3.zero, jumper.position);
        RunTo(script, 12.5f);   // pressed off the beat: a plain jump rises from the waypoint
        Assert.InRange(jumper.position.y, 0.01f, 1f);
        RunTo(script, 14.5f);   // the next command returns to the rhythm view
        Assert.False(Minigames.MinigameTeleportMaster.MinigameActive);
    }

    [Fact]
    public void APressJustBeforeTheBeatIsAGoodJumpAndTheTenthAttackPlaysItsClip()
    {
        Host.Load("SetpieceJumpStage");
        var jumper = Object.FindObjectOfType<Minigames.MinigameTeleportPlayer>();
        RunTo(new System.Collections.Generic.List<InputEvent> { new InputEvent { time = 11.7f, key = KeyCode.J } }, 11.73f);
        Assert.True(jumper.transform.position.y > 2f, "jumped to " + jumper.transform.position);   // 50 ms before the beat at 11.75

        Minigames.MinigameTeleportPlayer.SetJump(true, 10);
        Assert.True(jumper.Anim.GetCurrentAnimatorStateInfo(0).IsName("BeatCombatAttack10"));
    }

    [Fact]
    public void TheQTEOverlayJudgesAPressAndAMash()
    {
        var script = InputScript.Read(Example("minigames-setpiece.txt"));
        Host.Load("SetpieceStage");
        var overlay = Object.FindObjectOfType<QTE.QTEControl>();
        var setpiece = Object.FindObjectOfType<Rhythm.Setpiece>();
        int successes = 0, failures = 0;
        overlay.success.AddListener(() => successes++);
        overlay.failure.AddListener(() => failures++);

        Assert.False(QTE.QTEControl.IsQTE);
        RunTo(script, 9.2f);   // the pressed window is open, its prompt still filling
        Assert.Equal("<c>Top</c>", overlay.pressGroup.GetComponent<QTE.QTESingle>().mainText.text);
        Assert.True(overlay.pressGroup.activeSelf);
        Assert.True(QTE.QTEControl.IsQTE);
        RunTo(script, 9.7f);
        Assert.Equal((1, 0), (successes, failures));
        Assert.True(setpiece.qteTriggers[0].wasCalled);

        RunTo(script, 19.2f);   // five presses in the mashed window
        Assert.Equal((2, 0), (successes, failures));
        Assert.True(setpiece.qteTriggers[1].wasCalled);
        Assert.False(overlay.mashGroup.activeSelf);
        Assert.False(QTE.QTEControl.IsQTE);
    }

    [Fact]
    public void ASetpieceIntroPickedWhileHiddenPlaysWhenFirstShown()
    {
        Host.Load("Setpiece");   // the intro sits in a set-piece's scene
        var intro = new GameObject("Intro");
        intro.SetActive(false);
        var animator = intro.AddComponent<Animator>();
        var change = intro.AddComponent<SetpieceChangeIntroAnim>();
        ((System.Collections.Generic.List<string>)typeof(SetpieceChangeIntroAnim).GetField("animNames", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(change)).AddRange(new[] { "IntroLeft", "IntroRight" });
        change.SetIndex(1);
        intro.SetActive(true);
        Host.Step();
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("IntroRight"));
    }

    [Fact]
    public void AQTEWindowLeftUnpressedSoundsTheMissOnceWhetherOrNotItHasATrigger()
    {
        var script = InputScript.Read(Example("minigames-setpiece.txt")).Where(e => e.time < 8.75f || e.time > 9.5f).ToList();
        Host.Load("SetpieceStage");
        var setpiece = Object.FindObjectOfType<Rhythm.Setpiece>();
        setpiece.qteTriggers = new[] { setpiece.qteTriggers[0] };   // the mashed window has no trigger
        var miss = FMODUnity.RuntimeManager.GetEventDescription(Object.FindObjectOfType<Rhythm.SetpieceQTEUIController>().missEvent);
        int misses = 0, sounding = 0;
        Player.Run(20f, script, () => { miss.getInstanceCount(out int count); misses += System.Math.Max(0, count - sounding); sounding = count; });
        Assert.Equal(1, misses);   // the pressed window, left alone; the mashed one was mashed
    }

    [Fact]
    public void AQTEPressBeforeThePromptFillsFailsAndSoDoesAMashThatFallsShort()
    {
        var script = InputScript.Read(Example("minigames-setpiece.txt"));
        Host.Load("SetpieceStage");
        var overlay = Object.FindObjectOfType<QTE.QTEControl>();
        overlay.pressGroup.GetComponent<QTE.QTESingle>().indicator = null;   // the indicator is optional
        int successes = 0, failures = 0;
        overlay.success.AddListener(() => successes++);
        overlay.failure.AddListener(() => failures++);

        var early = script.Where(e => e.time < 8.8f || e.time > 9.5f && e.time < 17.5f).ToList();
        early.Add(new InputEvent { time = 8.9f, key = KeyCode.J });   // 0.15 s into the window
        RunTo(early, 9.5f);
        Assert.Equal((0, 1), (successes, failures));

        RunTo(early, 19f);   // one press of the five, then the window closes
        Assert.Equal((0, 2), (successes, failures));
    }

    [Fact]
    public void AQTEIndicatorMovesItsTargetsFromWhereTheyStandUnderAScaledParent()
    {
        var parent = new GameObject("Prompt").transform;
        parent.position = new Vector3(10f, 0f, 0f);
        parent.localScale = Vector3.one * 2f;
        Transform Child(string name, Vector3 position)
        {
            var child = new GameObject(name).transform;
            child.SetParent(parent, false);
            child.position = position;
            return child;
        }
        var indicatorObject = new GameObject("Indicator");
        indicatorObject.SetActive(false);
        var indicator = indicatorObject.AddComponent<QTE.QTEIndicator>();
        var data = (System.Collections.Generic.List<QTE.MinMaxData>)typeof(QTE.QTEIndicator).GetField("transformData", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(indicator);
        var ring = Child("Ring", new Vector3(12f, 5f, 0f));
        var marker = Child("Marker", Vector3.zero);
        data.Add(new QTE.MinMaxData { target = ring, type = QTE.ScaleType.Ypos, startScale = 0f, endScale = 1f });
        data.Add(new QTE.MinMaxData { target = marker, type = QTE.ScaleType.Ypos, startScale = 0f, endScale = 1f, useManualOrigin = true, manualOrigin = Vector3.up, manualPosTarget = Child("Anchor", new Vector3(20f, 0f, 0f)) });
        indicatorObject.SetActive(true);
        Player.Run(0.1f);
        Assert.Equal(new Vector3(12f, 5f, 0f), ring.position);
        Assert.Equal(new Vector3(20f, 1f, 0f), marker.position);
    }
}
