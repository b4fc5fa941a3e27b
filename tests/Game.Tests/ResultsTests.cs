using System;
using System.IO;
using System.Reflection;
using Rhythm;
using StandIn;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;
using Xunit;

public class ResultsTests : SceneTest, IDisposable
{
    public ResultsTests() => ResetFlow();

    void IDisposable.Dispose()
    {
        ResetFlow();   // a load left halfway would hold the next test class's time and loads
        Dispose();
    }

    /// No song, no load under way, nothing paused.
    static void ResetFlow()
    {
        QuaroRaController.rhythmProgression = null;
        QuaroRaController.prevFail = false;
        QuaroRaController.returnFromArcade = false;
        QuaroRaController.pausedState = PausedState.None;
        QuaroRaController.inTransition = false;
        QuaroRaController.canPause = true;
        foreach (string name in new[] { "anim", "preload" })
            typeof(LevelManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, LevelManager.LoadState.None);
        typeof(LevelManager).GetField("loadLevelIndex", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "");
        typeof(LevelManager).GetField("useTransition", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
    }

    static string Active => SceneManager.GetActiveScene().name;

    static string TextOf(string name) => GameObject.Find(name).GetComponent<TMPro.TMP_Text>().text;

    /// Runs frames until the scene is active (at most `seconds`), then one more so its objects have started.
    static void RunUntil(string scene, float seconds = 5f)
    {
        for (float t = 0; t < seconds && Active != scene; t += Host.FrameLength) Host.Step();
        Host.Step();
    }

    /// A finished song writes its results every frame until its scene is gone (RhythmController.cs:517-533).
    static void FinishSong(int score, float accuracy, int perfect, int great, int miss, float avgLatency)
    {
        QuaroRaController.rhythmProgression.Finish("");
        for (int i = 0; i < 300 && Active != "ScoreScreenArcade"; i++)
        {
            QuaroRaController.prevAccuracy = accuracy;
            QuaroRaController.prevMaxCombo = perfect + great;
            QuaroRaController.prevScore = score;
            QuaroRaController.prevMiss = miss;
            QuaroRaController.prevBarely = 0;
            QuaroRaController.prevOk = 0;
            QuaroRaController.prevGood = 0;
            QuaroRaController.prevGreat = great;
            QuaroRaController.prevPerfect = perfect;
            QuaroRaController.prevFail = false;
            QuaroRaController.prevAvgLatency = avgLatency;
            QuaroRaController.prevSongTitle = "PROPERRHYTHM\nEasy";
            QuaroRaController.prevSongName = "PROPERRHYTHM";
            QuaroRaController.prevSongDiff = "Easy";
            Host.Step();
        }
        Host.Step();
    }

    /// The stage is the rhythm part's scene; it holds a loading screen like every scene.
    static void EnterStage()
    {
        RunUntil("TrainStationRhythm", 8f);
        Assert.Equal("TrainStationRhythm", Active);
        if (Object.FindObjectOfType<LevelManager>() == null) Scenes.Results.LoadingScreen();
        Player.Run(1.5f);
    }

    [Fact]
    public void ArcadeSongGoesFromItsMemoryToTheScoreScreenAndTheLastMemoryEndsTheEpisode()
    {
        Host.Load("Menu");   // the flow starts from the menu's song select; any scene holds a loading screen
        Scenes.Boot();
        Scenes.Results.LoadingScreen();
        Host.Step();
        var variables = FileStorage.variables;
        variables.playedEmptyDiary = variables.playedMirror = variables.playedForeverNow = variables.playedWaiting = true;

        LevelManager.LoadArcadeBeatmap("PROPERRHYTHM/Easy");
        RunUntil("OpeningMemory");
        Assert.True(GameObject.Find("PROPERRHYTHM").activeSelf);   // the song's memory plays before its stage
        Assert.False(variables.playedProperRhythm);
        EnterStage();

        FinishSong(score: 812345, accuracy: 0.93f, perfect: 80, great: 15, miss: 0, avgLatency: 12.5f);
        Player.Run(3f);   // the score counts up
        Assert.Equal("0812345", TextOf("Score"));
        Assert.Equal("A", TextOf("Grade"));
        Assert.Equal("FULL COMBO!\nNEW HIGH SCORE!", TextOf("FullCombo"));
        Assert.Contains("ACCURACY: 93.00%", TextOf("Info"));
        Assert.Equal("AVG. DELAY: 12.50 MS", TextOf("AvgDelay"));
        HighScoreItem saved = HighScoreScreen.LoadHighScores("wl-highscores").GetScoreItem("PROPERRHYTHM/Easy");
        Assert.Equal(812345, saved.score);
        Assert.Equal(80, saved._notes["Perfect"]);

        Player.Run(0.2f, InputScript.Parse(new[] { "0 Space" }));   // Jump: retry the stage
        EnterStage();
        FinishSong(score: 700000, accuracy: 0.8f, perfect: 60, great: 20, miss: 5, avgLatency: -3f);
        Player.Run(1f);
        Assert.Equal("", TextOf("FullCombo"));   // lower score: the saved one stays
        Assert.Equal(812345, HighScoreScreen.LoadHighScores("wl-highscores").GetScoreItem("PROPERRHYTHM/Easy").score);

        Player.Run(0.2f, InputScript.Parse(new[] { "0 Return" }));   // Interact: on to the memory
        RunUntil("ClosingMemory");
        Assert.True(GameObject.Find("PROPERRHYTHM").activeSelf);
        Assert.True(variables.playedProperRhythm);
        string steamFile = Path.Combine(Application.persistentDataPath, "steam_achievements.txt");
        Assert.False(File.Exists(steamFile) && File.ReadAllText(steamFile).Contains("a2_ep1arcade"));

        RunUntil("C2_TrainStationNight", 15f);   // the text crawls in; all five memories end the episode
        Assert.Equal("C2_TrainStationNight", Active);
        Assert.True(variables.episodePointEightComplete);
        Assert.Contains("a2_ep1arcade", File.ReadAllLines(steamFile));
    }
}
