// Menus: the title screen ("Intro"), the white-label main menu ("C2_MainMenu", QuaroRaController.mainMenuScene) with
// its walkman song select and beatmap options, the story main menu ("DEMO_MainMenu", where the demo kiosk returns)
// the difficulty picker ("DEMO_LevelSelect") and the practice room the first Play's tutorial song ends in
// ("PracticeRoomWalkaround"). Each holds the loading screen (LevelManager) that carries a LevelManager.LoadLevel
// to the next scene.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using FMODUnity;
using StandIn;
using TMPro;
using UnityEngine;

public static partial class Scenes
{
    static partial void RegisterMenus()
    {
        Host.RegisterScene("Intro", Menus.Title);
        Host.RegisterScene(QuaroRaController.mainMenuScene, Menus.WhiteLabelMain);
        Host.RegisterScene("DEMO_MainMenu", Menus.StoryMain);
        Host.RegisterScene("DEMO_LevelSelect", Menus.DifficultyPicker);
        Host.RegisterScene("PracticeRoomWalkaround", PracticeRoom);
    }

    /// The practice room the tutorial song ends in: Beat on a floor between two spots, each a button on Interact
    /// once its dialogue is read: the jukebox plays the practice song at the difficulty picked ($songDifficulty),
    /// the door goes back to the main menu.
    static void PracticeRoom()
    {
        GameObject quaroRa = Boot();
        OverworldScene.Level("event:/music/menu", out Cinemachine.CinemachineVirtualCamera gameplayCam);
        Add<Canvas>("Overlay UI").tag = "OverlayUI";
        var prefabs = new GameObject("Prefabs").transform;
        prefabs.gameObject.SetActive(false);
        OverworldScene.Box("Floor", new Vector3(0f, -0.5f, 0f), new Vector3(12f, 1f, 12f));
        gameplayCam.Follow = OverworldScene.Character("Beat", Vector3.zero, true).transform;
        Add<Platformer.LevelSpawnPoints>("SpawnPoints").spawnpoints = new[] { new Platformer.Components.SpawnPoint { name = "Middle", virtualCamera = gameplayCam } };
        InteractIcon icon = InteractIconPrefab(prefabs);

        var song = Spot("Jukebox", new Vector3(2f, 0f, 0f), icon, prefabs).gameObject.AddComponent<GoToPracticeSong>();
        song.storage = quaroRa.GetComponent<DialogueVariableStorageController>();
        song.GetComponent<Yarn.Unity.DialogueRunner>().onDialogueComplete.AddListener(song.GoBaby);
        var menu = Spot("Door", new Vector3(-2f, 0f, 0f), icon, prefabs).gameObject.AddComponent<GoToMainMenu>();
        menu.GetComponent<Yarn.Unity.DialogueRunner>().onDialogueComplete.AddListener(menu.GoBaby);
    }

    /// A spot of the practice room: a speaker with its talk area, its node on a runner of its own.
    static Yarn.Unity.DialogueRunner Spot(string name, Vector3 position, InteractIcon icon, Transform prefabs)
    {
        DialogueSpeechBubbleView view = SpeechBubbles(name, prefabs);
        var runner = view.GetComponent<Yarn.Unity.DialogueRunner>();
        runner.yarnProject.sourceScripts = new[] { Resources.Load<TextAsset>("Dialogue/PracticeRoom") };
        Trigger("PracticeRoom_" + name, Speaker(name, position).transform, view, icon);
        return runner;
    }

    public static class Menus
    {
        static readonly string[] OffOn = { "OFF", "ON" };
        static readonly string[] ScrollSpeeds = Enumerable.Range(1, 10).Select(i => i.ToString()).ToArray();

        /// The title: the song preview starts after the intro video's 5 s; Interact goes on to the main menu.
        public static void Title()
        {
            Boot();
            LoadingScreen();
            Text("Prompt", null, "PRESS ENTER");
            Add<GoToIntro>("GoToIntro").songPreviewEvent = Sound("event:/music/song_preview");
        }

