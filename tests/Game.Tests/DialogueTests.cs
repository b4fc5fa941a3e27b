using System.Linq;
using QuaroRa;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class DialogueTests : SceneTest
{

    static string[] Bubbles() => Object.FindObjectsOfType<SpeechBubbleController>()
        .Select(b => b.speaker.displayName + ": " + b.line.text).OrderBy(s => s).ToArray();

    static void Press(float after, int times = 1)
    {
        for (int i = 0; i < times; i++) Player.Run(after, InputScript.Parse(new[] { "0 Return" }));
    }

    [Fact]
    public void TalkingToQuaverPicksAnOptionSetsVariablesAndChainsToTheNextTalk()
    {
        Host.Load("Dialogue");
        Player.Run(0.5f);
        Assert.Equal("Quaver", Object.FindObjectOfType<InteractIcon>().GetComponentsInChildren<TextMeshProUGUI>()[0].text);

        Press(0.5f);   // Interact starts the greeting
        Assert.Equal(new[] { "Quaver: Morning, Beat! Ready to play?" }, Bubbles());
        Press(0.5f, 2);   // show the whole line, then move on to the options over Beat
        var options = Object.FindObjectsOfType<SpeechBubbleController>().Single(b => b.isOptionBubble);
        Assert.Equal("Beat", options.speaker.name);
        Assert.Equal(2, options.optionCount);   // timed: the last option is what time running out picks
        Player.Run(0.3f, InputScript.Parse(new[] { "0 E" }));   // Interact Right: the next option
        Assert.Equal(1, options.optionDisplay);
        Player.Run(0.3f, InputScript.Parse(new[] { "0 Q" }));   // Interact Left: back to the first
        Press(0.5f);   // choose "I got this."
        Assert.Equal("Hard", FileStorage.variables.difficulty);
        Assert.Equal(new[] { "Quaver: Hard mode it is!" }, Bubbles());

        Press(0.5f, 2);   // [sidebyside /] midline: Treble answers beside Quaver
        Player.Run(0.5f);
        Assert.Equal(new[] { "Quaver: Then fetch the laundry first.", "Treble: And mine!" }, Bubbles());
        Assert.Equal("incomplete", FileStorage.variables.GetValueDefault("$q_laundry_status", ""));
        Press(0.5f);   // both lines are shown: Interact ends the talk

        Assert.Null(QuaroRaController.mainDialogueView);
        Assert.True(FileStorage.variables.GetValueDefault("Quaver_Greeting_visited", false));
        Press(0.5f);   // the chained talk takes over, reading the variable the greeting set
        Assert.Equal(new[] { "Quaver: The laundry won't fetch itself, you know." }, Bubbles());
        Press(0.5f, 2);
        Assert.Equal(new[] { "Quaver: You said Hard, I heard you." }, Bubbles());
    }

    [Fact]
    public void TimeRunningOutTakesTheHiddenLastOption()
    {
        Host.Load("Dialogue");
        Player.Run(0.5f);
        Press(0.5f, 3);
        Player.Run(5.5f);   // <<time_limit 5>>
        Assert.Equal(new[] { "Quaver: Too slow! Easy it is." }, Bubbles());
        Press(0.5f, 2);
        Assert.Equal("Easy", FileStorage.variables.difficulty);
    }

    [Fact]
    public void TheRadioTalksByItselfOnItsOwnRunner()
    {
        Host.Load("Dialogue");
        Player.Run(1.2f);
        Assert.Equal(new[] { "Radio: Good morning, town!" }, Bubbles());
        Assert.Null(QuaroRaController.mainDialogueView);   // a side dialogue leaves the player free to talk
        Player.Run(2f);
        Assert.Equal(new[] { "Radio: News, weather and the beat of the day." }, Bubbles());
        Player.Run(2f);
        Assert.Empty(Bubbles());
    }

    [Fact]
    public void TheTextLogTypesItsLinesAndItsCommandLoadsTheShack()
    {
        Host.Load("TextLog");
        Player.Run(1f);
        var log = Object.FindObjectOfType<DialogueTextLogView>();
        Assert.Equal(60f, log.charsPerSecond);   // <<speed 60>>
        Assert.Equal("\n A radio crackles somewhere._", log.textLog.text);
        Press(1f);
        Assert.EndsWith("Time to wake up._", log.textLog.text);
        Press(2f);
        Assert.Equal("C2_Shack", SceneManager.GetActiveScene().name);
        Assert.Equal("C2_Shack", FileStorage.variables.currentScene);
    }

    [Fact]
    public void AChoiceInTheTextLogCanLeadStraightToMoreChoices()
    {
        Host.Load("TextLog");
        var runner = Object.FindObjectOfType<Yarn.Unity.DialogueRunner>();
        runner.yarnProject = ScriptableObject.CreateInstance<Yarn.Unity.YarnProject>();
        runner.yarnProject.sourceScripts = new[] { new TextAsset("title: Choices\n---\n> You wake.\n-> Get up.\n    -> Stretch.\n        > Beat stretches.\n    -> Yawn.\n-> Sleep on.\n===\n") };
        Object.FindObjectOfType<DialogueTrigger>().startNode = "Choices";
        Player.Run(1f);
        Press(0.5f);
        var log = Object.FindObjectOfType<DialogueTextLogView>();
        Assert.EndsWith("]> Get up.\n</line-height>", log.textLog.text);
        Press(0.5f);   // the choice's branch opens with choices of its own
        Assert.EndsWith("]> Stretch.\n</line-height>", log.textLog.text);
        Assert.DoesNotContain("line-height", log.textLog.GetParsedText());   // the choice made stays, its markup whole
        Press(1f);
        Assert.Contains("Beat stretches.", log.textLog.text);
    }
}

