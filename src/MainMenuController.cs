/*
 * Runs the main menu as a per-frame state machine: Update dispatches on menuState to one handler
 * per screen, and each handler reads Rewired input, slides menu layers toward onscreen or
 * offscreen positions and switches Cinemachine cameras through ChooseCamera. The shared
 * selectionInc counter is rebuilt for the next screen on most transitions, and its value both
 * indexes that screen's option list and picks the switch case. Level select follows the Walkman
 * animator: GetLevelSelectState turns the current clip name into lvlselectState, and LevelSelect
 * then writes cassette labels, changes song or difficulty, reparses the beatmap and keeps one FMOD
 * preview instance running. Start builds the counters, the difficulty list and the first parsed
 * beatmap that every handler reads.
 */
using Cinemachine;
using FMOD.Studio;
using FMODUnity;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using DG.Tweening;
using Rewired;
using Rhythm;
using System.Linq;

public class MainMenuController : MonoBehaviour
{

    /// <summary>
    /// ChooseCamera resets every virtual camera here to priority 10, so a camera added to this
    /// group must also be added there, or it can stay at 15 when another camera is chosen.
    /// </summary>
    [Header("Cinemachine cameras")]
    public CinemachineVirtualCamera defaultCam;
    public CinemachineVirtualCamera storyDifficultyCam;
    public CinemachineVirtualCamera levelSelectCam;
    public CinemachineVirtualCamera playCam;
    public CinemachineVirtualCamera beatmapOptionsCam;
    public CinemachineVirtualCamera optionsCam;
    public CinemachineVirtualCamera tournamentOptionsCamera;
    public CinemachineImpulseSource impulseSource;

    [Header("Options menu")]
    public WhiteLabelOptionsMenu optionsMenu;

    [Header("Beatmap modifiers menu")]
    public BeatmapOptionsMenu beatmapOptionsMenu;

    [Header("Cassette player")]
    public Animator Walkman;
    /// <summary>
    /// Side A and side B each have their own labels, and LevelSelect writes only the set for the
    /// side that walkmanSideA selects.
    /// </summary>
    public TextMeshPro SongNameA;
    public TextMeshPro DifficultyNameA;
    public TextMeshPro HighScoreA;
    public TextMeshPro SongNameB;
    public TextMeshPro DifficultyNameB;
    public TextMeshPro HighScoreB;


    [Header("Cassette player")]
    public Transform TitleParent;
    /// <summary>
    /// Captured in Start. The offscreen copy keeps the same x and z but sits at local y -3, and
    /// Update eases the title from there toward this position.
    /// </summary>
    private Vector3 TitleLocation;

    private Vector3 TitleLocationOffscreen;
    private Vector3 TitleVel;


    [Header("Circuit cassettes")]
    public Animator Cassettes;

    [Header("Top menu")]
    public List<UISelectionBase> TopLayerOptions;
    public List<Transform> TopLayerTooltips;
    public UISelectionButton PlayOption;
    public UISelectionButton TourneyOption;
    public List<Transform> TourneyEnable;
    public TextMeshPro TourneyHighScore;
    public Transform TopLayerParent;

    [Header("Play menu")]
    public bool isTournamentActive;
    public UISelectionBase[] playLayerOptions;
    public Transform playLayerParent;
    private Player rewired;

    [Header("Difficulty menu")]
    public UISelectionCycle storyDifficultyCycle = null;
    public UISelectionBase[] storyDifficultyLayerOptions;
    public Transform storyDifficultyLayerParent;
    /// <summary>
    /// The story difficulty cycle shows the position of FileStorage.variables.difficulty in this
    /// array and writes entries from it back there.
    /// </summary>
    public string[] storyDifficulties;

    [Header("Confirm quit menu")]
    public List<UISelectionBase> QuitLayerOptions;
    public Transform QuitLayerParent;

    [Header("Music")]
    public EventReference menuMusicEvent;
    public EventReference songPreviewEvent;
    public EventReference menuTrainLoopEvent;

    [Header("Sound effects")]
    public EventReference menuAcceptEvent;
    public EventReference menuBackEvent;
    public EventReference menuOptionToggleEvent;
    public EventReference menuSelectEvent;

    [Header("Selectable songs")]
    public List<string> songs = new List<string>() { "EMPTY DIARY", "PROPERRHYTHM", "Mirror", "FOREVER NOW", "FOREVER WHEN", "Waiting" };


    /// <summary>
    /// Each layer keeps its onscreen position from Start, an offscreen copy at y -3, and a
    /// SmoothDamp velocity that must persist between frames for the easing to stay smooth.
    /// </summary>
    private Vector3 TopLayerLocation;
    private Vector3 TopLayerLocationOffscreen;
    private Vector3 TopLayerVel;

    private Vector3 ConLayerLocation;
    private Vector3 ConLayerLocationOffscreen;
    private Vector3 ConLayerVel;

    private Vector3 PlayOptionPosition;

    private Vector3 QuitLayerLocation;
    private Vector3 QuitLayerLocationOffscreen;
    private Vector3 QuitLayerVel;

    private Vector3 playLayerLocation;
    private Vector3 playLayerLocationOffscreen;
    private Vector3 playLayerVelocity;

