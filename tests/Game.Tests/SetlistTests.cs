using System.IO;
using System.Linq;
using System.Reflection;
using Rhythm;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// The setlist builder ("DOTD_Shack") over the story song list (Resources/FullStorySongList.json: EMPTY DIARY
/// one row, PROPERRHYTHM two, Mirror two, FOREVER NOW two, Waiting three and locked), the show it starts, its
/// intermissions and final score; the circuit's intermission and final score.
public class SetlistTests : SceneTest
{

    const string Intermission = "SetlistIntermission";

    static string Active => SceneManager.GetActiveScene().name;

    static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

    static string Text(string name) => Object.FindObjectsOfType<TMP_Text>().First(t => t.name == name).GetParsedText();

    /// Presses keys half a second apart, from now.
    static void Press(params string[] keys)
    {
        Player.Run(0.5f * keys.Length + 0.5f, InputScript.Parse(keys.Select((k, i) => $"{Time.unscaledTime + 0.5f * (i + 1)} {k}".Replace(',', '.'))));
    }

    static string[] Timeline(Setlist setlist) => setlist.blocks.Select(b => $"{b.row}:{setlist.currentSongList.definitions[b.songIndex].title}").ToArray();

    /// The song end as RhythmController leaves it: the results in QuaroRaController, then the show's Finish.
    static void SongEnds(int score, int health)
    {
        QuaroRaController.prevScore = score;
        ((SetlistProgression)QuaroRaController.rhythmProgression).Finish(score, health);
        Player.Run(2f);
    }

    [Fact]
    public void TheBuilderFillsTheTimelineMovesAndRemovesSongsAndStartsTheShow()
    {
        Host.Load("DOTD_Shack");
        var setlist = Find<Setlist>();

        Press("Return", "Return");                                   // row 0: the song list, EMPTY DIARY
        Press("DownArrow", "Return", "Return");                      // row 1: PROPERRHYTHM (rows 1-2)
        Assert.Equal(new[] { "0:EMPTY DIARY", "1:PROPERRHYTHM" }, Timeline(setlist));

        Press("UpArrow", "UpArrow", "Return", "Return", "DownArrow", "Return");   // move EMPTY DIARY below PROPERRHYTHM
        Assert.Equal(new[] { "0:PROPERRHYTHM", "2:EMPTY DIARY" }, Timeline(setlist));

        Press("Return", "RightArrow", "Return", "RightArrow", "Return");          // remove EMPTY DIARY
        Assert.Equal(new[] { "0:PROPERRHYTHM" }, Timeline(setlist));

        // Row 2: EMPTY DIARY, Mirror and FOREVER NOW are offered (the locked Waiting is not); Mirror, then at row 4
        // only EMPTY DIARY fits (FOREVER NOW, two rows, is shown but passed over).
        Press("Return");
        Assert.Equal(new[] { "EMPTY DIARY", "Mirror", "FOREVER NOW" },
            Object.FindObjectsOfType<SetlistUISelection>().Where(s => s.name == "Song(Clone)").Select(s => s.text.text).ToArray());
        Press("DownArrow", "Return", "DownArrow", "DownArrow", "Return", "DownArrow", "DownArrow", "Return");
        Assert.Equal(new[] { "0:PROPERRHYTHM", "2:Mirror", "4:EMPTY DIARY" }, Timeline(setlist));
        Assert.Contains(Object.FindObjectsOfType<TMP_Text>(), t => t.GetParsedText() == "Start the show");

        Press("RightArrow", "Return", "RightArrow", "Return");     // start the show? yes
        Player.Run(1.5f);
        Assert.Equal(Scenes.Shows.Venue, Active);
        var show = Assert.IsType<SetlistProgression>(QuaroRaController.rhythmProgression);
        Assert.Equal(new[] { "PROPERRHYTHM/Easy", "Mirror/Easy", "EMPTY DIARY/Easy" }, show.beatmapPaths);
        Assert.Equal("PROPERRHYTHM/Easy", show.GetBeatmapPath());
    }

    /// A show of EMPTY DIARY, PROPERRHYTHM and Mirror built in the shack and started.
    static SetlistProgression StartTheShow()
    {
        Host.Load("DOTD_Shack");
        Press("Return", "Return", "DownArrow", "Return", "Return", "DownArrow", "Return", "Return");   // EMPTY DIARY, PROPERRHYTHM, Mirror
        Press("RightArrow", "Return", "RightArrow", "Return");
        Player.Run(1.5f);
        return (SetlistProgression)QuaroRaController.rhythmProgression;
    }

    [Fact]
    public void TheShowGoesThroughIntermissionsToTheFinalScore()
    {
        var show = StartTheShow();

        SongEnds(200000, 90);                        // healthy: the show can only go on
        Assert.Equal(SetlistTests.Intermission, Active);
        Assert.Equal(new[] { SetlistIntermissionEventType.ContinueTheShow }, Find<SetlistIntermission>().eventOptions);
        Assert.Equal("200000", Text("scoreTextMesh"));
        Press("Return");
        Player.Run(1.5f);
        Assert.Equal(Scenes.Shows.Venue, Active);
        Assert.Equal("PROPERRHYTHM/Easy", show.GetBeatmapPath());

        SongEnds(300000, 40);                        // hurt: a break heals to full before the next song
        Assert.Equal(new[] { SetlistIntermissionEventType.TakeABreak, SetlistIntermissionEventType.ContinueTheShow }, Find<SetlistIntermission>().eventOptions);
        Assert.Equal("LOW HEALTH", Text("lowHealthNotice"));
        Assert.Equal(("500000", "+300000"), (Text("scoreTextMesh"), Text("recentScoreTextMesh")));
        show.hype = 80f;
        Press("Return");
        Player.Run(3f);
        Assert.Equal(SetlistTests.Intermission, Active);
        Assert.InRange(show.health, 60, 90);
        Player.Run(7f);
        Assert.Equal((100, 0f), (show.health, show.hype));
        Assert.Equal(Scenes.Shows.Venue, Active);
        Assert.Equal("Mirror/Easy", show.GetBeatmapPath());

        show.audiencePoints = 10;
        SongEnds(100000, 100);                       // the last song: the final score, with the audience bonus
        Assert.Equal("SetlistScoreScreen", Active);
        Player.Run(14f);
        Assert.Equal("AUDIENCE BONUS\n+0001200", Text("titleAndScore"));
        Assert.Equal("0601200", Text("totalScore"));
        Press("Return");
        Player.Run(1.5f);
        Assert.Equal(QuaroRaController.mainMenuScene, Active);
    }