public class JournalTests : SceneTest
{
    static void Tap(string key, float after = 0.3f) => Player.Run(after, InputScript.Parse(new[] { "0 " + key }));

    [Fact]
    public void TheJournalDrawsQuestPagesFromTheirNodesAndShowsSongsAndItems()
    {
        Host.Load("Dialogue");
        Player.Run(0.2f);
        var journal = Object.FindObjectOfType<QuestJournalController>();
        FileStorage.variables.SetValue("$q_laundry_status", "incomplete");   // as the greeting leaves it
        FileStorage.progress.itemStates[0].isUnlocked = true;   // a save that has found the walkman

        Tap("Tab");   // Quests opens the journal on the quest's page
        Assert.Equal(PausedState.InJournal, QuaroRaController.pausedState);
        Assert.Equal("Laundry Day", journal.leftPage.titleText.text);
        Assert.Equal("Quaver wants the laundry fetched.\n", journal.leftPage.contentText[0].text);
        Assert.Equal("", journal.leftPage.contentText[1].text);
        FileStorage.variables.SetValue("$q_laundry_status", "completed");
        Tap("Tab");
        Tap("Tab");   // reopened, the page is drawn again from the node, in place of the old one
        Assert.Equal(("Quaver wants the laundry fetched.\n", "Done!\n"), (journal.leftPage.contentText[0].text, journal.leftPage.contentText[1].text));
        Assert.Single(journal.leftPageRoot.GetComponentsInChildren<QuestPageController>());

        Tap("E");   // the songs tab: unlocked songs only
        Assert.True(journal.tabRoots[1].gameObject.activeInHierarchy);
        Assert.False(journal.tabRoots[0].gameObject.activeInHierarchy);
        var songs = Object.FindObjectOfType<SongsPageController>().songsUnlockedTexts;
        Assert.StartsWith("EMPTY DIARY\n", songs[0].text);
        Assert.Equal(new[] { true, true, true, true, false }, songs.Select(s => s.gameObject.activeSelf));

        Tap("E");
        Tap("E");   // the items tab: the walkman found, the journal not yet
        var labels = Object.FindObjectOfType<InventoryPageController>().GetComponentsInChildren<TextMeshPro>().Select(t => t.text).ToArray();
        Assert.Equal(new[] { "Walkman", "???" }, labels);
        Tap("Return", 0.6f);   // looking at the walkman brings its notification up
        Assert.Equal(PausedState.InJournalNotification, QuaroRaController.pausedState);
        Assert.Equal("Walkman", journal.itemNotifLabel.text);
        Tap("Return");   // dismissed, back in the journal; Tab closes it
        Assert.Equal(PausedState.InJournal, QuaroRaController.pausedState);
        Tap("Tab");
        Assert.Equal(PausedState.None, QuaroRaController.pausedState);
    }

