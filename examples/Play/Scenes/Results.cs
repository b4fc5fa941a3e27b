// The scenes around a song's results: the arcade flow (opening memory, score screen, closing memory),
// the offset wizard (its song and its results), the demo kiosk screens. Each scene holds the loading
// screen (LevelManager) that carries a LevelManager.LoadLevel to the next.
using Audio;
using FMODUnity;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public static partial class Scenes
{
    static partial void RegisterResults()
    {
        Host.RegisterScene("OpeningMemory", () => Results.Memory(true));
        Host.RegisterScene("ScoreScreenArcade", Results.ScoreScreenArcade);
        Host.RegisterScene("ClosingMemory", () => Results.Memory(false));
        Host.RegisterScene("OffsetWizard", Results.OffsetWizard);
        Host.RegisterScene("OffsetWizardResults", Results.OffsetWizardResults);
        Host.RegisterScene("DEMO_RecordHighScore", Results.DemoRecordHighScore);
        Host.RegisterScene("DEMO_Tutorial", Results.DemoTutorial);
        Host.RegisterScene("DEMO_CloseGame", Results.DemoCloseGame);
        Host.RegisterScene("DEMO_GoToTrain", Results.DemoGoToTrain);
    }

    public static class Results
    {
        /// The loading screen a scene holds: the LevelManager with its transition animator on a canvas.
        /// A scene of the arcade flow started on its own (not through LevelManager.LoadArcadeBeatmap) goes
        /// on with the arcade song the song select would have started.
        static void StartedOnItsOwn() => QuaroRaController.rhythmProgression ??= new Rhythm.ArcadeProgression("EMPTY DIARY/Easy");

        static T Text<T>(string name, Transform parent, string text = "") where T : TMP_Text
        {
            var t = Add<T>(name, parent);
            t.text = text;
            return t;
        }

        /// The memory of a song, before its stage (the memory's voice plays, then the stage loads) or
        /// after the score screen (its text crawls in, then the main menu, or the episode's end when all
        /// five are played). GetMemory shows the one of the song played, once.
        public static void Memory(bool opening)
        {
            Boot();
            StartedOnItsOwn();
            LoadingScreen();
            var getMemory = Add<GetMemory>(opening ? "OpeningMemory" : "ClosingMemory");
            getMemory.opening = opening;
            getMemory.beat = new GameObject("Beat");
            getMemory.emptyDiary = MemoryOf("EMPTY DIARY", getMemory, opening);
            getMemory.properRhythm = MemoryOf("PROPERRHYTHM", getMemory, opening);
            getMemory.mirror = MemoryOf("Mirror", getMemory, opening);
            getMemory.foreverNow = MemoryOf("FOREVER NOW", getMemory, opening);
            getMemory.waiting = MemoryOf("Waiting", getMemory, opening);
        }

        static GameObject MemoryOf(string song, GetMemory getMemory, bool opening)
        {
            var memory = new GameObject(song);
            memory.transform.SetParent(getMemory.transform, false);
            memory.SetActive(false);
            var text = Text<TextMeshPro>("Text", memory.transform, "MEMORY: " + song);
            if (opening)
            {
                var voice = memory.AddComponent<StudioEventEmitter>();
                voice.EventReference = new EventReference { Path = "event:/memory/voice" };
                voice.PlayEvent = EmitterGameEvent.ObjectEnable;
                var atEnd = memory.AddComponent<TriggerEventAtAudioPosition>();
                atEnd.emitter = voice;
                atEnd.canTriggerEvent = true;
                atEnd.timelinePos = 3800;
                atEnd.unityEvent.AddListener(getMemory.GoToNextScene);
            }
            else
            {
                text.gameObject.AddComponent<MemoryTextCrawl>();
            }
            return memory;
        }

        /// The arcade score screen: HighScoreScreen's texts; Interact goes on to the closing memory,
        /// Jump retries.
        public static void ScoreScreenArcade()
        {
            Boot();
            StartedOnItsOwn();
            LoadingScreen();
            var screen = Add<HighScoreScreen>("HighScoreScreen");
            screen.thumpEvent = new EventReference { Path = "event:/ui/score_thump" };
            screen.loadLevel = "ClosingMemory";
            foreach (string name in new[] { "Score", "No", "Info", "Grade", "AvgDelay", "SongTitle", "Difficulty", "Modifiers", "FullCombo" })
                Text<TextMeshProUGUI>(name, screen.transform);
        }

        /// The offset wizard's song: the rhythm stage playing a steady chart without a progression and
        /// without the player's offset, so its song end measures the raw average latency for the results.
        public static void OffsetWizard()
        {
            var progression = QuaroRaController.rhythmProgression;
            TrainStationRhythm();
            QuaroRaController.rhythmProgression = progression;
            var parser = Object.FindObjectOfType<Rhythm.BeatmapParser>();
            parser.loadFromQuaroRa = false;
            parser.beatmapPath = "EMPTY DIARY/Easy";
            parser.GetComponent<Rhythm.RhythmController>().ignorePlayerTimingOffset = true;
        }

        /// After the offset wizard's song: the recommended offset, adjusted by hand, then back to the menu.
        public static void OffsetWizardResults()
        {
            Boot();
            LoadingScreen();
            var wizard = Fill(Add<OffsetWizard>("OffsetWizard"));
            wizard.thumpEvent = new EventReference { Path = "event:/ui/score_thump" };
            wizard.loadLevel = QuaroRaController.mainMenuScene;
        }

        /// Demo kiosk: the player may leave an email with the score, or not.
        public static void DemoRecordHighScore()
        {
            Boot();
            LoadingScreen();
            Add<EventSystem>("EventSystem");
            var record = Fill(Add<RecordHighScore>("RecordHighScore"));
            record.submitButton.text = "SUBMIT";
            record.nothanksButton.text = "NO THANKS";
        }

        /// Demo kiosk: four presses taught one after another, then the demo's main menu.
        public static void DemoTutorial()
        {
            Boot();
            LoadingScreen();
            var tutorial = Add<Tutorial>("Tutorial");
            tutorial.gameObject.AddComponent<AudioSource>();
            var beat = Add<Animator>("BeatSprite", tutorial.transform);
            beat.gameObject.AddComponent<SpriteRenderer>();
            Text<TextMeshPro>("LeftAttack", tutorial.transform, "LEFT");
            Text<TextMeshPro>("RightAttack", tutorial.transform, "RIGHT");
            Text<TextMeshPro>("LeftAttack (1)", tutorial.transform, "TOP LEFT");
            Text<TextMeshPro>("RightAttack (1)", tutorial.transform, "TOP RIGHT");
        }

        /// Demo kiosk: thanks, then any button goes back to the main menu.
        public static void DemoCloseGame()
        {
            Boot();
            LoadingScreen();
            var close = Fill(Add<CloseGame>("CloseGame"));
            close.thankYouMessage.text = "THANK YOU FOR PLAYING";
            close.escapePrompt.text = "PRESS ANY BUTTON";
            close.escapePrompt.alpha = 0f;
        }

        /// Demo kiosk: a six-second screen, then the main menu.
        public static void DemoGoToTrain()
        {
            Boot();
            LoadingScreen();
            Add<GoToTrain>("GoToTrain");
        }
    }
}