    /// <summary>
    /// Says which cassette side faces out. It picks the A or B label set and the A or B clip names,
    /// and every flip toggles it.
    /// </summary>
    private bool walkmanSideA = true;
    /// <summary>
    /// Cleared by GetLevelSelectState during the first half of a switch clip, so the labels keep
    /// showing the previous song until the clip's midpoint, then set again.
    /// </summary>
    private bool updateText = true;
    /// <summary>
    /// Asks the end of the next LevelSelect call to reparse selectedBeatmapPath.
    /// </summary>
    private bool reload;
    private bool playing;   // Set if audio is currently playing
    /// <summary>
    /// Set when options are opened from the closed cassette, so that leaving options returns to
    /// level select instead of the top menu.
    /// </summary>
    private bool optionFromCassette;

    private BeatmapIndex beatmapIndex;
    private BeatmapInfo beatmapInfo;
    private Beatmap beatmap;
    private string songName;    // Represents the filename

    /// <summary>
    /// Each WrapCounter is used directly as an index here, so these work only after Start has set
    /// songsInc, difficulties and diffInc. For example, song Mirror with a difficulty named Easy
    /// gives the path Mirror/Easy.
    /// </summary>
    private string selectedSong { get { return songs[songsInc]; } }
    private string selectedDifficulty { get { return difficulties[diffInc]; } }
    private string selectedBeatmapPath { get { return selectedSong + "/" + selectedDifficulty; } }

    void Awake()
    {
        // The getter returns the saved difficulty's index in storyDifficulties, or -1 when that
        // difficulty is not in the array. The setter writes the chosen entry back, so the cycle's
        // value lives only in FileStorage.
        storyDifficultyCycle.GetValue = () =>
        {
            return Array.FindIndex(storyDifficulties, v => v == FileStorage.variables.difficulty);
        };
        storyDifficultyCycle.SetValue = (value) =>
        {
            FileStorage.variables.difficulty = storyDifficulties[value];
        };
    }

    /// <summary>
    /// These getter and setter pairs let DOTween.To fade each FMOD instance. Because the getter
    /// reads getVolume, each fade starts from wherever an earlier fade left the volume.
    /// </summary>
    private float GetMenuMusicVolume()
    {
        menuMusicInstance.getVolume(out float volume);
        return volume;
    }

    private void SetMenuMusicVolume(float volume)
    {
        menuMusicInstance.setVolume(volume);
    }

    private float GetSongPreviewVolume()
    {
        songPreviewInstance.getVolume(out float volume);
        return volume;
    }

    private void SetSongPreviewVolume(float volume)
    {
        songPreviewInstance.setVolume(volume);
    }

    private float GetTrainLoopVolume()
    {
        menuTrainLoopInstance.getVolume(out float volume);
        return volume;
    }

    private void SetTrainLoopVolume(float volume)
    {
        menuTrainLoopInstance.setVolume(volume);
    }


    /// <summary>
    /// Created in Start and PlaySongPreview. The Stop methods check isValid before they stop and
    /// release these instances.
    /// </summary>
    private EventInstance menuMusicInstance;
    private EventInstance menuTrainLoopInstance;
    private EventInstance songPreviewInstance;

    /// <summary>
    /// Holds the difficulties of the selected song and is rebuilt whenever the song changes.
    /// diffInc indexes into it.
    /// </summary>
    private List<string> difficulties;

    /// <summary>
    /// Every screen shares this counter. A transition replaces it with a counter sized to the new
    /// screen and given a starting index; for example, new WrapCounter(2, 1) opens the quit prompt
    /// on its second option.
    /// </summary>
    private WrapCounter selectionInc;

    private WrapCounter songsInc;
    private WrapCounter diffInc;

    [HideInInspector] public MenuState menuState = MenuState.DEFAULT;

    /// <summary>
    /// Recomputed from the Walkman animator on every level-select frame, and also read by
    /// CameraBlendFinished.
    /// </summary>
    private LevelSelectState lvlselectState = LevelSelectState.DEACTIVATED;
    private enum LevelSelectState
    {
        TRANSITION, ACTIVE, PLAY, DEACTIVATED
    }