    [Fact]
    public void TheJournalReopensOnTheQuestLastViewed()
    {
        Host.Load("Dialogue");
        var journal = Object.FindObjectOfType<QuestJournalController>();
        var project = journal.GetComponent<Yarn.Unity.DialogueRunner>().yarnProject;
        project.sourceScripts = project.sourceScripts.Append(new TextAsset("title: posters\n---\nTitle: Poster Run\n===\n")).ToArray();
        Player.Run(0.2f);
        FileStorage.variables.SetValue("$q_laundry_status", "incomplete");
        FileStorage.variables.SetValue("$q_posters_status", "incomplete");

        Tap("Tab");
        Tap("RightArrow");   // the second quest's page
        journal.HalfwayTurnNext();   // the page-turn animation's events
        journal.CompleteTurnNext();
        Tap("Tab");
        Tap("Tab");
        Assert.Equal("Poster Run", journal.leftPage.titleText.text);
    }
}

public class PosterQuestTests : SceneTest
{
    public PosterQuestTests()
    {
        QuaroRaController.mainDialogueView = null;
        QuaroRaController.pausedState = PausedState.None;
        QuaroRaController.playerCanMove = true;
        QuaroRaController.inMinigame = false;
        QuaroRaController.canPause = true;
    }

    /// Steps to just after the next downbeat (the music's downbeats come every 1.2 s).
    static void ToDownbeat(float within)
    {
        while (Audio.FMODEventController.downbeatProgress < 0.5f) Host.Step();
        while (Audio.FMODEventController.downbeatProgress >= within) Host.Step();
    }

    [Fact]
    public void SmackingPostersOnTheDownbeatFinishesTheQuest()
    {
        Host.Load("PosterQuest");
        var quest = Resources.FindObjectsOfTypeAll<Minigames.PosterQuest.PosterQuestController>()[0];
        Transform quaver = GameObject.Find("Quaver").transform;
        new GameObject("Root").transform.SetParent(quaver);
        var extraRoot = new GameObject("ExtraRoot");   // a skin mesh kept apart from the root
        extraRoot.transform.SetParent(quaver);
        quest.charactersToHide.Add(quaver);
        Player.Run(1f);
        for (int i = 0; i < 3; i++) Player.Run(0.6f, InputScript.Parse(new[] { "0 Return" }));   // Quaver's line, then the quest
        Player.Run(2.5f);   // the camera blends over to the wall on a downbeat
        Assert.True(quest.interactStarted);
        Transform beat = GameObject.FindWithTag("Player").transform;
        Assert.Equal(1.5f, beat.position.z);   // moved before the wall
        Assert.False(extraRoot.activeSelf);   // Quaver hidden meanwhile
        Assert.True(QuaroRaController.inMinigame);
        Assert.Equal("CM Posters", CameraOperator.ActiveVirtualCamera.VirtualCameraGameObject.name);
        var posters = quest.node.posters;
        Assert.All(posters, p => Assert.False(p.transform.Find("Mesh").gameObject.activeSelf));

        ToDownbeat(0.05f);
        Player.Run(0.55f);
        Player.Run(0.1f, InputScript.Parse(new[] { "0 J" }));   // halfway between downbeats: no smack
        Assert.False(posters[0].transform.Find("Mesh").gameObject.activeSelf);
        for (int i = 0; i < 3; i++)
        {
            ToDownbeat(0.05f);
            Player.Run(0.1f, InputScript.Parse(new[] { "0 J" }));
            Assert.True(posters[i].transform.Find("Mesh").gameObject.activeSelf);
            Assert.False(quest.node.copaganda[i].gameObject.activeSelf);
        }

        var log = new System.IO.StringWriter();
        var stdout = System.Console.Out;
        System.Console.SetOut(log);
        Player.Run(6f);   // the finish camera, then back to the player
        System.Console.SetOut(stdout);
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(log.ToString(), "ENDING INTERACTABLE!"));
        Assert.False(QuaroRaController.inMinigame);
        Assert.Equal(0f, beat.position.z);   // and back where the talk began
        Assert.True(extraRoot.activeSelf);
        Assert.True(FileStorage.variables.GetValueDefault("Poster_Start_visited", false));
        Assert.Equal("CM Gameplay", CameraOperator.ActiveVirtualCamera.VirtualCameraGameObject.name);
        Assert.Equal("Look at that wall!", Object.FindObjectOfType<QuaroRa.SpeechBubbleController>().line.text);
    }
}

