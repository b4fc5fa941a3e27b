// The rhythm battle stage "TrainStationRhythm" (the stage the BeatmapIndex names for PROPERRHYTHM): the
// RhythmController with its chart parser, the player and assist characters, the camera, note prefabs as
// templates under an inactive holder, score billboards, the set-piece controller, the HUD, the tutorial
// overlay, the game-over overlay, the pause menu and the scene's LevelManager. The same stage is the main menu's
// tutorial ("Tutorial") and the practice room's ("PracticeRoomRhythm").
using System;
using System.Collections.Generic;
using System.Reflection;
using FMODUnity;
using Rhythm;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class Scenes
{
    public const string RhythmStage = "TrainStationRhythm";

    static partial void RegisterRhythm()
    {
        StandIn.Host.RegisterScene(RhythmStage, () => TrainStationRhythm());
        // The stage of the main menu's first Play, which marks the tutorial played at its end.
        StandIn.Host.RegisterScene("Tutorial", () => TrainStationRhythm().setVariableWhenFinished = "played_tutorial");
        // The practice room's stage, which goes back to the room at the song's end.
        StandIn.Host.RegisterScene("PracticeRoomRhythm", () => TrainStationRhythm().loadLevelWhenFinished = "PracticeRoomWalkaround");
    }

    static RhythmController TrainStationRhythm()
    {
        Boot();
        // Started on its own (not through LevelManager.LoadBeatmap), the stage plays the tutorial chart
        // and returns to the main menu, as the difficulty picker's progression would.
        QuaroRaController.rhythmProgression ??= new DefaultProgression("PROPERRHYTHM/Tutorial", RhythmStage, QuaroRaController.mainMenuScene);
        LoadingScreen();

        var stage = new GameObject("Stage").transform;
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);

        // Camera rig: RhythmCamera on the rig, the main camera and its VHS effect below, a post volume.
        var rig = Add<RhythmCamera>("RhythmCamera", stage);
        rig.transform.localPosition = new Vector3(5.5f, 2f, -6f);
        var camera = Add<Camera>("Main Camera", rig.transform);
        camera.gameObject.tag = "MainCamera";
        camera.gameObject.AddComponent<VHS_Effect>();
        Add<PostProcessVolume>("PostProcessVolume", stage).profile.AddSettings<ChromaticAberration>();

        // The controller and its chart.
        var rhythmObject = new GameObject("Rhythm");
        rhythmObject.transform.SetParent(stage, false);
        var parser = rhythmObject.AddComponent<BeatmapParser>();
        parser.beatmapPath = "PROPERRHYTHM/Tutorial";
        parser.loadFromQuaroRa = true;
        var rhythm = rhythmObject.AddComponent<RhythmController>();
        rhythm.playOnStart = true;
        rhythm.countdownStick = Sound("event:/sfx/rhythm/countdown_stick");
        rhythm.hitSFX = Sound("event:/sfx/rhythm/hit");
        rhythm.hitAssistSFX = Sound("event:/sfx/rhythm/hit_assist");
        rhythm.missSFX = Sound("event:/sfx/rhythm/miss");
        rhythm.dodgeSFX = Sound("event:/sfx/rhythm/dodge");
        rhythm.holdSFX = Sound("event:/sfx/rhythm/hold");
        rhythm.fmodEvent = Sound("event:/music/song");

        var effect = Add<ParticleEffects>("HitEffect", prefabs.transform);
        var notes = ScriptableObject.CreateInstance<NotePrefabGroup>();
        notes.defaultNotePrefab = Note<DefaultNote>(prefabs, rhythm, effect);
        notes.freestyleNotePrefab = Note<FreestyleNote>(prefabs, rhythm, effect);
        notes.dodgeNotePrefab = Note<DodgeNote>(prefabs, rhythm, effect);
        notes.spamNotePrefab = Note<SpamNote>(prefabs, rhythm, effect);
        notes.doubleNotePrefab = Note<DoubleNote>(prefabs, rhythm, effect);
        notes.holdNotePrefab = Note<HoldNote>(prefabs, rhythm, effect);
        notes.lyricNotePrefab = Note<LyricNote>(prefabs, rhythm, effect);
        notes.setpieceNotePrefab = Note<SetpieceNote>(prefabs, rhythm, effect);
        rhythm.notePrefabGroups = new[] { notes };
        rhythm.measureBarPrefab = Add<MeasureBar>("MeasureBar", prefabs.transform);
        rhythm.measureBarPrefab.controller = rhythm;
        Fill(rhythm.measureBarPrefab);

        rhythm.topLeftScoreBillboard = Add<ScoreBillboard>("TopLeftScore", stage);
        rhythm.midLeftScoreBillboard = Add<ScoreBillboard>("MidLeftScore", stage);
        rhythm.lowLeftScoreBillboard = Add<ScoreBillboard>("LowLeftScore", stage);
        rhythm.topRightScoreBillboard = Add<ScoreBillboard>("TopRightScore", stage);
        rhythm.midRightScoreBillboard = Add<ScoreBillboard>("MidRightScore", stage);
        rhythm.lowRightScoreBillboard = Add<ScoreBillboard>("LowRightScore", stage);
        rhythm.upNextIndicatorLeft = Add<SpriteRenderer>("UpNextLeft", stage);
        rhythm.upNextIndicatorRight = Add<SpriteRenderer>("UpNextRight", stage);
        var fourByThree = new GameObject("FourByThree");
        fourByThree.AddComponent<Animator>();
        rhythm.fourByThree = fourByThree.AddComponent<ToggleFourByThree>();

        // Set pieces: the over-the-shoulder fight takes the setpiece notes.
        var ots = Add<OTSGameplay>("OTSGameplay", stage);
        ots.setpiece = Add<Setpiece>("Setpiece", ots.transform);
        Fill(ots);
        rhythm.setpieceController = ots;

        // The characters: Beat, and Quaver who assists the second button of a pair.
        var player = Add<RhythmPlayer>("Beat", stage);
        player.gameObject.AddComponent<RhythmPlayerInput>();
        Character(player.transform);
        player.landingEffect = effect.gameObject;
        player.dustCloud = Add<SpriteRenderer>("DustCloud", prefabs.transform).gameObject;
        var assist = Add<RhythmAssist>("Quaver", stage);
        assist.player = player;
        Character(assist.transform);

        // The HUD.
        var hud = Add<Canvas>("HUD").transform;
        var board = Add<BackgroundAccuracyDisplayboard>("AccuracyBoard", hud);
        board.controller = rhythm;
        board.fadeDelay = 1f;
        rhythm.backAccDisplay = Fill(board);
        rhythm.scoreDisplay = Add<TextMeshProUGUI>("Score", hud);
        rhythm.scoreDisplay.gameObject.AddComponent<RhythmScoreDisplay>();
        Add<TextMeshProUGUI>("Combo", hud).gameObject.AddComponent<RhythmComboDisplay>();
        Add<TextMeshProUGUI>("Accuracy", hud).gameObject.AddComponent<RhythmAccuracyDisplay>();
        Add<TextMeshProUGUI>("Countdown", hud).gameObject.AddComponent<RhythmCountdown>();
        var health = Add<RhythmHealthDisplay>("HealthDisplay", hud);
        health.lowHealthString = "LOW HEALTH";
        Fill(health);
        health.healthCounter.name = "Health";
        var gameOver = Add<GameOverOverlay>("GameOver", hud);
        gameOver.controller = rhythm;
        Fill(gameOver);

        var tutorial = Add<TutorialOverlay>("Tutorial", hud);
        tutorial.rhythm = rhythm;
        Fill(tutorial);
        tutorial.promptDisplay.gameObject.AddComponent<KeybindTextReplace>();   // the prompts name keys
        tutorial.defaultNoteTop = Prompt("Press [TOP] to hit the flying enemy");
        tutorial.defaultNoteLow = Prompt("Press [LOW] to hit the enemy on the ground");
        tutorial.twinNotes = Prompt("Press [TOP] and [LOW] together to hit both");
        tutorial.holdNoteTop = Prompt("Hold [TOP] until the end of the trail");
        tutorial.holdNoteLow = Prompt("Hold [LOW] until the end of the trail");
        tutorial.dodgeNoteTop = Prompt("Press [LOW] to duck under the attack");
        tutorial.dodgeNoteLow = Prompt("Press [TOP] to jump over the attack");
        tutorial.doubleNoteTopToLow1 = Prompt("Press [TOP] to knock the enemy down");
        tutorial.doubleNoteTopToLow2 = Prompt("Press [LOW] to finish it on the ground");
        tutorial.doubleNoteLowToTop1 = Prompt("Press [LOW] to knock the enemy up");
        tutorial.doubleNoteLowToTop2 = Prompt("Press [TOP] to finish it in the air");
        tutorial.freestyleNote = Prompt("Press either button on each beat of the chain");
        tutorial.spamNote = Prompt("Mash [LOW] until it breaks");
        tutorial.missingInfo = Prompt("");
        rhythm.commandObject = tutorial.gameObject;
        rhythm.commandReached.AddListener(rhythm.TutorialCommandReached);

        PauseMenu(hud);
        return rhythm;
    }

    /// The scene's LevelManager: on a canvas, with the transition animator beside it.
    static void PauseMenu(Transform hud)
    {
        var pause = Add<PauseMenu>("PauseMenu", hud);
        pause.spinAcceptEvent = Sound("event:/ui/pause_spin_accept");
        pause.spinBackEvent = Sound("event:/ui/pause_spin_back");
        pause.acceptEvent = Sound("event:/ui/menu_accept");
        pause.selectEvent = Sound("event:/ui/menu_select");
        var background = new GameObject("background");
        background.transform.SetParent(pause.transform, false);
        background.AddComponent<Animator>();
        pause.background = background.transform;
        pause.quitMenu = new GameObject("quitMenu").transform;
        pause.quitMenu.SetParent(pause.transform, false);
        pause.OptionsMenu = new GameObject("OptionsMenu").transform;
        pause.OptionsMenu.SetParent(pause.transform, false);
        Fill(pause);
        foreach (var (text, value) in new[] { (pause.resume, "RESUME"), (pause.options, "OPTIONS"), (pause.quit, "QUIT"),
            (pause.quitYes, "YES"), (pause.quitNo, "NO"), (pause.Vsync, "VSYNC"), (pause.FPScap, "FPS CAP"), (pause.Volume, "MUSIC VOLUME"),
            (pause.Fullscreen, "FULLSCREEN"), (pause.Resolution, "RESOLUTION"), (pause.MusicOffset, "MUSIC OFFSET") })
            text.text = value;
        foreach (Transform t in new[] { pause.quitYes.transform, pause.quitNo.transform }) t.SetParent(pause.quitMenu, false);
        foreach (TMP_Text t in new TMP_Text[] { pause.Vsync, pause.VsyncSelect, pause.FPScap, pause.FPSSelect, pause.Volume, pause.Fullscreen,
            pause.FullscreenSelect, pause.Resolution, pause.ResolutionSelect, pause.MusicOffset, pause.MusicOffsetSelect })
            t.transform.SetParent(pause.OptionsMenu, false);
        pause.VolumeSlider.transform.SetParent(pause.OptionsMenu, false);
        pause.VolumeSliderParent.transform.SetParent(pause.OptionsMenu, false);
        pause.quitMenu.gameObject.SetActive(false);
        pause.OptionsMenu.gameObject.SetActive(false);
    }

    /// A note prefab: the note with its sprites (the main sprite animated) and a hit effect.
    static T Note<T>(GameObject prefabs, RhythmController rhythm, ParticleEffects effect) where T : BaseNote
    {
        T note = Add<T>(typeof(T).Name, prefabs.transform);
        note.controller = rhythm;   // Init sets it again on each copy
        Fill(note);
        foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (f.FieldType == typeof(List<ParticleEffects>)) f.SetValue(note, new List<ParticleEffects> { effect });
            else if (f.Name == "sprite" && f.GetValue(note) is SpriteRenderer sprite && !sprite.GetComponent<Animator>())
                sprite.gameObject.AddComponent<Animator>();
        }
        return note;
    }

    /// A rhythm character's sprite, animated.
    static void Character(Transform character)
    {
        var sprite = Add<SpriteRenderer>("Sprite", character);
        sprite.gameObject.AddComponent<Animator>();
    }

    static TutorialInfo Prompt(string prompt) => new TutorialInfo { prompt = prompt };

    static EventReference Sound(string path) => new EventReference { Path = path };
}
