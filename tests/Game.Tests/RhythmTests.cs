using System.Collections.Generic;
using System.Linq;
using Rhythm;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// The rhythm stage plays the tutorial chart (Resources/Beatmaps/PROPERRHYTHM/Tutorial.txt). The song
/// clock reaches chart time 0 about 4.77 s after the stage loads (the eight-beat count-in and its lead).
public class RhythmTests : SceneTest
{
    const float songStart = 4.77f;

    public RhythmTests()
    {
        QuaroRaController.rhythmProgression = null;
        QuaroRaController.pausedState = PausedState.None;
        QuaroRaController.isPlayingBeatmap = false;
        QuaroRaController.SetTimeScale(1f, 0f);
    }

    static RhythmController Rhythm => Object.FindObjectOfType<RhythmController>();

    static string Text(string name) => Object.FindObjectsOfType<TMP_Text>().First(t => t.name == name).GetParsedText();

    /// Script lines at chart times (ms): "2000 K" presses K when the song is at 2000 ms.
    static List<InputEvent> AtChart(params string[] lines) => InputScript.Parse(lines.Select(l =>
    {
        string[] p = l.Split(' ', 2);
        return (songStart + float.Parse(p[0]) / 1000f).ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + p[1];
    }));

    [Fact]
    public void AssistModePlaysTheWholeChartPerfectlyAndTheSongEndFinishesTheProgression()
    {
        Host.Load(Scenes.RhythmStage);
        QuaroRaController.SetAssistMode(1);
        var countdown = new List<string> { "" };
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
    }
}