public class VisualsTests : SceneTest
{
    public VisualsTests()
    {
        QuaroRaController.pausedState = PausedState.None;
        QuaroRaController.mainDialogueView = null;
    }

    static Transform Find(string name) => GameObject.Find(name).transform;

    [Fact]
    public void EachVisualComponentChangesWhatItDrives()
    {
        Host.Load("Visuals");
        Player.Run(0.05f);
        var samples = new System.Collections.Generic.List<(Vector3 bob, Vector3 wobble, Vector3 jitter, float lamp, float bloom, float ring)>();
        var bloom = Object.FindObjectOfType<UnityEngine.Rendering.PostProcessing.PostProcessVolume>().profile.settings.OfType<UnityEngine.Rendering.PostProcessing.Bloom>().Single();
        var ring = Find("Ring");
        var hue = Object.FindObjectOfType<UnityEngine.Rendering.PostProcessing.PostProcessVolume>().profile.settings.OfType<UnityEngine.Rendering.PostProcessing.ColorGrading>().Single().hueShift;
        var burst = ShaderControl.ShaderManager.instance.burstGroups[0].GetComponentInChildren<Renderer>(true);
        var shown = new System.Collections.Generic.List<(float burst, float flare, bool particles, float slide, float hint, float item, float hue)>();
        for (int i = 0; i < 40; i++)
        {
            Player.Run(0.05f);
            samples.Add((Find("Bob").localPosition, Find("Wobble").position, Find("Jitter").localEulerAngles,
                Object.FindObjectOfType<Light>().intensity, bloom.intensity.value, ring.localScale.x));
            shown.Add((burst.sharedMaterial?.GetFloat("_EntranceMask") ?? 0f, Find("Flare").localScale.x,
                Find("Particles 1").GetComponent<ParticleSystem>().isPlaying, Find("SlideIn").localPosition.y, Find("Hint").localPosition.y, Find("Item").localPosition.y, hue.value));
        }
        Assert.True(samples.Select(s => s.bob).Distinct().Count() > 30);   // bobs every frame
        Assert.InRange(samples.Max(s => s.bob.y), 1.3f, 1.5f);
        Assert.True(samples.Select(s => s.wobble).Distinct().Count() > 5);
        Assert.True(samples.Select(s => s.jitter.z).Distinct().Count() >= 3);
        Assert.Equal(new[] { 0.2f, 1f }, samples.Select(s => s.lamp).Distinct().OrderBy(x => x));
        Assert.True(samples.Select(s => s.bloom).Distinct().Count() > 5);
        Assert.All(samples, s => Assert.InRange(s.bloom, 1f, 3f));
        Assert.Equal(0f, samples.First().ring);   // the burst grows over its length once played, then goes
        Assert.InRange(samples.Max(s => s.ring), 2.5f, 3f);
        Assert.NotEqual(0f, Find("WobbleCam").position.y);

        Vector3 cameraForward = Camera.main.transform.forward;
        Assert.True(Vector3.Angle(Find("Billboard").forward, cameraForward) < 0.1f);
        Assert.True(Vector3.Angle(Find("UiBillboard").forward, cameraForward) < 0.1f);
        Vector3 toBob = Find("Bob").position - Find("LookAt").position;
        Assert.True(Vector3.Angle(Find("LookAt").forward, toBob) < 1f);
        Assert.InRange(Find("Rotate").eulerAngles.y, 360f - 60f * 2.1f, 360f - 60f * 1.9f);   // 60 degrees a second
        Assert.InRange(Object.FindObjectOfType<VHS_Effect>()._verticalOffset, 0.0014f, 0.0016f);
        Assert.Contains(Object.FindObjectsOfType<TMPro.TextMeshProUGUI>(), t => t.text == "NOW PLAYING");
        Assert.NotEqual(Vector3.zero, Find("Wiggle").localEulerAngles);

        // The shader burst, flare, GUI particles and slide-in play on the countdown; the hint slides away for its
        // first three seconds, the item rises into view, the hue cycles.
        Assert.Equal(1f, shown.Max(s => s.burst));
        Assert.Equal(0f, shown.First().flare);
        Assert.True(shown.Max(s => s.flare) > 1f);
        Assert.True(shown.Any(s => s.particles) && !shown.First().particles);
        Assert.Equal((-300f, 0f), (shown.First().slide, shown.Last().slide));
        Assert.True(shown.Min(s => s.hint) < -500f);
        Assert.Equal(0f, shown.Max(s => s.item), 1);
        Assert.True(shown.Select(s => s.hue).Distinct().Count() > 30);
        // What the rest set once: the vignette's scale, the match, the culling box, the doubled mesh, the reflection's
        // texture, the copied text, the animation started on enable.
        Assert.Equal(0.1f, Find("Vignette").localScale.y, 3);
        Assert.Equal(Find("Rotate").rotation, Find("RotationMatch").rotation);
        Assert.True(Camera.main.cullingMatrix.m00 < 0.001f);
        Assert.Equal(8, Find("DoubleFace").GetComponent<MeshFilter>().sharedMesh.vertices.Length);
        Assert.Same(Find("BeatSprite").GetComponent<SpriteRenderer>().sprite.texture, Find("Reflection").GetComponent<Renderer>().sharedMaterial.GetTexture("_BeatTex"));
        Assert.Equal("VISUALS", Find("TitleShadow").GetComponent<TMPro.TMP_Text>().text);
        Assert.True(Find("Anim").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Spin"));

        // A screen narrower than 16:9 widens the camera's view and matches the canvas to the height.
        Camera.main.aspect = 4f / 3f;
        Player.Run(0.05f);
        Assert.True(Camera.main.fieldOfView > 70f);
        Assert.Equal(1f, Find("Overlay UI").GetComponent<UnityEngine.UI.CanvasScaler>().matchWidthOrHeight);
    }

    [Fact]
    public void ALoneRandomParticleBurstReplaysTheButtonPromptFacesAwayAndABurstBegunAgainEnds()
    {
        Host.Load("Visuals");
        var particles = Object.FindObjectOfType<GUIParticleEffects>();
        particles.randomBursts.RemoveAt(1);   // a single random burst
        var played = System.Threading.Tasks.Task.Run(() => { particles.PlayEffects(); particles.PlayEffects(); });
        Assert.True(played.Wait(5000));   // no endless reroll

        var prompt = Scenes.Add<ButtonPromptReference>("Prompt");   // the camera looks 10 degrees down
        Player.Run(0.05f);
        Assert.True(Vector3.Angle(prompt.transform.forward, Camera.main.transform.forward) < 0.1f);

        var burst = ShaderControl.ShaderManager.instance.burstGroups[0];
        var drone = Scenes.Add<AnimEvents.BB_Drone_AnimEvents>("Drone");
        drone.destroyOnEnd = false;
        typeof(AnimEvents.BB_Drone_AnimEvents).GetField("burst", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(drone, burst);
        drone.Begin();
        drone.End();
        burst.gameObject.SetActive(true);   // shown again on the next flight
        drone.Begin();
        drone.End();
        Assert.False(burst.gameObject.activeSelf);
    }
}
