using System.Collections.Generic;
using System.Linq;
using Rhythm;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

/// The rhythm stage plays the tutorial chart (Resources/Beatmaps/PROPERRHYTHM/Tutorial.txt). The song
/// clock reaches chart time 0 about 4.77 s after the stage loads (the eight-beat count-in and its lead).
public class RhythmTests : SceneTest
{
    const float songStart = 4.77f;

    readonly ITestOutputHelper output;
    public RhythmTests(ITestOutputHelper output)
    {
        this.output = output;
    }

    static RhythmController Rhythm => Object.FindObjectOfType<RhythmController>();

    static string Text(string name) => Object.FindObjectsOfType<TMP_Text>().First(t => t.name == name).GetParsedText();

    /// Script lines at chart times (ms) of a stage loaded just now: "2000 K" presses K when the song is at 2000 ms.
    static List<InputEvent> AtChart(params string[] lines) => Shifted(songStart, 1000f, lines);

    /// Script lines in seconds from now.
    static List<InputEvent> FromNow(params string[] lines) => Shifted(0f, 1f, lines);

    static List<InputEvent> Shifted(float offset, float unit, string[] lines) => InputScript.Parse(lines.Select(l =>
    {
        string[] p = l.Split(' ', 2);
        float at = Time.unscaledTime + offset + float.Parse(p[0], System.Globalization.CultureInfo.InvariantCulture) / unit;
        return at.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + p[1];
    }));

    [Fact]
    public void AssistModePlaysTheWholeChartPerfectlyAndTheSongEndFinishesTheProgression()
    {
        Host.Load(Scenes.RhythmStage);
        QuaroRaController.SetAssistMode(1);
        var countdown = new List<string> { "" };
        int completions = 0;
        Rhythm.onComplete.AddListener(() => completions++);
        Player.Run(31f, null, () => { if (Text("Countdown") != countdown.Last()) countdown.Add(Text("Countdown")); });
        var rhythm = Rhythm;

        Assert.Equal(new[] { "", "ONE", "TWO", "ONE", "TWO", "THREE", "FOUR", "" }, countdown);
        Assert.Equal(1000000f, rhythm.score.baseScore, 1f);
        Assert.Equal(18, rhythm.score.hitCount);
        Assert.Equal(18, rhythm.song.perfectCount);
        Assert.Equal("x18", Text("Combo"));
        Assert.Equal("100.00%", Text("Accuracy"));
        Assert.Equal("100", Text("Health"));

        Player.Run(9f);   // the song runs out, then 2 s later the progression finishes into its scene
        Assert.Equal((int)rhythm.score.totalScore, QuaroRaController.prevScore);
        Assert.Equal(18, QuaroRaController.prevPerfect);
        Assert.Equal(QuaroRaController.mainMenuScene, SceneManager.GetActiveScene().name);
        Assert.Equal(1, completions);
    }

    [Fact]
    public void EachNoteKindTakesItsOwnInputAndATwinNeedsBothButtons()
    {
        Host.Load(Scenes.RhythmStage);
        // Low on the ground enemy, Top on the flying one, only Low on the twin at 4000, Top to jump the
        // low dodge (the top dodge at 6000 passes over the grounded player), the low hold kept down to its end,
        // the double note hit high at its start and low at its end, each link of the freestyle chain.
        Player.Run(songStart + 13.3f, AtChart("2000 K", "3000 J", "4000 K", "5000 J", "8000 K down", "9000 K up",
            "10000 J", "10500 K", "12000 K", "12250 J", "12500 K", "12750 J"));
        var rhythm = Rhythm;

        Assert.Equal(8, rhythm.song.perfectCount);   // the freestyle chain counts once
        Assert.Equal(1, rhythm.score.missCount);
        Assert.Equal(1, rhythm.topNoteMissCount);    // the twin's top half, never pressed
        Assert.Equal(95f, rhythm.song.health);       // -10 for the miss, +5 back after five hits in a row
    }