    /// <summary>
    /// Starts the menu music and the train loop, puts every layer offscreen so it slides in, and
    /// highlights the story entry (index 3). After an arcade run it enters level select directly
    /// and restores the song and difficulty last played, using index 0 for either one when it is
    /// not found. Without arcade progression, both start at 0.
    /// </summary>
    void Start()
    {
        optionsMenu.gameObject.SetActive(false);
        menuMusicInstance = RuntimeManager.CreateInstance(menuMusicEvent);
        menuMusicInstance.start();
        menuTrainLoopInstance = RuntimeManager.CreateInstance(menuTrainLoopEvent);
        menuTrainLoopInstance.start();
        rewired = ReInput.players.GetPlayer(0);
        QuaroRaController.SetTimeScale(1, 0);
        foreach (Transform t in TourneyEnable)
            t.gameObject.SetActive(false);

        TitleLocation = TitleParent.localPosition;
        TitleLocationOffscreen = new Vector3(TitleLocation.x, -3, TitleLocation.z);
        TitleParent.localPosition = TitleLocationOffscreen;

        TopLayerLocation = TopLayerParent.localPosition;
        TopLayerLocationOffscreen = new Vector3(TopLayerLocation.x, -3, TopLayerLocation.z);
        TopLayerParent.localPosition = TopLayerLocationOffscreen;

        QuitLayerLocation = QuitLayerParent.localPosition;
        QuitLayerLocationOffscreen = new Vector3(QuitLayerLocation.x, -3, QuitLayerLocation.z);
        QuitLayerParent.localPosition = QuitLayerLocationOffscreen;

        playLayerLocation = playLayerParent.localPosition;
        playLayerLocationOffscreen = new Vector3(playLayerLocation.x, -3, playLayerLocation.z);
        playLayerParent.localPosition = playLayerLocationOffscreen;

        selectionInc = new WrapCounter(TopLayerOptions.Count, 3);

        // Returning from an arcade run skips the top menu. The camera, state, fades and Walkman
        // clip here match what choosing Play does in MenuDefaultUpdate.
        if (QuaroRaController.returnFromArcade)
        {
            QuaroRaController.returnFromArcade = false;
            ChooseCamera(levelSelectCam);
            menuState = MenuState.LEVELSELECT;
            // DOTween.To tweens from the current volume: the menu music fades to silence and the
            // train loop to 0.1, each over one second.
            DOTween.To(GetMenuMusicVolume, SetMenuMusicVolume, 0f, 1f);
            DOTween.To(GetTrainLoopVolume, SetTrainLoopVolume, 0.1f, 1f);
            string s = (walkmanSideA) ? "WalkmanTransitionToLevelSelectA" : "WalkmanTransitionToLevelSelectB";
            Walkman.Play(s);
        }

        UpdateTopLevelTooltips();

        beatmapIndex = BeatmapIndex.defaultIndex;
        Debug.Log(beatmapIndex.SongNames.ToString());

        int songIndex = 0, difficultyIndex = 0;

        // Only arcade progression carries a song and difficulty to restore. Any other progression
        // type gives null here, and the first song and difficulty are used.
        var arcadeProgression = QuaroRaController.rhythmProgression as ArcadeProgression;
        if (arcadeProgression != null)
        {
            songIndex = songs.IndexOf(arcadeProgression.songName);
            if (songIndex == -1)
                songIndex = 0; //it's -1 if not found, we boot to first song

            songsInc = new WrapCounter(songs.Count, songIndex);

            // This must come after songsInc is built, because selectedSong reads songs[songsInc].
            // For example, a progression naming Mirror gives songIndex 2 and that song's
            // difficulty list.
            difficulties = new List<string>(beatmapIndex.DifficultiesBySong(selectedSong));
            difficultyIndex = difficulties.IndexOf(arcadeProgression.difficulty);
            if (difficultyIndex == -1)
                difficultyIndex = 0;
            diffInc = new WrapCounter(difficulties.Count, difficultyIndex);
        }
        else
        {
            songsInc = new WrapCounter(songs.Count, songIndex);

            difficulties = new List<string>(beatmapIndex.DifficultiesBySong(selectedSong));
            diffInc = new WrapCounter(difficulties.Count, difficultyIndex);
        }

        // Fills beatmapInfo, beatmap and songName now, so the first LevelSelect frame already has
        // labels and a preview file without waiting for reload.
        BeatmapParser.ParseBeatmap(beatmapIndex, selectedBeatmapPath, out beatmapInfo, out beatmap, out songName);
        reload = false;
    }

    private void OnEnable()
    {
        // Paired with the removal in OnDisable, so a disabled menu stops reacting to camera
        // blends. OnDisable also stops all three FMOD instances.
        GetCinemachineBlendState.onCameraBlendFinished += CameraBlendFinished;
    }

    private void OnDisable()
    {
        GetCinemachineBlendState.onCameraBlendFinished -= CameraBlendFinished;
        StopSongPreview();
        StopMenuMusic();
        StopTrainLoop();
    }

    void Update()
    {
        // Reset on every frame while the menu runs. In this code, only starting a beatmap from
        // LevelSelect sets it to true, and that happens just before loading.
        QuaroRaController.canPause = false;

        // The title eases from its offscreen start toward its resting place in every state, using
        // the persistent TitleVel.
        TitleParent.localPosition = Vector3.SmoothDamp(TitleParent.localPosition, TitleLocation, ref TitleVel, 0.2f);

        // The menu music is unpaused on every frame, whatever the state.
        menuMusicInstance.setPaused(false);
        switch (menuState)
        {
            case MenuState.DEFAULT:
                MenuDefaultUpdate();
                break;

            case MenuState.STORYDIFFICULTY:
                MenuStoryDifficultyUpdate();
                break;

            case MenuState.LEVELSELECT:
                MenuLevelSelectUpdate();
                break;

            case MenuState.OPTIONS:
                MenuOptionsUpdate();
                break;

            case MenuState.QUIT:
                MenuQuitUpdate();
                break;
            case MenuState.MODES:
                MenuPlayModesUpdate();
                break;
        }
    }