    [Fact]
    public void RestartingTheShowFromItsPauseMenuStartsItAfresh()
    {
        var show = StartTheShow();
        show.hype = 50f;
        show.audiencePoints = 10;
        SongEnds(200000, 40);
        Press("RightArrow", "Return");               // continue the show, hurt, to its song
        Player.Run(6f);
        Assert.Equal("PROPERRHYTHM/Easy", show.GetBeatmapPath());

        Press("Escape", "Return");                   // pause, restart: the first song, at full health
        Player.Run(1.5f);
        Assert.Equal("EMPTY DIARY/Easy", show.GetBeatmapPath());
        Assert.Equal((100, 0f, 0, 0), (show.health, show.hype, show.audiencePoints, show.scores[0]));
        Assert.Equal(100f, Find<RhythmController>().song.health);
    }

    [Fact]
    public void AccurateHitsFillTheHypeMeterUntilTheAudienceIsHypedUp()
    {
        Host.Load("DOTD_Shack");
        Press("Return", "DownArrow", "Return", "DownArrow", "Return", "Return", "DownArrow", "Return", "Return");   // PROPERRHYTHM first
        Press("RightArrow", "Return", "RightArrow", "Return");
        QuaroRaController.SetAssistMode(1);   // every note hit perfectly
        Player.Run(1.5f);
        var show = (SetlistProgression)QuaroRaController.rhythmProgression;
        Assert.Equal("PROPERRHYTHM/Easy", show.GetBeatmapPath());
        var audience = Find<SetlistAudience>();
        var rhythm = Find<RhythmController>();

        Player.Run(9f);                       // four hits of 25 hype: the audience is hyped up, damage is off
        Assert.True(audience.isInHypeMode);
        Assert.Equal("HYPED UP", Text("text"));
        Assert.Equal(0f, rhythm.onHitDamageScale);
        Assert.InRange(show.hype, 90f, 99.9f);   // full, then draining 2 a second
    }

    [Fact]
    public void TheCircuitAddsUpItsStagesAndKeepsTheBestTotalOfEachCircuit()
    {
        Host.Load("CircuitIntermission");   // a scene to start from: the loading screen
        CircuitHighScoreController.circuitId = "PROPERRHYTHM/EasyEMPTY DIARY/Easy";
        LevelManager.LoadCircuitBeatmaps(new[] { "PROPERRHYTHM/Easy", "EMPTY DIARY/Easy" }, "ScoreScreenCircuitFinal");
        Player.Run(2.5f);
        var circuit = Assert.IsType<CircuitProgression>(QuaroRaController.rhythmProgression);
        Assert.Equal("TrainStationRhythm", Active);

        StageEnds(circuit, 400000);
        Assert.Equal("CircuitIntermission", Active);
        Assert.Equal(("0400000", "0400000", "EMPTY DIARY/Easy"), (Text("stageScore"), Text("totalScore"), Text("nextSong")));
        Press("Return", "Return");            // one stage on, however often pressed
        Player.Run(1f);
        Assert.Equal("TrainStationRhythm", Active);
        Assert.Equal(("EMPTY DIARY", "Easy"), (circuit.GetSongName(), circuit.GetDifficulty()));

        StageEnds(circuit, 250000);
        Assert.Equal(("0250000", "0650000", ""), (Text("stageScore"), Text("totalScore"), Text("nextSong")));
        Press("Return");
        Player.Run(1f);
        Assert.Equal("ScoreScreenCircuitFinal", Active);
        Player.Run(2f);                       // the total counted up
        Assert.Equal("0650000", Text("scoreDisplay"));

        Press("Return");                      // submit: saved under the circuit's id, then the main menu
        Assert.Equal(650000, CircuitHighScoreController.LoadScoreFromId(CircuitHighScoreController.circuitId));
        Assert.Equal(-1, CircuitHighScoreController.LoadScoreFromId("another circuit"));
        Player.Run(1f);
        Assert.Equal(QuaroRaController.mainMenuScene, Active);

        circuit.scores[0] = 100000;           // a lower total does not replace the best
        Host.Load("ScoreScreenCircuitFinal");
        Press("Return");
        Assert.Equal(650000, CircuitHighScoreController.LoadScoreFromId(CircuitHighScoreController.circuitId));
        Assert.True(File.Exists(Path.Combine(saveFolder, "DEMO_PROFILE", "TournamentScores.txt")));
    }

    /// A stage's song end as RhythmController leaves it: the results in QuaroRaController, then Finish.
    static void StageEnds(CircuitProgression circuit, int score)
    {
        QuaroRaController.prevScore = score;
        circuit.Finish("");
        Player.Run(2.5f);
    }
}
