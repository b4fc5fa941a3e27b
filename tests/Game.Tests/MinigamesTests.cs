using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MinigamesTests : SceneTest
{
    public MinigamesTests()
    {
        // A scene load left half done by an earlier test (its target scene had no LevelManager) must not block this one.
        foreach (var (field, value) in new (string, object)[] { ("anim", LevelManager.LoadState.None), ("preload", LevelManager.LoadState.None), ("loadLevelIndex", "") })
            typeof(LevelManager).GetField(field, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, value);
        QuaroRaController.pausedState = PausedState.None;
        QuaroRaController.inTransition = false;
        SetpieceBeatballFXTracker.FXTracks.Clear();
    }

    static string Example(string name)
    {
        string dir = System.AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "examples", name))) dir = Path.GetDirectoryName(dir);
        return Path.Combine(dir, "examples", name);
    }

    [Fact]
    public void BattingTutorialThenTheSongsPitchesThenTheResultsAndTheWinScene()
    {
        var script = InputScript.Read(Example("minigames-batting.txt"));
        Host.Load("BattingCage");

        Player.Run(43.5f, script.Where(e => e.time < 43.5f).ToList());   // tutorial, then the song to its end
        var results = Object.FindObjectOfType<CustomResults>();
        Assert.Equal(CustomResults.ResultsState.isStarted, CustomResults.State);
        Assert.True(results.canvas.activeSelf);
        Assert.Equal(3, Object.FindObjectOfType<Minigames.BeatballController>().strikes.Count(s => s.activeSelf));

        Player.Run(60f, script.Where(e => e.time >= 43.5f).ToList());   // event times are since the start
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
}