    /// <summary>
    /// Shows the top layer and hides the quit and play-mode layers, moves the highlight left or
    /// right, and acts on Interact for the highlighted entry. The quit, modes and story paths
    /// rebuild selectionInc for their screens; the options path and the direct level-select path
    /// leave it unchanged.
    /// </summary>
    private void MenuDefaultUpdate()
    {
        TopLayerParent.localPosition = Vector3.SmoothDamp(TopLayerParent.localPosition, TopLayerLocation, ref TopLayerVel, 0.25f);
        QuitLayerParent.localPosition = Vector3.SmoothDamp(QuitLayerParent.localPosition, QuitLayerLocationOffscreen, ref QuitLayerVel, 0.25f);
        playLayerParent.localPosition = Vector3.SmoothDamp(playLayerParent.localPosition, playLayerLocationOffscreen, ref playLayerVelocity, 0.25f);

        if (rewired.GetButtonDown("Horizontal") || rewired.GetButtonDown("Interact Right"))
        {
            // The select sound and the tooltip refresh happen only when Changed() reports that the
            // selection actually moved.
            if (selectionInc.Incr().Changed())
            {
                RuntimeManager.PlayOneShot(menuSelectEvent);
                UpdateTopLevelTooltips();
            }
        }
        if (rewired.GetNegativeButtonDown("Horizontal") || rewired.GetButtonDown("Interact Left"))
        {
            if (selectionInc.Decr().Changed())
            {
                RuntimeManager.PlayOneShot(menuSelectEvent);
                UpdateTopLevelTooltips();
            }
        }

        // Selected() is called on every frame for the highlighted entry, and the counter's value
        // also chooses the case below.
        TopLayerOptions[selectionInc].Selected();
        switch (selectionInc)
        {
            case 0:
                if (rewired.GetButtonDown("Interact"))
                {
                    ChooseCamera(defaultCam);
                    menuState = MenuState.QUIT;
                    // Opens the prompt on index 1, which MenuQuitUpdate treats as going back, so
                    // the quit option is not the one highlighted first.
                    selectionInc = new WrapCounter(2, 1);
                    RuntimeManager.PlayOneShot(menuAcceptEvent);
                }
                break;

            case 1:
                if (rewired.GetButtonDown("Interact"))
                {
                    ChooseCamera(optionsCam);
                    menuState = MenuState.OPTIONS;
                    RuntimeManager.PlayOneShot(menuAcceptEvent);
                }
                break;

            case 2:
                if (rewired.GetButtonDown("Interact"))
                {
                    if (isTournamentActive)
                    {
                        menuState = MenuState.MODES;
                        // The mode screen has two entries: index 0 leads to level select and index
                        // 1 to tournament.
                        selectionInc = new WrapCounter(2);
                    }
                    else
                    {
                        ChooseCamera(levelSelectCam);
                        menuState = MenuState.LEVELSELECT;
                        DOTween.To(GetMenuMusicVolume, SetMenuMusicVolume, 0f, 1f);
                        DOTween.To(GetTrainLoopVolume, SetTrainLoopVolume, 0.1f, 1f);
                        string s = (walkmanSideA) ? "WalkmanTransitionToLevelSelectA" : "WalkmanTransitionToLevelSelectB";
                        Walkman.Play(s);
                    }
                    RuntimeManager.PlayOneShot(menuAcceptEvent);
                }
                break;

            case 3:
                if (rewired.GetButtonDown("Interact"))
                {
                    RuntimeManager.PlayOneShot(menuAcceptEvent);
                    ChooseCamera(storyDifficultyCam);
                    menuState = MenuState.STORYDIFFICULTY;
                    // The story screen has two rows, and row 0 starts the saved story position.
                    selectionInc = new WrapCounter(2);
                }
                break;
        }
    }

    /// <summary>
    /// While the difficulty cycle has focus, it owns input and this only keeps its row highlighted.
    /// Otherwise vertical input moves between rows, with the negative direction stepping forward.
    /// Interact on row 0 loads the scene and spawn saved in FileStorage, and Cancel or Back returns
    /// to the top menu with story highlighted again.
    /// </summary>
    private void MenuStoryDifficultyUpdate()
    {
        if (storyDifficultyCycle.IsFocused())
        {
            storyDifficultyLayerOptions[selectionInc].Selected();
            return;
        }

        if (rewired.GetNegativeButtonDown("Vertical"))
        {
            if (selectionInc.Incr().Changed())
            {
                RuntimeManager.PlayOneShot(menuSelectEvent);
            }
        }
        if (rewired.GetButtonDown("Vertical"))
        {
            if (selectionInc.Decr().Changed())
            {
                RuntimeManager.PlayOneShot(menuSelectEvent);
            }
        }

        storyDifficultyLayerOptions[selectionInc].Selected();
        switch (selectionInc)
        {
            case 0:
                if (rewired.GetButtonDown("Interact"))
                {
                    string sceneName = FileStorage.variables.currentScene;
                    int spawnID = FileStorage.variables.currentSpawn;
                    LevelManager.LoadLevelStory(sceneName, spawnID);
                    RuntimeManager.PlayOneShot(menuAcceptEvent);
                }
                break;
            case 1:
                break;
        }

        if (rewired.GetButtonDown("Cancel") || rewired.GetButtonDown("Back"))
        {
            RuntimeManager.PlayOneShot(menuBackEvent);
            ChooseCamera(defaultCam);
            menuState = MenuState.DEFAULT;
            selectionInc = new WrapCounter(TopLayerOptions.Count, 3);
        }
    }

    /// <summary>
    /// Shows only the tooltip whose index equals the current top-layer selection. Null slots are
    /// skipped, and the loop runs over the tooltip count, so the list may hold gaps or fewer
    /// entries than there are options.
    /// </summary>
    private void UpdateTopLevelTooltips()
    {
        for (int i = 0; i < TopLayerTooltips.Count; i++)
        {
            if (TopLayerTooltips[i] == null)
                continue;

            bool shouldOpen = (selectionInc == i);
            TopLayerTooltips[i].gameObject.SetActive(shouldOpen);
        }
    }