    [Fact]
    public void HealthAtZeroEndsTheSongUnlessNoFail()
    {
        // Only the two tutorial prompts are answered; every other note is missed.
        string[] script = { "2000 K", "5000 J" };
        Host.Load(Scenes.RhythmStage);
        QuaroRaController.SetNoFail(1);
        var bar = new SortedDictionary<float, float>();   // the health bar's width at each health
        Player.Run(songStart + 23f, AtChart(script), () => bar[Rhythm.song.health] = GameObject.Find("topHealthBar").transform.localScale.x);
        Assert.Equal(bar.Values.OrderBy(w => w), bar.Values);   // never wider at a lower health
        Assert.True(bar[10f] < bar[20f]);
        Assert.Equal(0f, Rhythm.song.health);
        Assert.False(Rhythm.song.gameOver);
        Assert.Equal(1f, Time.timeScale);

        var progression = new CountedProgression();
        QuaroRaController.rhythmProgression = progression;
        Host.Load(Scenes.RhythmStage);
        QuaroRaController.SetNoFail(0);
        Player.Run(songStart + 23f, AtChart(script));
        Assert.True(Rhythm.song.gameOver);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("GAME OVER", Text("textFront"));
        Player.Run(3f);   // three seconds of game over, then the progression finishes, once
        Assert.True(QuaroRaController.prevFail);
        Assert.Equal(QuaroRaController.mainMenuScene, SceneManager.GetActiveScene().name);
        Assert.Equal(1, progression.finishes);
    }

    /// The stage's own progression, counting the calls of its Finish.
    class CountedProgression : IProgression
    {
        readonly IProgression stage = new DefaultProgression("PROPERRHYTHM/Tutorial", Scenes.RhythmStage, QuaroRaController.mainMenuScene);
        public int finishes;
        public string GetBeatmapPath() => stage.GetBeatmapPath();
        public string GetSongName() => stage.GetSongName();
        public string GetDifficulty() => stage.GetDifficulty();
        public void Finish(string sceneIndex) { finishes++; stage.Finish(sceneIndex); }
        public void Retry() => stage.Retry();
        public void Back() => stage.Back();
    }

    [Fact]
    public void AStageVideoNotTiedToTheSongPlaysAndTheSongsVideoHoldsAtItsEnd()
    {
        Host.Load(Scenes.RhythmStage);
        var masks = Scenes.Add<RhythmStencilMasks>("Masks");
        masks.controller = Rhythm;
        masks.videoClip = new UnityEngine.Video.VideoClip { length = 60 };
        Scenes.Fill(masks);
        var video = Scenes.Add<UnityEngine.Video.VideoPlayer>("SongVideo");
        video.clip = new UnityEngine.Video.VideoClip { length = 6 };   // shorter than the song
        video.gameObject.AddComponent<VideoSync>().controller = Rhythm;
        var prompts = AtChart("2000 K", "5000 J");

        Player.Run(2f);
        Assert.True(masks.video.isPlaying);   // during the count-in
        Player.Run(songStart + 8f, prompts);   // the song's video plays from the song's start to its own end
        Assert.False(video.isPlaying);
    }

    [Fact]
    public void AUiTrackHeldOnEveryAxisStaysWhereItIsUnderItsRoot()
    {
        Host.Load(Scenes.RhythmStage);
        var root = new GameObject("Root").transform;
        root.position = new Vector3(10f, 0f, 0f);
        var track = Scenes.Add<RhythmUiTrack>("Track", root);
        track.transform.localPosition = new Vector3(1f, 2f, 3f);
        track.rootTransform = root;
        track.constX = track.constY = track.constZ = true;
        Player.Run(1f);
        Assert.Equal(new Vector3(11f, 2f, 3f), track.transform.position);
    }

