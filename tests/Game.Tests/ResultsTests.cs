using System;
using System.IO;
using System.Reflection;
using System.Linq;
using StandIn;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;
using Xunit;

public class ResultsTests : SceneTest
{
    static string Active => SceneManager.GetActiveScene().name;

    static string TextOf(string name) => GameObject.Find(name).GetComponent<TMPro.TMP_Text>().text;

    /// Runs frames until the scene is active (at most `seconds`); a scene without a loading screen gets
    /// one (every scene holds one), then a frame so its objects have started and the load is complete.
    static void RunUntil(string scene, float seconds = 5f)
    {
        for (float t = 0; t < seconds && Active != scene; t += Host.FrameLength) Host.Step();
        Assert.Equal(scene, Active);
        if (Object.FindObjectOfType<LevelManager>() == null) Scenes.LoadingScreen();
        Host.Step();
    }

    /// Runs `seconds` of frames, pressing keys at times counted from now ("0.5 Return").
    static void Run(float seconds, params string[] presses)
    {
        var script = InputScript.Parse(presses);
        foreach (InputEvent e in script) e.time += Time.unscaledTime;
        Player.Run(seconds, script);
    }

    /// A finished song writes its results every frame until its scene is gone (RhythmController.cs:517-533).
    static void FinishSong(int score, float accuracy, int perfect, int great, int miss, float avgLatency, bool fail = false)
    {
        void Write()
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
            QuaroRaController.prevFail = fail;
            QuaroRaController.prevAvgLatency = avgLatency;
            QuaroRaController.prevSongTitle = "PROPERRHYTHM\nEasy";
            QuaroRaController.prevSongName = "PROPERRHYTHM";
            QuaroRaController.prevSongDiff = "Easy";
        }
        Write();
        QuaroRaController.rhythmProgression.Finish("");
        for (int i = 0; i < 300 && Active != "ScoreScreenArcade"; i++)
        {
            Host.Step();
            Write();
        }
        Host.Step();
    }

    /// The stage is the rhythm part's scene: here it only has to be reached and played a while.
    static void EnterStage()
    {
        RunUntil("TrainStationRhythm", 8f);
        Run(1.5f);
    }

    /// The song select starts an arcade song (the menu is another part's scene; any scene holds a loading screen).
    static void StartArcadeSong()
    {
        Host.Load("Menu");
        Scenes.Boot();
        Scenes.LoadingScreen();
        Host.Step();
        LevelManager.LoadArcadeBeatmap("PROPERRHYTHM/Easy");
        RunUntil("OpeningMemory");
    }

    [Fact]
    public void ArcadeSongGoesFromItsMemoryToTheScoreScreenAndTheLastMemoryEndsTheEpisode()
    {
        Host.Load("Menu");
        Scenes.Boot();
        var variables = FileStorage.variables;
        variables.playedEmptyDiary = variables.playedMirror = variables.playedForeverNow = variables.playedWaiting = true;

        StartArcadeSong();
        Assert.True(GameObject.Find("PROPERRHYTHM").activeSelf);   // the song's memory plays before its stage
        Assert.False(variables.playedProperRhythm);
        EnterStage();

        FinishSong(score: 812345, accuracy: 0.93f, perfect: 80, great: 15, miss: 0, avgLatency: 12.5f);
        Run(3f);   // the score counts up
        Assert.Equal("0812345", TextOf("Score"));
        Assert.Equal("A", TextOf("Grade"));
        Assert.Equal("FULL COMBO!\nNEW HIGH SCORE!", TextOf("FullCombo"));
        Assert.Contains("ACCURACY: 93.00%", TextOf("Info"));
        Assert.Equal("AVG. DELAY: 12.50 MS", TextOf("AvgDelay"));
        HighScoreItem saved = HighScoreScreen.LoadHighScores("wl-highscores").GetScoreItem("PROPERRHYTHM/Easy");
        Assert.Equal(812345, saved.score);
        Assert.Equal(80, saved._notes["Perfect"]);

        Run(0.2f, "0 Space");   // Jump: retry the stage
        EnterStage();
        FinishSong(score: 700000, accuracy: 0.8f, perfect: 60, great: 20, miss: 5, avgLatency: -3f);
        Run(1f);
        Assert.Equal("", TextOf("FullCombo"));   // lower score: the saved one stays
        Assert.Equal(812345, HighScoreScreen.LoadHighScores("wl-highscores").GetScoreItem("PROPERRHYTHM/Easy").score);

        Run(0.2f, "0 Return");   // Interact: on to the memory
        RunUntil("ClosingMemory");
        Assert.True(GameObject.Find("PROPERRHYTHM").activeSelf);
        Assert.True(variables.playedProperRhythm);
        string steamFile = Path.Combine(Application.persistentDataPath, "steam_achievements.txt");
        Assert.False(File.Exists(steamFile) && File.ReadAllText(steamFile).Contains("a2_ep1arcade"));

        RunUntil("C2_TrainStationNight", 15f);   // the text crawls in; all five memories end the episode
        Assert.True(variables.episodePointEightComplete);
        Assert.Contains("a2_ep1arcade", File.ReadAllLines(steamFile));
    }

    [Fact]
    public void AFailedAssistedSongGradesFailKeepsNoHighScoreAndSkipsItsMemory()
    {
        StartArcadeSong();
        FileStorage.beatmapOptions.useAssistModeIndex = 1;
        EnterStage();
        FinishSong(score: 900000, accuracy: 0.97f, perfect: 90, great: 5, miss: 0, avgLatency: 0f, fail: true);
        Run(3f);
        Assert.Equal("<size=40%>FAIL", TextOf("Grade"));
        Assert.Equal("MODIFERS USED:<size=60%> |ASSIST MODE|", TextOf("Modifiers"));
        Assert.Equal("FULL COMBO!", TextOf("FullCombo"));   // no "NEW HIGH SCORE!": assisted scores are not kept
        Assert.Equal(0, HighScoreScreen.LoadHighScores("wl-highscores").GetScoreItem("PROPERRHYTHM/Easy").score);

        Run(0.2f, "0 Return");
        RunUntil("ClosingMemory");
        RunUntil(QuaroRaController.mainMenuScene, 3f);   // the failed song's memory is skipped and stays unplayed
        Assert.False(FileStorage.variables.playedProperRhythm);
        Assert.False(QuaroRaController.prevFail);
    }

    [Fact]
    public void OffsetWizardRecommendsTheAverageLatencyAndTheAdjustedOffsetIsKept()
    {
        Host.Load("OffsetWizard");   // as the options menu starts it: no progression
        FileStorage.options.rhythmTrackerPositionOffset = 0.05f;
        Run(40f, "7.81 J", "9.81 J");   // both Top notes, a little late; the song ends
        RunUntil("OffsetWizardResults");
        float late = QuaroRaController.prevAvgLatency;
        Assert.InRange(late, 30f, 90f);   // measured without the player's offset, which would add its 50 ms
        Assert.Equal($"RECOMMENDED OFFSET: {-Mathf.Round(late)}ms", TextOf("recOffset"));
        Assert.Equal(-Mathf.Round(late) / 1000f, FileStorage.options.rhythmTrackerPositionOffset, 5);

        // Right +1, E (Interact Right) +10, +10, Left -1, Q (Interact Left) -10, Right +1
        Run(1f, "0 RightArrow", "0.1 E", "0.2 E", "0.3 LeftArrow", "0.4 Q", "0.5 RightArrow");
        Assert.Equal($"SET OFFSET: {-Mathf.Round(late) + 11}ms", TextOf("setOffset"));

        Run(0.2f, "0 Return");
        RunUntil(QuaroRaController.mainMenuScene);
        string saved = File.ReadAllText(Path.Combine(saveFolder, "SYSTEM", "system-options.json"));   // what the next run loads
        Assert.Equal((-Mathf.Round(late) + 11) / 1000f, JsonUtility.FromJson<SystemOptions>(saved).rhythmTrackerPositionOffset, 5);
    }

    [Fact]
    public void KioskScreensTeachFourPressesThankAndReturnToTheMenus()
    {
        Host.Load("DEMO_Tutorial");
        Run(14f, "4 D", "6 K", "8 F", "10 J");   // left, right, top left, top right
        RunUntil("DEMO_MainMenu", 3f);

        Host.Load("DEMO_RecordHighScore");
        (QuaroRaController.prevScore, QuaroRaController.prevMiss) = (5000, 2);
        Run(2.5f, "0.5 UpArrow", "0.6 A", "0.7 B");   // up: into the email box
        Assert.Equal("ab", Object.FindObjectOfType<TMPro.TMP_InputField>().text);
        Assert.EndsWith("MISS: 2", TextOf("statistics"));
        Run(0.8f, "0 Return", "0.2 LeftArrow", "0.5 Return");   // leave the box, then SUBMIT: the score and email recorded
        RunUntil("DEMO_LevelSelect");
        Assert.Equal("5000 email: ab", File.ReadAllText(Path.Combine(saveFolder, "highscores.txt")).Trim());

        Host.Load("DEMO_CloseGame");
        Run(1f, "0.5 Space");   // too early: the prompt is not shown yet
        Assert.Equal("DEMO_CloseGame", Active);
        Run(2f, "1.5 Space");
        RunUntil(QuaroRaController.mainMenuScene);

        Host.Load("DEMO_GoToTrain");
        Run(5.5f);
        Assert.Equal("DEMO_GoToTrain", Active);
        RunUntil(QuaroRaController.mainMenuScene, 2f);
    }

    [Fact]
    public void MinigameResultsCountTheItemsUpThenDrawTheGradeAndFinishOnAButton()
    {
        Host.Load("Minigame");   // the screen sits in a minigame's scene
        Scenes.Boot();
        var results = Scenes.MinigameResults();
        bool onFinish = false;
        ((UnityEngine.Events.UnityEvent)typeof(CustomResults).GetField("OnFinish", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(results)).AddListener(() => onFinish = true);
        Host.Step();
        for (int i = 0; i < 3; i++) CustomResults.AddScore("Perfect", 1000);   // as the minigame scores its hits
        CustomResults.AddScore("Early", 450);
        CustomResults.AddScore("Early", 450);
        CustomResults.ReplaceScore("Lives left", 1000);
        CustomResults.ReplaceScore("Lives left", 1500);
        CustomResults.AddScore("Best streak", 400);
        Assert.Equal(CustomResults.ResultsState.isWaiting, CustomResults.State);

        CustomResults.ScreenStart();   // the minigame is over
        int Total() => int.Parse(System.Text.RegularExpressions.Regex.Match(results.totalText.text, @"\d+(?=</mspace>)").Value);
        Run(4f);
        Assert.InRange(Total(), 1, 2999);   // counting up, one line at a time
        Assert.Equal("Perfect +3000\n", results.itemizedText.text);

        Run(20f, "0 Return down");   // a held button hurries it along
        Assert.Equal(5800, Total());
        Assert.Equal("Perfect +3000\nEarly +900\nLives left +1500\nBest streak +400\n", results.itemizedText.text);
        Assert.Equal(CustomScoreLetter.LetterIs.B, results.GetComponent<CustomScoreLetter>().score);   // 5800: B from 5000 up
        Assert.True(onFinish);
        Run(0.5f, "0 Return up");
        Assert.Equal(CustomResults.ResultsState.isStarted, CustomResults.State);
        Run(0.1f, "0 Return");   // then any button closes it
        Assert.Equal(CustomResults.ResultsState.isFinished, CustomResults.State);
    }

    [Fact]
    public void MinigameResultsSlowDownOverTheLastPointsAndCountAPenaltyDown()
    {
        Host.Load("Minigame");
        Scenes.Boot();
        var results = Scenes.MinigameResults();
        Host.Step();
        CustomResults.AddScore("Hits", 1000);
        CustomResults.AddScore("Penalty", -20);
        CustomResults.AddScore("Bonus", 20);
        CustomResults.ScreenStart();
        var shown = new System.Collections.Generic.List<int>();
        Player.Run(10f, null, () => shown.Add(int.Parse(System.Text.RegularExpressions.Regex.Match(results.totalText.text, @"\d+(?=</mspace>)").Value)));

        int nearEnd = shown.FindIndex(t => t >= 950);   // the last 5% of the total
        Assert.True(shown.Skip(nearEnd).First(t => t > shown[nearEnd]) - shown[nearEnd] > 1);   // smaller steps, not one point a tick
        Assert.Equal(1000, shown.Max());   // the penalty counts down from the total, to 980
        Assert.Contains(980, shown);
        Assert.Equal(1000, shown.Last());
    }
}