        /// The white-label main menu: QUIT / OPTIONS / PLAY on top, ARCADE / CIRCUIT behind PLAY, the walkman song
        /// select with the beatmap options under its closed case, and the circuit's scroll speed.
        public static void WhiteLabelMain()
        {
            Boot();
            LoadingScreen();
            GameObject root = Inactive("MainMenu", null);
            Transform t = root.transform;
            var circuitAr = Cycle(t, "CircuitScrollSpeed", ScrollSpeeds);   // started with the scene, before the menu hides it
            var menu = root.AddComponent<WhiteLabelMainMenu>();
            Common(menu, new[] { "QUIT", "OPTIONS", "PLAY" });
            menu.songs = new List<string> { "EMPTY DIARY", "PROPERRHYTHM", "Mirror", "FOREVER NOW", "Waiting", "Motherbound" };   // the story songs

            menu.isTournamentActive = true;
            menu.playLayerOptions = new UISelectionBase[] { Button(menu.playLayerParent, "ARCADE"), Button(menu.playLayerParent, "CIRCUIT") };
            menu.TourneyOption = menu.ConCircuitOption = (UISelectionButton)menu.playLayerOptions[1];
            menu.ConArcadeOption = (UISelectionButton)menu.playLayerOptions[0];
            menu.ConTutorialOption = menu.PlayOption;
            menu.ConLayerParent = Layer("ConLayer", t);
            menu.circuitBeatmaps = new[] { "PROPERRHYTHM/Easy", "EMPTY DIARY/Easy" };
            menu.circuitAr = circuitAr;
            menu.circuitArTitle = Text("CircuitScrollSpeedTitle", t, "SCROLL SPEED");

            root.AddComponent<BeatmapOptionsStorage>().beatmapOptionsMenu = menu.beatmapOptionsMenu;
            Fill(menu);
            root.SetActive(true);
        }

        /// The story main menu: QUIT / OPTIONS / PLAY / STORY; STORY picks the story difficulty and goes on to the
        /// saved scene and spawn; PLAY opens the walkman song select.
        public static void StoryMain()
        {
            Boot();
            LoadingScreen();
            GameObject root = Inactive("MainMenu", null);
            var menu = root.AddComponent<MainMenuController>();
            Transform t = root.transform;
            Common(menu, new[] { "QUIT", "OPTIONS", "PLAY", "STORY" });
            menu.songs = new List<string> { "EMPTY DIARY", "PROPERRHYTHM" };
            menu.TourneyOption = menu.PlayOption;

            menu.storyDifficultyLayerParent = Layer("StoryDifficultyLayer", t);
            menu.storyDifficulties = new[] { "Easy", "Normal", "Hard" };
            menu.storyDifficultyCycle = Cycle(menu.storyDifficultyLayerParent, "Difficulty", menu.storyDifficulties);
            menu.storyDifficultyLayerOptions = new UISelectionBase[] { Button(menu.storyDifficultyLayerParent, "START"), menu.storyDifficultyCycle };

            root.AddComponent<BeatmapOptionsStorage>().beatmapOptionsMenu = menu.beatmapOptionsMenu;
            Fill(menu);
            root.SetActive(true);
        }

        /// The demo's difficulty picker: one song, a row a difficulty; Interact plays the stage.
        public static void DifficultyPicker()
        {
            Boot();
            LoadingScreen();
            GameObject root = Inactive("DifficultyMenu", null);
            var picker = root.AddComponent<DifficultyMenuController>();
            Sounds(picker);
            picker.songName = "PROPERRHYTHM";
            picker.difficulties = new[] { "Tutorial", "Easy" };
            picker.stageScene = "TrainStationRhythm";
            picker.finishScene = "DEMO_RecordHighScore";
            picker.columns = new List<UIColumn> { new UIColumn { rows = picker.difficulties.Select(d => (UISelectionBase)Button(root.transform, d.ToUpperInvariant())).ToList() } };
            root.SetActive(true);
        }