    [Fact]
    public void SongSpeedSetsTheTimeScale()
    {
        Host.Load(Scenes.RhythmStage);
        QuaroRaController.SetSongSpeed(2);
        Player.Run(2f);
        Assert.Equal(1.5f, Time.timeScale);
        Assert.Equal(-4750f + 3000f, Rhythm.songTracker.Position, 40f);   // 2 s of count-in at 1.5 times
    }

    [Fact]
    public void ATutorialPromptHoldsTheSongUntilTheRightButton()
    {
        Host.Load(Scenes.RhythmStage);
        Player.Run(songStart + 2.5f, AtChart("2400 J"));   // the low enemy arrives at 2000; Top is the wrong button
        var rhythm = Rhythm;
        Assert.True(rhythm.showingTutorial);
        Assert.Equal("Press K or D to hit the enemy on the ground", Text("promptDisplay"));   // the keys bound to Low
        Assert.InRange(rhythm.songTracker.Position, 2000f, 2150f);   // slowed to a stop just past the note
        Assert.Equal(0, rhythm.score.hitCount);

        Player.Run(1f, FromNow( "0 K"));
        Assert.False(rhythm.showingTutorial);
        Assert.Equal(1, rhythm.score.hitCount);
        Assert.True(rhythm.songTracker.Position > 2500f);
    }

    [Fact]
    public void ThePracticeRoomJukeboxPlaysTheFamiliarChartOfThePickedDifficultyThenTheRoomComesBack()
    {
        Host.Load("PracticeRoomWalkaround");
        QuaroRaController.SetAssistMode(1);
        // Walk to the jukebox, talk, read on, pick the third option (Easy).
        Player.Run(8f, FromNow("0.5 D down", "0.75 D up", "2 Return", "3 Return", "3.5 Return", "4.5 E", "5 E", "6 Return"));
        Assert.Equal("Familiar/Easy", QuaroRaController.rhythmProgression.GetBeatmapPath());
        Assert.Equal("PracticeRoomRhythm", SceneManager.GetActiveScene().name);

        Player.Run(18.5f);   // count-in, the 10 s song, then back
        Assert.Equal(4, QuaroRaController.prevPerfect);
        Assert.Equal("PracticeRoomWalkaround", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ThePauseMenuStopsTheSongAndResumesRestartsOrQuits()
    {
        Host.Load(Scenes.RhythmStage);
        Player.Run(songStart + 1f, AtChart("500 Escape"));
        var rhythm = Rhythm;
        Assert.Equal(PausedState.InPauseMenu, QuaroRaController.pausedState);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("RESTART", Text("resume"));
        Assert.Equal("PROPERRHYTHM", Text("SongName"));
        float stopped = rhythm.songTracker.Position;

        // Options opens its sub-menu; Escape goes back and saves; Escape again leaves the menu, and the
        // song waits for Top or Low.
        Player.Run(2f, FromNow( "0.1 DownArrow", "0.3 Return", "0.6 RightArrow", "1.0 Escape", "1.5 Escape"));
        Assert.Equal(PausedState.None, QuaroRaController.pausedState);
        Assert.True(rhythm.song.isPausedWait);
        Assert.Equal(stopped, rhythm.songTracker.Position, 1f);
        Player.Run(1f, FromNow( "0.2 K"));
        Assert.False(rhythm.song.isPausedWait);
        Assert.True(rhythm.songTracker.Position > stopped);

        // RESTART reloads the stage through the LevelManager.
        Player.Run(2f, FromNow( "0 Escape", "0.5 Return"));
        Assert.NotSame(rhythm, Rhythm);
        Assert.True(Rhythm.songTracker.Position < 0f);   // counting in again

        // QUIT, then YES, goes to the main menu.
        Player.Run(3f, FromNow( "0 Escape", "0.3 UpArrow", "0.5 Return", "0.8 UpArrow", "1.0 Return"));
        Assert.Equal(QuaroRaController.mainMenuScene, SceneManager.GetActiveScene().name);
    }
}