    /// <summary>
    /// Slides the play-mode layer in and the others out, moves between the two modes, and backs out
    /// to the top menu with Play (index 2) highlighted. The level-select entry matches the
    /// non-tournament Play path. The tournament entry resets assist, song speed and no-fail to 0,
    /// reveals the TourneyEnable objects and plays the cassette pickup while menuState stays MODES.
    /// </summary>
    private void MenuPlayModesUpdate()
    {
        TopLayerParent.localPosition = Vector3.SmoothDamp(TopLayerParent.localPosition, TopLayerLocationOffscreen, ref TopLayerVel, 0.25f);
        QuitLayerParent.localPosition = Vector3.SmoothDamp(QuitLayerParent.localPosition, QuitLayerLocationOffscreen, ref QuitLayerVel, 0.25f);
        playLayerParent.localPosition = Vector3.SmoothDamp(playLayerParent.localPosition, playLayerLocation, ref playLayerVelocity, 0.25f);


        playLayerOptions[selectionInc].Selected();

        if (rewired.GetButtonDown("Horizontal") || rewired.GetButtonDown("Interact Right"))
        {
            if (selectionInc.Incr().Changed())
            {
                RuntimeManager.PlayOneShot(menuSelectEvent);
            }
        }

        if (rewired.GetNegativeButtonDown("Horizontal") || rewired.GetButtonDown("Interact Left"))
        {
            if (selectionInc.Decr().Changed())
            {
                RuntimeManager.PlayOneShot(menuSelectEvent);
            }
        }

        if (rewired.GetButtonDown("Cancel") || rewired.GetButtonDown("Back"))
        {
            ChooseCamera(defaultCam);

            menuState = MenuState.DEFAULT;
            selectionInc = new WrapCounter(TopLayerOptions.Count, 2);
            RuntimeManager.PlayOneShot(menuBackEvent);
        }
        switch (selectionInc)
        {
            case 0:
                if (rewired.GetButtonDown("Interact"))
                {
                    ChooseCamera(levelSelectCam);
                    menuState = MenuState.LEVELSELECT;
                    DOTween.To(GetMenuMusicVolume, SetMenuMusicVolume, 0f, 1f);
                    DOTween.To(GetTrainLoopVolume, SetTrainLoopVolume, 0.1f, 1f);
                    string s = (walkmanSideA) ? "WalkmanTransitionToLevelSelectA" : "WalkmanTransitionToLevelSelectB";
                    Walkman.Play(s);
                }
                break;

            case 1:
                if (rewired.GetButtonDown("Interact"))
                {
                    ChooseCamera(tournamentOptionsCamera);
                    QuaroRaController.SetAssistMode(0);
                    QuaroRaController.SetSongSpeed(0);
                    QuaroRaController.SetNoFail(0);
                    foreach (Transform t in TourneyEnable)
                        t.gameObject.SetActive(true);
                    DOTween.To(GetMenuMusicVolume, SetMenuMusicVolume, 0f, 1f);
                    DOTween.To(GetTrainLoopVolume, SetTrainLoopVolume, 0.1f, 1f);
                    Cassettes.Play("CircuitCassettesPickup");
                    RuntimeManager.PlayOneShot(menuAcceptEvent);
                }
                break;
        }

    }
    /// <summary>
    /// Slides the quit layer in and the others out. Interact on index 0 quits the application.
    /// Interact on index 1, like Cancel or Back, returns to the top menu with a counter built from
    /// the option count alone.
    /// </summary>
    private void MenuQuitUpdate()
    {
        TopLayerParent.localPosition = Vector3.SmoothDamp(TopLayerParent.localPosition, TopLayerLocationOffscreen, ref TopLayerVel, 0.25f);
        playLayerParent.localPosition = Vector3.SmoothDamp(playLayerParent.localPosition, playLayerLocationOffscreen, ref playLayerVelocity, 0.25f);
        QuitLayerParent.localPosition = Vector3.SmoothDamp(QuitLayerParent.localPosition, QuitLayerLocation, ref QuitLayerVel, 0.25f);


        QuitLayerOptions[selectionInc].Selected();

        if (rewired.GetButtonDown("Horizontal") || rewired.GetButtonDown("Interact Right"))
        {
            if (selectionInc.Incr().Changed())
            {
                RuntimeManager.PlayOneShot(menuSelectEvent);
            }
        }

        if (rewired.GetNegativeButtonDown("Horizontal") || rewired.GetButtonDown("Interact Left"))
        {
            if (selectionInc.Decr().Changed())
            {
                RuntimeManager.PlayOneShot(menuSelectEvent);
            }
        }

        if (rewired.GetButtonDown("Cancel") || rewired.GetButtonDown("Back"))
        {
            ChooseCamera(defaultCam);

            menuState = MenuState.DEFAULT;
            selectionInc = new WrapCounter(TopLayerOptions.Count);
            RuntimeManager.PlayOneShot(menuBackEvent);
        }
        switch (selectionInc)
        {
            case 0:
                if (rewired.GetButtonDown("Interact"))
                {
                    Application.Quit();
                }
                break;

            case 1:
                if (rewired.GetButtonDown("Interact"))
                {
                    ChooseCamera(defaultCam);

                    menuState = MenuState.DEFAULT;
                    selectionInc = new WrapCounter(TopLayerOptions.Count);
                    RuntimeManager.PlayOneShot(menuBackEvent);
                }
                break;
        }
    }


