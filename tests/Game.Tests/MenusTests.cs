/*
 * Drives the main menu scenes frame by frame with scripted key presses, then checks the outcomes:
 * which scene is active, which progression object is left in QuaroRaController.rhythmProgression,
 * what is written to the save folder and profile, and whether the song preview plays. Each test
 * loads its scene through Host, sets FileStorage flags, and only then runs frames, so the menu's
 * start-up sees those flags. The private FMOD preview instance is read by reflection from
 * whichever menu object holds it.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using FMOD.Studio;
using Rhythm;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MenusTests : SceneTest
{
    /// <summary>
    /// xUnit builds a new instance for each test, so these registrations are in place before every
    /// test. They let loads of scenes outside the menus succeed, so a test can assert on the active
    /// scene name.
    /// </summary>
    public MenusTests()
    {
        // The scenes the menus lead to belong to other parts of the game: here they load empty.
        foreach (string scene in new[] { "OpeningMemory", "TrainStationRhythm" })
            Host.RegisterScene(scene, () => { });
    }

    static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

    /// <summary>
    /// Reads the private songPreviewInstance field from any menu that declares it, here GoToIntro
    /// and WhiteLabelMainMenu. If the field is missing, GetField returns null and the call throws.
    /// </summary>
    static EventInstance Preview(object menu)
        => (EventInstance)menu.GetType().GetField("songPreviewInstance", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);

    /// Runs the frames, pressing the keys of the script at their times from now.
    static void Run(float seconds, params string[] script)
    {
        // Script times are relative to the moment Run is called.
        var events = InputScript.Parse(script);
        // Shifts each event onto the unscaled clock, so at unscaled time 4.5 a line "1 Return"
        // fires at 5.5. Scaled time would drift whenever Time.timeScale changes.
        events.ForEach(e => e.time += Time.unscaledTime);
        Player.Run(seconds, events);
    }

    static string Active => SceneManager.GetActiveScene().name;

    [Fact]
    public void TheTitlePlaysThePreviewThenInteractGrantsTheFirstAchievementAndLoadsTheMainMenu()
    {
        Host.Load("Intro");
        var title = Find<GoToIntro>();
        Run(4.5f);
        // At 4.5 s the preview has not been created yet, so the instance is not valid.
        Assert.False(Preview(title).isValid());   // the intro video's 5 s first

        // One more second passes the 5 s mark, and the preview is now playing.
        Run(1f);
        Preview(title).getPlaybackState(out PLAYBACK_STATE state);
        Assert.Equal(PLAYBACK_STATE.PLAYING, state);

        Run(1.5f, "0 Return");
        Assert.Contains("a0_start", File.ReadAllLines(Path.Combine(saveFolder, "steam_achievements.txt")));
        Assert.Equal("C2_MainMenu", Active);
    }

    [Fact]
    public void TheFirstPlayRunsTheTutorialChartThenThePracticeRoomLeadsBackToTheSongSelect()
    {
        Host.Load("C2_MainMenu");
        // Sets a saved story scene to show that choosing the tutorial resets progress back to
        // C2_Shack.
        FileStorage.variables.currentScene = "C2_TrainStationNight";
        Run(0.5f);
        Assert.Equal("TUTORIAL", Find<WhiteLabelMainMenu>().PlayOption.setting.text);

        Run(1.5f, "0 Return");
        var progression = Assert.IsType<DefaultProgression>(QuaroRaController.rhythmProgression);
        // One tuple compare checks all three progression fields together, and the failure message
        // shows every value.
        Assert.Equal(("PROPERRHYTHM/Tutorial", "Tutorial", "PracticeRoomWalkaround"), (progression.beatmapPath, progression.stageScene, progression.finishScene));
        Assert.Equal("C2_Shack", FileStorage.variables.currentScene);   // progress reset
        Assert.False(FileStorage.variables.GetSongUnlockedState("Motherbound"));
        Assert.Equal("Tutorial", Active);

        // With assist mode on, the chart finishes within the 40 s run without any key presses.
        QuaroRaController.SetAssistMode(1);   // the whole chart played
        Run(40f);
        Assert.Equal("PracticeRoomWalkaround", Active);
        Assert.True(FileStorage.variables.playedTutorial);

        // The A down/up pair walks to the door, and the later Returns step through the dialogue
        // and then PLAY.
        Run(6f, "0.5 A down", "0.75 A up", "2 Return", "3 Return", "5 Return");   // the door: talk, read on; then PLAY
        Assert.Contains("a1_tutorial", File.ReadAllLines(Path.Combine(saveFolder, "steam_achievements.txt")));
        Assert.Equal(WhiteLabelMainMenu.MenuState.MODES, Find<WhiteLabelMainMenu>().menuState);
    }

    [Fact]
    public void TheSongSelectSkipsLockedSongsShowsHighScoresAndStartsAnArcadeSong()
    {
        Directory.CreateDirectory(saveFolder);
        // The file is written before the scene loads so the menu reads it at start. The accuracy
        // of 0.9512 is shown as 95.12%.
        File.WriteAllText(Path.Combine(saveFolder, "wl-highscores.json"),
            "{\"highScores\":[{\"song\":\"PROPERRHYTHM/Easy\",\"score\":812345,\"accuracy\":0.9512,\"maxCombo\":17,\"notes\":[],\"modifierMask\":0}]}");
        Host.Load("C2_MainMenu");
        FileStorage.variables.playedTutorial = true;
        FileStorage.variables.LockSong("Motherbound");
        var menu = Find<WhiteLabelMainMenu>();

        Run(2.5f, "0.1 Return", "0.5 Return");   // PLAY, then ARCADE: the walkman turns to the songs
        Assert.Equal(("EMPTY DIARY", "0 POINTS! 0.00%"), (menu.SongNameA.text, menu.HighScoreA.text));
        Preview(menu).getPlaybackState(out PLAYBACK_STATE state);
        Assert.Equal(PLAYBACK_STATE.PLAYING, state);

        // Moving left from the first song skips Motherbound, which was locked above, and lands on
        // Waiting.
        Run(1f, "0 LeftArrow");   // back past the locked Motherbound to the last story song
        Assert.Equal("Waiting", menu.SongNameA.text);
        Run(2f, "0 RightArrow", "1 RightArrow");
        Assert.Equal(("PROPERRHYTHM", "812345 POINTS! 95.12%"), (menu.SongNameA.text, menu.HighScoreA.text));

        Run(1f, "0 UpArrow");     // the other side of the cassette: the next difficulty
        Assert.Equal("0 POINTS! 0.00%", menu.HighScoreB.text);

        Run(2f, "0 Return", "0.5 Return");   // close the case, start
        var progression = Assert.IsType<ArcadeProgression>(QuaroRaController.rhythmProgression);
        Assert.Equal("PROPERRHYTHM/Tutorial", progression.beatmapPath);
        Assert.Equal("OpeningMemory", Active);
    }

    [Fact]
    public void BackFromAnArcadeSongTheSongSelectOpensOnIt()
    {
        Host.Load("C2_MainMenu");
        FileStorage.variables.playedTutorial = true;
        // The first load creates FileStorage state, the flags are set on it, and the second load
        // lets the menu's start-up see returnFromArcade.
        FileStorage.variables.LockSong("EMPTY DIARY", false);   // the first of the menu's songs locked
        QuaroRaController.rhythmProgression = new ArcadeProgression("Mirror/Easy");
        QuaroRaController.returnFromArcade = true;   // as the score screen leaves them
        Host.Load("C2_MainMenu");
        Run(1f);
        var menu = Find<WhiteLabelMainMenu>();
        Assert.Equal((WhiteLabelMainMenu.MenuState.LEVELSELECT, "Mirror"), (menu.menuState, menu.SongNameA.text));
    }

    [Fact]
    public void CircuitModeClearsTheModifiersAndRunsItsCharts()
    {
        Host.Load("C2_MainMenu");
        FileStorage.variables.playedTutorial = true;
        // Set to a non-zero value so the test can see circuit mode reset it to 0.
        FileStorage.beatmapOptions.noFailIndex = 1;

        Run(1f, "0.1 Return", "0.3 RightArrow", "0.5 Return");
        Assert.Equal(WhiteLabelMainMenu.MenuState.CIRCUITMODE, Find<WhiteLabelMainMenu>().menuState);
        Assert.Equal(0, FileStorage.beatmapOptions.noFailIndex);

        Run(1.5f, "0 Return");
        var progression = Assert.IsType<CircuitProgression>(QuaroRaController.rhythmProgression);
        Assert.Equal(new[] { "PROPERRHYTHM/Easy", "EMPTY DIARY/Easy" }, progression.beatmapPaths);
        Assert.Equal("TrainStationRhythm", Active);
    }

    [Fact]
    public void BeatmapOptionsAreSavedToTheProfileWhenLeftAndSlowTheSong()
    {
        Host.Load("C2_MainMenu");
        FileStorage.variables.playedTutorial = true;
        var menu = Find<WhiteLabelMainMenu>();

        // PLAY, ARCADE, close the case; down into the options: assist on, song speed slow; up and out
        Run(4f, "0.1 Return", "0.5 Return", "2 Return", "2.5 DownArrow", "2.7 Return", "2.9 RightArrow", "3.1 Return",
            "3.3 DownArrow", "3.5 Return", "3.7 RightArrow", "3.9 Return");
        // While the options panel is still open, the assist setting has not been saved to the
        // profile yet.
        Assert.DoesNotContain("\"useAssistModeIndex\":1", File.ReadAllText(FileStorage.profile.optionsPath));   // not yet

        // Two UpArrow presses leave the options panel, and leaving is what writes the profile.
        Run(0.5f, "0 UpArrow", "0.2 UpArrow");
        string saved = File.ReadAllText(FileStorage.profile.optionsPath);
        Assert.Contains("\"useAssistModeIndex\":1", saved);
        Assert.Contains("\"songSpeedIndex\":1", saved);
        Preview(menu).getPitch(out float pitch);
        // A songSpeedIndex of 1 sets the preview pitch to 0.75.
        Assert.Equal(0.75f, pitch);
    }

    [Fact]
    public void TheStoryMenuSetsTheDifficultyAndLoadsTheSavedSceneAndSpawn()
    {
        Host.Load("DEMO_MainMenu");
        // The spawn is set before START, and the assert below shows it survives the story scene
        // loading the profile.
        FileStorage.variables.currentSpawn = 2;

        // STORY, down to the difficulty, Normal, up to START
        Run(2f, "0.1 Return", "0.3 DownArrow", "0.5 Return", "0.7 RightArrow", "0.9 Return", "1.1 UpArrow");
        Assert.Equal("Normal", FileStorage.variables.difficulty);
        // Choosing a difficulty stays in the menu; only Return on START loads a scene.
        Assert.Equal("DEMO_MainMenu", Active);

        Run(1.5f, "0 Return");
        Assert.Equal("C2_Shack", Active);   // the story scene, its own QuaroRa loading the profile
        Assert.Equal((2, "Normal"), (FileStorage.variables.currentSpawn, FileStorage.variables.difficulty));
    }

    [Fact]
    public void TheDifficultyPickerSetsTheProgressionAndLoadsTheStage()
    {
        Host.Load("DEMO_LevelSelect");
        Run(2f, "0.2 DownArrow", "0.5 Return");
        var progression = Assert.IsType<DefaultProgression>(QuaroRaController.rhythmProgression);
        Assert.Equal(("PROPERRHYTHM/Easy", "TrainStationRhythm", "DEMO_RecordHighScore"), (progression.beatmapPath, progression.stageScene, progression.finishScene));
        Assert.Equal("TrainStationRhythm", Active);
    }
}