        /// The loading screen a scene holds: the LevelManager with its transition animator on a canvas.
        /// What both main menus hold under the same names: the layers and their options, the walkman, the beatmap
        /// options, the options panel, the music and sounds.
        static void Common(MonoBehaviour menu, string[] topOptions)
        {
            Transform t = menu.transform;
            Set(menu, "TitleParent", Layer("Title", t));
            var top = Layer("TopLayer", t);
            Set(menu, "TopLayerParent", top);
            var topButtons = topOptions.Select(o => Button(top, o)).ToList();
            Set(menu, "TopLayerOptions", topButtons.Cast<UISelectionBase>().ToList());
            Set(menu, "PlayOption", topButtons[2]);
            Set(menu, "playLayerParent", Layer("PlayLayer", t));
            var quit = Layer("QuitLayer", t);
            Set(menu, "QuitLayerParent", quit);
            Set(menu, "QuitLayerOptions", new List<UISelectionBase> { Button(quit, "YES"), Button(quit, "NO") });

            var walkman = Add<Animator>("Walkman", t);
            walkman.gameObject.AddComponent<AnimatorExitTransitions>().next = new Dictionary<string, string>
            {
                ["WalkmanTransitionToLevelSelectA"] = "WalkmanLevelSelectA", ["WalkmanTransitionToLevelSelectB"] = "WalkmanLevelSelectB",
                ["WalkmanOpenCaseA"] = "WalkmanLevelSelectA", ["WalkmanOpenCaseB"] = "WalkmanLevelSelectB",
                ["WalkmanTransitionToRestingA"] = "WalkmanRestingA", ["WalkmanTransitionToRestingB"] = "WalkmanRestingB",
            };
            Set(menu, "Walkman", walkman);
            Set(menu, "beatmapOptionsMenu", BeatmapOptions(t));
            Set(menu, "optionsMenu", OptionsMenu(t));   // the menu's Start hides it until OPTIONS

            Sounds(menu);
            Set(menu, "menuMusicEvent", Sound("event:/music/menu"));
            Set(menu, "songPreviewEvent", Sound("event:/music/song_preview"));
            Set(menu, "menuTrainLoopEvent", Sound("event:/music/menu_train"));
        }

        /// The beatmap options under the walkman's closed case (hidden until then): assist, song speed, scroll
        /// speed, no-fail, one column.
        static BeatmapOptionsMenu BeatmapOptions(Transform parent)
        {
            GameObject go = Inactive("BeatmapOptions", parent);
            var options = go.AddComponent<BeatmapOptionsMenu>();
            Sounds(options);
            options.navigator = Add<UINavigator>("Navigator", go.transform);
            Transform nav = options.navigator.transform;
            options.navigator.columns = new List<UIColumn> { new UIColumn { rows = new List<UISelectionBase>
            {
                (options.assist = Cycle(nav, "ASSIST", OffOn)),
                (options.speed = Cycle(nav, "SONG SPEED", "NORMAL", "SLOW", "FAST")),
                (options.ar = Cycle(nav, "SCROLL SPEED", ScrollSpeeds)),
                (options.noFail = Cycle(nav, "NO FAIL", OffOn)),
            } } };
            return options;
        }

        static GameObject Inactive(string name, Transform parent)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            go.SetActive(false);
            return go;
        }

        static Transform Layer(string name, Transform parent)
        {
            var layer = new GameObject(name).transform;
            layer.SetParent(parent, false);
            return layer;
        }

        static T Element<T>(Transform parent, string name) where T : UISelectionBase
        {
            var element = new GameObject(name, typeof(RectTransform)).AddComponent<T>();
            element.transform.SetParent(parent, false);
            element.selectSize = Vector3.one * 1.1f;
            Sounds(element);
            return element;
        }

        static UISelectionButton Button(Transform parent, string label)
        {
            var button = Element<UISelectionButton>(parent, label);
            button.setting = Text("Button", button.transform, label);
            return button;
        }

        static UISelectionCycle Cycle(Transform parent, string label, params string[] options)
        {
            var cycle = Element<UISelectionCycle>(parent, label);
            cycle.setting = Text(label, cycle.transform, "");
            cycle.options = options.ToList();
            return cycle;
        }

        static void Set(object target, string field, object value) => target.GetType().GetField(field).SetValue(target, value);
    }
}

/// The walkman's animator controller, as the scene's controller asset holds it: when a clip that leads on ends, the
/// state it leads to plays (the Animator stand-in has no state machine of its own).
public class AnimatorExitTransitions : MonoBehaviour
{
    public Dictionary<string, string> next = new Dictionary<string, string>();

    Animator animator;

    void Awake() => animator = GetComponent<Animator>();

    void LateUpdate()
    {
        AnimatorClipInfo[] clips = animator.GetCurrentAnimatorClipInfo(0);
        if (clips.Length > 0 && animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f && next.TryGetValue(clips[0].clip.name, out string state))
            animator.Play(state);
    }
}