    /// <summary>
    /// The options object is enabled lazily on the first frame in this state. Cancel or Back leaves
    /// only while optionsMenu.inControls is false, and the menu's returnToMain flag is consumed
    /// here. On leaving, optionFromCassette decides between going back to level select, which
    /// repeats the Play path's fades and Walkman clip, and going to the default camera; after that
    /// the menu is hidden and PlayerPrefs saved.
    /// </summary>
    private void MenuOptionsUpdate()
    {
        if (!optionsMenu.gameObject.activeSelf)
            optionsMenu.gameObject.SetActive(true);

        if ((rewired.GetButtonDown("Cancel") || rewired.GetButtonDown("Back")) && !optionsMenu.inControls)
        {
            menuState = MenuState.DEFAULT;
        }
        else if (optionsMenu.returnToMain)
        {
            menuState = MenuState.DEFAULT;
            optionsMenu.returnToMain = false;
        }

        if (menuState == MenuState.DEFAULT)
        {
            if (optionFromCassette)
            {
                optionFromCassette = false;
                ChooseCamera(levelSelectCam);
                menuState = MenuState.LEVELSELECT;
                DOTween.To(GetMenuMusicVolume, SetMenuMusicVolume, 0f, 1f);
                DOTween.To(GetTrainLoopVolume, SetTrainLoopVolume, 0.1f, 1f);
                string s = (walkmanSideA) ? "WalkmanTransitionToLevelSelectA" : "WalkmanTransitionToLevelSelectB";
                Walkman.Play(s);
            }
            else
                ChooseCamera(defaultCam);
            RuntimeManager.PlayOneShot(menuBackEvent);
            optionsMenu.gameObject.SetActive(false);

            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Maps the clip on animator layer 0 to a level-select state by checking names in order, so the
    /// first match wins; for example, WalkmanTransitionToRestingA contains WalkmanTransitionTo and
    /// counts as TRANSITION even though it also contains Resting. Flip and switch clips count as
    /// TRANSITION before their midpoint (normalizedTime below 0.5) and ACTIVE after it, so input
    /// waits for half the clip. Any clip that matches nothing counts as ACTIVE.
    /// </summary>
    private void GetLevelSelectState()
    {

        // Indexing [0] requires a clip to be playing on layer 0.
        AnimatorClipInfo currentAnimationClip = Walkman.GetCurrentAnimatorClipInfo(0)[0];
        AnimatorStateInfo currentAnimationInfo = Walkman.GetCurrentAnimatorStateInfo(0);
        if (currentAnimationClip.clip.name.Contains("WalkmanTransitionTo"))
        {
            lvlselectState = LevelSelectState.TRANSITION;
        }
        else if (currentAnimationClip.clip.name.Contains("WalkmanLevelSelectFlipCassette") ||
                  currentAnimationClip.clip.name.Contains("WalkmanLevelSelectSwitchCassette"))
        {
            if (currentAnimationInfo.normalizedTime < .5)
            {
                lvlselectState = LevelSelectState.TRANSITION;
                if (currentAnimationClip.clip.name.Contains("WalkmanLevelSelectSwitchCassette"))
                    updateText = false;
            }
            else
            {
                lvlselectState = LevelSelectState.ACTIVE;
                updateText = true;
            }
        }
        else if (currentAnimationClip.clip.name.Contains("Resting"))
        {
            lvlselectState = LevelSelectState.DEACTIVATED;
        }
        else if (currentAnimationClip.clip.name.Contains("Close") || currentAnimationClip.clip.name.Contains("Case"))
        {
            lvlselectState = LevelSelectState.PLAY;
        }
        else
        {
            lvlselectState = LevelSelectState.ACTIVE;
        }
    }

    /// <summary>
    /// The state is refreshed before LevelSelect, so input is judged against the current clip.
    /// Backing out is allowed only while ACTIVE and once LevelManager reports that loading is done.
    /// It stops the preview, fades the music and train loop back to full, plays the resting clip,
    /// and returns to MODES or to the top menu with Play highlighted.
    /// </summary>
    private void MenuLevelSelectUpdate()
    {
        GetLevelSelectState();
        LevelSelect();

        if (lvlselectState == LevelSelectState.ACTIVE)
        {
            if (rewired.GetButtonDown("Cancel") || rewired.GetButtonDown("Back"))
            {
                if (LevelManager.IsDoneLoading())
                {
                    ChooseCamera(defaultCam);
                    if (isTournamentActive)
                    {
                        menuState = MenuState.MODES;
                        selectionInc = new WrapCounter(2);
                    }
                    else
                    {
                        menuState = MenuState.DEFAULT;
                        selectionInc = new WrapCounter(TopLayerOptions.Count, 2);
                    }
                    
                    StopSongPreview();
                    playing = false;
                    DOTween.To(GetMenuMusicVolume, SetMenuMusicVolume, 1f, 1f);
                    DOTween.To(GetTrainLoopVolume, SetTrainLoopVolume, 1f, 1f);
                    string s = (walkmanSideA) ? "WalkmanTransitionToRestingA" : "WalkmanTransitionToRestingB";
                    Walkman.Play(s);
                    RuntimeManager.PlayOneShot(menuBackEvent);
                }
            }
        }
    }

    /// <summary>
    /// Runs on every level-select frame in this order: write labels, handle input by state, reparse
    /// if requested, then keep the preview going. The reparse comes before the preview block, so a
    /// song change starts the preview with the new songName in the same call.
    /// </summary>
    private void LevelSelect()
    { 
        if (updateText)
        {
            // The score store is loaded again on each frame the labels update, and the entry is
            // looked up by the song/difficulty path.
            var beatmapsHighScores = HighScoreScreen.LoadHighScores("wl-highscores");
            var curScoreObj = beatmapsHighScores.GetScoreItem(selectedBeatmapPath);

            if (walkmanSideA)
            {
                SongNameA.text = beatmap.metadata.title;
                DifficultyNameA.text = beatmap.metadata.version;
                // For example, score 12345 and accuracy 0.9876 produce 12345 POINTS! 98.76%.
                HighScoreA.text = curScoreObj.score.ToString() + " POINTS! " + string.Format("{0:0.00}", curScoreObj.accuracy * 100) + "%";
            }
            else
            {
                SongNameB.text = beatmap.metadata.title;
                DifficultyNameB.text = beatmap.metadata.version;
                HighScoreB.text = curScoreObj.score.ToString() + " POINTS! " + string.Format("{0:0.00}", curScoreObj.accuracy * 100) + "%";
            }
        }
        if (lvlselectState == LevelSelectState.ACTIVE)
        {
            if (rewired.GetNegativeButtonDown("Horizontal"))
            {
                string s = (walkmanSideA) ? "WalkmanLevelSelectSwitchCassetteALeft" : "WalkmanLevelSelectSwitchCassetteBLeft";
                // Layer -1 and normalized time 0 restart the clip from its beginning even if it is
                // already playing, so each quick press replays the switch.
                Walkman.Play(s, -1, 0);
                // The current difficulty name is remembered so UpdateDifficulties can keep it when
                // the new song has a difficulty with the same name.
                string prevDifficulty = selectedDifficulty;
                songsInc.Decr(wraps: true);
                UpdateDifficulties(prevDifficulty);
            }
            if (rewired.GetButtonDown("Horizontal"))
            {
                string s = (walkmanSideA) ? "WalkmanLevelSelectSwitchCassetteARight" : "WalkmanLevelSelectSwitchCassetteBRight";
                Walkman.Play(s, -1, 0);
                string prevDifficulty = selectedDifficulty;
                songsInc.Incr(wraps: true);
                UpdateDifficulties(prevDifficulty);
            }
            // A flip toggles the side and steps the difficulty, so the new labels go to the other
            // side's text. It only marks reload, and because playing stays true the running
            // preview continues.
            if (rewired.GetNegativeButtonDown("Vertical") || rewired.GetButtonDown("Interact Left"))
            {
                string s = (walkmanSideA) ? "WalkmanLevelSelectFlipCassetteACW" : "WalkmanLevelSelectFlipCassetteBCW";
                Walkman.Play(s);
                walkmanSideA = !walkmanSideA;
                diffInc.Decr(wraps: true);
                reload = true;
            }
            if (rewired.GetButtonDown("Vertical") || rewired.GetButtonDown("Interact Right"))
            {
                string s = (walkmanSideA) ? "WalkmanLevelSelectFlipCassetteACCW" : "WalkmanLevelSelectFlipCassetteBCCW";
                Walkman.Play(s);
                walkmanSideA = !walkmanSideA;
                diffInc.Incr(wraps: true);
                reload = true;
            }
            // Interact closes the case. Once that clip runs, GetLevelSelectState reports PLAY and
            // the block below takes over.
            if (rewired.GetButtonDown("Interact"))
            {
                string s = (walkmanSideA) ? "WalkmanCloseCaseA" : "WalkmanCloseCaseB";
                Walkman.Play(s);
                beatmapOptionsMenu.gameObject.SetActive(true);
                ChooseCamera(playCam);
            }
        }
        else if (lvlselectState == LevelSelectState.PLAY)
        {
            // UpdateMenu runs before its inOptions and leftFocus flags are read, so the camera
            // choice follows this frame's result.
            beatmapOptionsMenu.UpdateMenu();

            if (beatmapOptionsMenu.inOptions)
            {
                ChooseCamera(beatmapOptionsCam);
            }
            else
            {
                if (beatmapOptionsMenu.leftFocus)
                {
                    ChooseCamera(playCam);
                }

                // Horizontal here jumps to the options screen. It sets optionFromCassette so
                // MenuOptionsUpdate returns to level select, stops the preview and fades the music
                // back up.
                if (rewired.GetButtonDown("Horizontal"))
                {
                    StopSongPreview();
                    playing = false;
                    optionFromCassette = true;
                    beatmapOptionsMenu.gameObject.SetActive(false);
                    ChooseCamera(optionsCam);
                    menuState = MenuState.OPTIONS;
                    DOTween.To(GetMenuMusicVolume, SetMenuMusicVolume, 1f, 1f);
                    DOTween.To(GetTrainLoopVolume, SetTrainLoopVolume, 1f, 1f);
                    string s = (walkmanSideA) ? "WalkmanTransitionToRestingA" : "WalkmanTransitionToRestingB";
                    Walkman.Play(s);
                    RuntimeManager.PlayOneShot(menuAcceptEvent);
                }

                if (rewired.GetButtonDown("Cancel") || rewired.GetButtonDown("Back"))
                {
                    string s = (walkmanSideA) ? "WalkmanOpenCaseA" : "WalkmanOpenCaseB";
                    Walkman.Play(s);
                    beatmapOptionsMenu.gameObject.SetActive(false);
                    ChooseCamera(levelSelectCam);
                }

                if (rewired.GetButtonDown("Interact"))
                {
                    // Pausing is allowed for the beatmap being loaded. Update resets this to false
                    // on any later frame this menu still runs.
                    QuaroRaController.canPause = true;
                    LevelManager.LoadArcadeBeatmap(selectedBeatmapPath, 0, true);
                }
            }
        }

        if (reload)
        {
            BeatmapParser.ParseBeatmap(beatmapIndex, selectedBeatmapPath, out beatmapInfo, out beatmap, out songName);
            reload = false;
        }

        if (playing)
        {
            // While a preview plays, its pitch follows songSpeed on every frame, so a changed
            // speed is heard without restarting the preview.
            songPreviewInstance.setPitch(FileStorage.beatmapOptions.songSpeed);
        }
        else if (menuState == MenuState.LEVELSELECT)
        {
            // The check on LEVELSELECT matters here: the options jump above clears playing and
            // sets OPTIONS in the same call, so no new preview starts.
            PlaySongPreview(songName);
            playing = true;
        }
    }

    /// <summary>
    /// Rebuilds difficulties for the newly selected song and keeps the previous difficulty if the
    /// new song has that name; otherwise it starts at index 0. Clearing playing and setting reload
    /// makes the end of LevelSelect reparse the beatmap and restart the preview.
    /// </summary>
    private void UpdateDifficulties(string prevDifficulty)
    {
        difficulties = beatmapIndex.DifficultiesBySong(selectedSong).ToList();
        int difficultyIndex = difficulties.IndexOf(prevDifficulty);

        if (difficultyIndex == -1)
            difficultyIndex = 0;
        diffInc = new WrapCounter(difficulties.Count, difficultyIndex);

        playing = false;
        reload = true;
    }

    /// <summary>
    /// Cinemachine makes the virtual camera with the highest priority live and blends to it, so
    /// lowering every camera to 10 and raising one to 15 picks exactly that camera.
    /// </summary>
    private void ChooseCamera(CinemachineVirtualCamera camera)
    {
        playCam.Priority = 10;
        defaultCam.Priority = 10;
        storyDifficultyCam.Priority = 10;
        levelSelectCam.Priority = 10;
        optionsCam.Priority = 10;
        beatmapOptionsCam.Priority = 10;
        tournamentOptionsCamera.Priority = 10;

        camera.Priority = 15;
    }

    /// <summary>
    /// Raised through GetCinemachineBlendState's event when a blend ends. It shakes the view
    /// through the impulse source unless the state is PLAY, and when rumble is enabled it vibrates
    /// motor 0 at half strength for 0.1 seconds.
    /// </summary>
    private void CameraBlendFinished()
    {
        if (lvlselectState != LevelSelectState.PLAY)
            impulseSource.GenerateImpulse();

        if (FileStorage.options.GetRumble())
            rewired.SetVibration(0, 0.5f, 0.1f);
    }


    /// <summary>
    /// Stops and releases any current preview before creating a new one, so only one preview handle
    /// is held. The audio file is attached through RhythmTracker.PrepareInstance, and the pitch is
    /// set before start so playback begins at the chosen speed.
    /// </summary>
    private void PlaySongPreview(string audioPath)
    {
        if (songPreviewInstance.isValid())
        {
            songPreviewInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            songPreviewInstance.release();
        }
        songPreviewInstance = RuntimeManager.CreateInstance(songPreviewEvent);

        RhythmTracker.PrepareInstance(songPreviewInstance, PlaySource.FromTable, audioPath);

        songPreviewInstance.setPitch(FileStorage.beatmapOptions.songSpeed);

        songPreviewInstance.start();
    }

    /// <summary>
    /// Replays the song from the most recent parse.
    /// </summary>
    public void PlaySongPreview()
    {
        PlaySongPreview(songName);
    }

    /// <summary>
    /// ALLOWFADEOUT lets the event fade out, and release frees it once it has stopped. The isValid
    /// check skips a handle that was never created.
    /// </summary>
    public void StopSongPreview()
    {
        if (songPreviewInstance.isValid())
        {
            songPreviewInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            songPreviewInstance.release();
        }
    }

    public void StopMenuMusic()
    {
        if (menuMusicInstance.isValid())
        {
            menuMusicInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            menuMusicInstance.release();
        }
    }

    public void StopTrainLoop()
    {
        if (menuTrainLoopInstance.isValid())
        {
            menuTrainLoopInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            menuTrainLoopInstance.release();
        }
    }


    /// <summary>
    /// Update has a handler for each value.
    /// </summary>
    public enum MenuState
    {
        DEFAULT,
        LEVELSELECT,
        STORYDIFFICULTY,
        OPTIONS,
        QUIT,
        MODES,
    }

}
