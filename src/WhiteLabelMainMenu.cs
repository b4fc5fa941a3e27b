/*
 * Runs the main menu as a per-frame state machine: Update moves the title into place and hands off
 * to one handler per MenuState, and each handler reads Rewired input, slides its layer in with
 * SmoothDamp and changes menuState to switch screens. Every screen change goes through
 * ChooseCamera, which raises one Cinemachine camera above the rest, and CameraBlendFinished adds
 * shake and rumble when a blend ends. In level select, the Walkman animator's current clip name
 * gives the sub-state, the song and difficulty counters choose a beatmap path, and that path is
 * parsed again whenever the reload flag is set. FMOD instances for menu music, a train loop and a
 * song preview are faded with DOTween through the volume accessor pairs and are stopped when the
 * component is disabled.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using Rewired;
using Rhythm;
using TMPro;
using UnityEngine;
using Cinemachine;

public class WhiteLabelMainMenu : MonoBehaviour
{
    [Header("Cinemachine cameras")]
    public CinemachineVirtualCamera defaultCam;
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
    public TextMeshPro SongNameA, DifficultyNameA, HighScoreA, SongNameB, DifficultyNameB, HighScoreB;
    /// <summary>
    /// Chooses which cassette side's labels LevelSelect writes and which A or B animation variant
    /// is played; every flip toggles it.
    /// </summary>
    bool walkmanSideA = true;

    [Header("Cassette player")]
    public Transform TitleParent;
    /// <summary>
    /// Title rest and offscreen positions, worked out in Start; TitleVel is the SmoothDamp velocity
    /// that Update carries from frame to frame.
    /// </summary>
    private Vector3 TitleLocation, TitleLocationOffscreen, TitleVel;
    
    [Header("Circuit cassettes")]
    public Animator Cassettes;
    
    [Header("Top menu")]
    public List<UISelectionBase> TopLayerOptions;
    /// <summary>
    /// Matched to top options by index; null entries are allowed and skipped by
    /// UpdateTopLevelTooltips.
    /// </summary>
    public List<Transform> TopLayerTooltips;
    public UISelectionButton PlayOption;
    public UISelectionButton TourneyOption;
    /// <summary>
    /// Objects hidden in Start and shown only while circuit mode is open.
    /// </summary>
    public List<Transform> TourneyEnable;
    public TextMeshPro TourneyHighScore;
    private Vector3 TopLayerLocation, TopLayerLocationOffscreen, TopLayerVel;
    public Transform TopLayerParent;

    [Header("Play menu")]
    public bool isTournamentActive;
    /// <summary>
    /// Indexed by selectionInc in MenuPlayModesUpdate: 0 arcade, 1 circuit.
    /// </summary>
    public UISelectionBase[] playLayerOptions;
    public Transform playLayerParent;

    [Header("MAGFest menu")]
    public List<UISelectionBase> ConLayerOptions;
    public UISelectionButton ConTutorialOption;
    public UISelectionButton ConArcadeOption;   
    public UISelectionButton ConCircuitOption;
    private Vector3 ConLayerLocation, ConLayerLocationOffscreen, ConLayerVel;
    public Transform ConLayerParent;
    public List<Transform> ConDisable;
    /// <summary>
    /// Authored position of the play button, saved so MenuDefaultUpdate can push it forward by an
    /// offset without the offset building up.
    /// </summary>
    private Vector3 PlayOptionPosition;

    [Header("MAGFest menu")]
    public string[] circuitBeatmaps;
    public UISelectionCycle circuitAr;
    public TextMeshPro circuitArTitle;
    
    [Header("Confirm quit menu")]
    public List<UISelectionBase> QuitLayerOptions;
    public Transform QuitLayerParent;
    private Vector3 QuitLayerLocation, QuitLayerLocationOffscreen, QuitLayerVel;

    private Player rewired;

    // Music
    [Header("Music")]
    public EventReference menuMusicEvent;
    public EventReference songPreviewEvent;
    public EventReference menuTrainLoopEvent;

    // Sound effects
    [Header("Sound effects")]
    public EventReference menuAcceptEvent;
    public EventReference menuBackEvent;
    public EventReference menuOptionToggleEvent;
    public EventReference menuSelectEvent;

    // Selectable songs
    [Header("Selectable songs")]
    public List<string> songs = new List<string> { "EMPTY DIARY", "PROPERRHYTHM", "Mirror", "FOREVER NOW", "FOREVER WHEN", "Waiting" };

    // Level select
    private enum LevelSelectState
    {
        TRANSITION,
        ACTIVE,
        PLAY,
        DEACTIVATED,
    }
    private LevelSelectState lvlselectState = LevelSelectState.DEACTIVATED;
    private Vector3 playLayerLocation;
    private Vector3 playLayerLocationOffscreen;
    private Vector3 playLayerVelocity;

    /// <summary>
    /// Cleared during the first half of a cassette switch so the labels keep the previous song
    /// until the new cassette is halfway in.
    /// </summary>
    private bool updateText = true;
    /// <summary>
    /// When set, the next LevelSelect call parses selectedBeatmapPath again and then clears the
    /// flag.
    /// </summary>
    private bool reload;

    private BeatmapIndex beatmapIndex;
    private BeatmapInfo beatmapInfo;
    private Beatmap beatmap;
    /// <summary>
    /// Audio path of the parsed beatmap, passed to PlaySongPreview.
    /// </summary>
    private string songName;

    private string selectedSong { get { return songs[songsInc]; } }
    private string selectedDifficulty { get { return difficulties[diffInc]; } }
    /// <summary>
    /// Forms the beatmap lookup key as song plus difficulty, e.g. "Mirror" with a difficulty "Hard"
    /// gives "Mirror/Hard"; it is also used as the high-score key.
    /// </summary>
    private string selectedBeatmapPath { get { return selectedSong + "/" + selectedDifficulty; } }

    // Music
    private EventInstance menuMusicInstance;
    private EventInstance menuTrainLoopInstance;
    private EventInstance songPreviewInstance;

    /// <summary>
    /// True once a preview has been started for the current selection; clearing it makes
    /// LevelSelect or MenuCircuitModeUpdate start a new preview on the next frame.
    /// </summary>
    private bool playing;

    // Beatmap selection
    private List<string> difficulties;

    // Menus
    public MenuState menuState = MenuState.DEFAULT;

    public enum MenuState
    {
        DEFAULT,
        LEVELSELECT,
        CIRCUITMODE,
        OPTIONS,
        QUIT,
        MODES,
    }

    // Wrap counters
    WrapCounter selectionInc;
    /// <summary>
    /// Counters are used as ints for list indexes and switch cases; menus call Incr/Decr with false
    /// and play the select sound only when Changed reports a move, while song and difficulty
    /// cycling calls them with true.
    /// </summary>
    WrapCounter songsInc;
    WrapCounter diffInc;

    /// <summary>
    /// Set when options are opened from the cassette screen, so closing options returns to level
    /// select and not to the top menu.
    /// </summary>
    bool optionFromCassette;

    /// <summary>
    /// The get/set pairs below wrap the FMOD volume calls in the getter and setter shape that
    /// DOTween.To needs for its fades.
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

    private void Start()
    {
        // Hidden here and turned on only by MenuOptionsUpdate, so it is not active during the
        // other menus.
        optionsMenu.gameObject.SetActive(false);

        // Music
        menuMusicInstance = RuntimeManager.CreateInstance(menuMusicEvent);
        menuMusicInstance.start();
        menuTrainLoopInstance = RuntimeManager.CreateInstance(menuTrainLoopEvent);
        menuTrainLoopInstance.start();

        // Rewired
        rewired = ReInput.players.GetPlayer(0);

        QuaroRaController.SetTimeScale(1, 0);

        // The circuit id is the plain concatenation of the circuit's beatmap paths, e.g. "A/Hard"
        // and "B/Hard" give "A/HardB/Hard", so changing the list or its order reads a different
        // saved score.
        if (isTournamentActive)
        {
            CircuitHighScoreController.circuitId = "";
            for (int i = 0; i < circuitBeatmaps.Length; i++)
            {
                CircuitHighScoreController.circuitId += circuitBeatmaps[i];
            }
            int tourneyCircuitScore = CircuitHighScoreController.LoadScoreFromId(CircuitHighScoreController.circuitId);
            // Only a non-negative stored score is shown, zero-padded to seven digits (1234 becomes
            // "0001234"); otherwise the text stays as authored.
            if(tourneyCircuitScore >= 0)
            {
                TourneyHighScore.text = tourneyCircuitScore.ToString().PadLeft(7, '0');
            }
        }
        foreach (Transform obj in TourneyEnable)
        {
            obj.gameObject.SetActive(false);
        }

        TitleLocation = TitleParent.localPosition;
        // Each layer keeps its authored spot as the on-screen target and starts at y = -3; the
        // per-state handlers then SmoothDamp it between the two, e.g. authored (0, 1.2, 0) gets
        // offscreen (0, -3, 0).
        TitleLocationOffscreen = new Vector3(TitleLocation.x, -3, TitleLocation.z);
        TitleParent.localPosition = TitleLocationOffscreen;

        TopLayerLocation = TopLayerParent.localPosition;
        TopLayerLocationOffscreen = new Vector3(TopLayerLocation.x, -3, TopLayerLocation.z);
        TopLayerParent.localPosition = TopLayerLocationOffscreen;

        ConLayerLocation = ConLayerParent.localPosition;
        ConLayerLocationOffscreen = new Vector3(ConLayerLocation.x, -3, ConLayerLocation.z);
        ConLayerParent.localPosition = ConLayerLocationOffscreen;
        PlayOptionPosition = PlayOption.GetComponent<RectTransform>().localPosition;

        QuitLayerLocation = QuitLayerParent.localPosition;
        QuitLayerLocationOffscreen = new Vector3(QuitLayerLocation.x, -3, QuitLayerLocation.z);
        QuitLayerParent.localPosition = QuitLayerLocationOffscreen;

        playLayerLocation = playLayerParent.localPosition;
        playLayerLocationOffscreen = new Vector3(playLayerLocation.x, -3, playLayerLocation.z);
        playLayerParent.localPosition = playLayerLocationOffscreen;

        Debug.Log("Menu state: " + menuState.ToString() + " Returned from arcade: " + QuaroRaController.returnFromArcade.ToString());

        // Three top options with the cursor starting on index 2, the play option.
        selectionInc = new WrapCounter(3, 2);
        UpdateTopLevelTooltips();

        beatmapIndex = BeatmapIndex.defaultIndex;

        Debug.Log(beatmapIndex.SongNames);

        // Setup increasers
        int songStartingIndex = 0;
        int diffStartingIndex = 0;

        // When the last run was arcade, the menu reopens on that song and difficulty; a name
        // missing from the lists gives IndexOf -1, which falls back to the first entry.
        ArcadeProgression arcadeProgression = QuaroRaController.rhythmProgression as ArcadeProgression;

        if (arcadeProgression != null)
        {
            songStartingIndex = songs.IndexOf(arcadeProgression.songName);

            if (songStartingIndex == -1)
            {
                songStartingIndex = 0;
            }

            songsInc = new WrapCounter(songs.Count, songStartingIndex);

            // selectedSong reads songsInc, so songsInc must be built before the difficulty list is
            // fetched.
            difficulties = new List<string>(beatmapIndex.DifficultiesBySong(selectedSong));

            diffStartingIndex = difficulties.IndexOf(arcadeProgression.difficulty);

            if (diffStartingIndex == -1)
            {
                diffStartingIndex = 0;
            }

            diffInc = new WrapCounter(difficulties.Count, diffStartingIndex);
        }
        else
        {
            songsInc = new WrapCounter(songs.Count, songStartingIndex);
            difficulties = new List<string>(beatmapIndex.DifficultiesBySong(selectedSong));
            diffInc = new WrapCounter(difficulties.Count, diffStartingIndex);
        }

        // Coming back from an arcade run goes straight to level select with the same camera,
        // unlock skipping, fades and Walkman transition that the play option uses.
        if (QuaroRaController.returnFromArcade)
        {
            QuaroRaController.returnFromArcade = false;

            ChooseCamera(levelSelectCam);
            menuState = MenuState.LEVELSELECT;

            // Steps forward until the selected song is unlocked, keeping the previous difficulty
            // where the new song has it; this depends on at least one song in the list being
            // unlocked.
            while (!FileStorage.variables.GetSongUnlockedState(selectedSong, true))
            {
                string prevDifficulty = selectedDifficulty;
                songsInc.Incr(true);
                UpdateDifficulties(prevDifficulty);
            }

            DOTween.To(GetMenuMusicVolume, SetMenuMusicVolume, 0f, 1f);
            DOTween.To(GetTrainLoopVolume, SetTrainLoopVolume, 0.1f, 1f);

            if (walkmanSideA)
            {
                Walkman.Play("WalkmanTransitionToLevelSelectA");
            }
            else
            {
                Walkman.Play("WalkmanTransitionToLevelSelectB");
            }
        }

        // Parses the starting selection now so beatmap, beatmapInfo and songName are set before
        // LevelSelect first writes labels or starts a preview.
        BeatmapParser.ParseBeatmap(beatmapIndex, selectedBeatmapPath, out beatmapInfo, out beatmap, out songName);
        reload = false;

        if (FileStorage.variables.playedTutorial)
            QuaroRaController.steam.call_achievement("a1_tutorial");

        // Connects the circuit scroll-speed cycle to the controller's getter and setter, then
        // syncs its shown index before it is hidden.
        circuitAr.GetValue += QuaroRaController.GetScrollSpeedIndex;
        circuitAr.SetValue += QuaroRaController.SetScrollSpeed;
        circuitAr.SetCurrentIndex(circuitAr.cycleValue);

        circuitAr.gameObject.SetActive(false);
        circuitArTitle.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        // Paired with the unsubscribe in OnDisable so a disabled menu gets no blend callbacks.
        GetCinemachineBlendState.onCameraBlendFinished += CameraBlendFinished;
    }

    private void OnDisable()
    {
        GetCinemachineBlendState.onCameraBlendFinished -= CameraBlendFinished;
        // Stops and releases all three FMOD instances so no menu audio keeps playing once the menu
        // is disabled.
        StopSongPreview();
        StopMenuMusic();
        StopTrainLoop();
    }

    private void Update()
    {
        // Cleared every frame while the menu runs; only the calls that load a level set it back to
        // true just before loading.
        QuaroRaController.canPause = false;

        // Main menu updates
        TitleParent.localPosition = Vector3.SmoothDamp(TitleParent.localPosition, TitleLocation, ref TitleVel, 0.2f);

        // Checked every frame, so menu music stays paused until the tutorial has been played and
        // resumes once the flag is set.
        menuMusicInstance.setPaused(!FileStorage.variables.playedTutorial);

        switch (menuState)
        {
            case MenuState.DEFAULT:
                MenuDefaultUpdate();
                break;
            case MenuState.LEVELSELECT:
                MenuLevelSelectUpdate();
                break;
            case MenuState.CIRCUITMODE:
                MenuCircuitModeUpdate();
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
    /// Top-menu handler: brings the top layer in, sends the quit and play layers away, relabels the
    /// play button for tutorial or play, moves the cursor and acts on Interact for the highlighted
    /// option.
    /// </summary>
    private void MenuDefaultUpdate()
    {
        // Move the other layers offscreen
        TopLayerParent.localPosition = Vector3.SmoothDamp(TopLayerParent.localPosition, TopLayerLocation, ref TopLayerVel, 0.25f);
        QuitLayerParent.localPosition = Vector3.SmoothDamp(QuitLayerParent.localPosition, QuitLayerLocationOffscreen, ref QuitLayerVel, 0.25f);
        playLayerParent.localPosition = Vector3.SmoothDamp(playLayerParent.localPosition, playLayerLocationOffscreen, ref playLayerVelocity, 0.25f);

        // Option layer
        var tutorialState = FileStorage.variables.playedTutorial;

        PlayOption.setting.text = tutorialState ? "PLAY" : "TUTORIAL";
        // Before the tutorial the button is labeled TUTORIAL and shifted 0.15 along z from its
        // saved position; after it, it goes back to that position.
        PlayOption.GetComponent<RectTransform>().localPosition = PlayOptionPosition + (tutorialState ? Vector3.zero : new Vector3(0f, 0f, 0.15f));

        // Increase / decrease selected option
        if (rewired.GetButtonDown("Horizontal") || rewired.GetButtonDown("Interact Right"))
        {
            if (ChangeResultMethods.Changed(selectionInc.Incr(false)))
            {
                RuntimeManager.PlayOneShot(menuSelectEvent);
                UpdateTopLevelTooltips();
            }
        }
        if (rewired.GetNegativeButtonDown("Horizontal") || rewired.GetButtonDown("Interact Left"))
        {
            if (ChangeResultMethods.Changed(selectionInc.Decr(false)))
            {
                RuntimeManager.PlayOneShot(menuSelectEvent);
                UpdateTopLevelTooltips();
            }
        }

        // Called every frame to keep the highlight on the current option.
        TopLayerOptions[selectionInc].Selected();


        switch (selectionInc)
        {
            case 0: // Quit
                if (rewired.GetButtonDown("Interact"))
                {
                    ChooseCamera(defaultCam);
                    menuState = MenuState.QUIT;
                    // The quit layer has two options and opens with the cursor on index 1, the
                    // back option.
                    selectionInc = new WrapCounter(2, 1);
                    RuntimeManager.PlayOneShot(menuAcceptEvent);
                }
                break;
            case 1: // Options
                if (rewired.GetButtonDown("Interact"))
                {
                    ChooseCamera(optionsCam);
                    menuState = MenuState.OPTIONS;
                    RuntimeManager.PlayOneShot(menuAcceptEvent);
                }
                break;
            case 2: // Play
                if (rewired.GetButtonDown("Interact"))
                {
                    // Without a played tutorial the play option starts the tutorial; with one it
                    // opens the modes layer when tournament mode is on, or else goes straight into
                    // level select.
                    if (FileStorage.variables.playedTutorial)
                    {
                        if (isTournamentActive)
                        {
                            menuState = MenuState.MODES;
                            selectionInc = new WrapCounter(2, 0);
                        }
                        else
                        {
                            ChooseCamera(levelSelectCam);
                            menuState = MenuState.LEVELSELECT;

                            // Same unlock skipping as on return from arcade: the selection moves
                            // forward to an unlocked song before the cassette is shown.
                            while (!FileStorage.variables.GetSongUnlockedState(selectedSong, true))
                            {
                                string prevDifficulty = selectedDifficulty;
                                songsInc.Incr(true);
                                UpdateDifficulties(prevDifficulty);
                            }

                            // Over one second the menu music fades to silence and the train loop
                            // drops to 0.1, making room for the song preview.
                            DOTween.To(GetMenuMusicVolume, SetMenuMusicVolume, 0f, 1f);
                            DOTween.To(GetTrainLoopVolume, SetTrainLoopVolume, 0.1f, 1f);

                            if (walkmanSideA)
                            {
                                Walkman.Play("WalkmanTransitionToLevelSelectA");
                            }
                            else
                            {
                                Walkman.Play("WalkmanTransitionToLevelSelectB");
                            }
                        }
                    }
                    else
                    {
                        // Load tutorial
                        FileStorage.ResetProgress();
                        FileStorage.variables.LockSong("Motherbound");
                        QuaroRaController.canPause = true;
                        LevelManager.LoadBeatmap("Tutorial", "PROPERRHYTHM/Tutorial", "PracticeRoomWalkaround");
                    }

                    RuntimeManager.PlayOneShot(menuAcceptEvent);
                }
                break;
        }
    }

    /// <summary>
    /// Shows the tooltip whose index matches the cursor and hides the rest; all tooltips stay
    /// hidden until the tutorial has been played.
    /// </summary>
    private void UpdateTopLevelTooltips()
    {
        // Update tooltips
        var tooltipsOn = FileStorage.variables.playedTutorial;

        for (int i = 0; i < TopLayerTooltips.Count; i++)
        {
            if (TopLayerTooltips[i] != null)
            {
                TopLayerTooltips[i].gameObject.SetActive(tooltipsOn && selectionInc == i);
            }
        }
    }

    /// <summary>
    /// Tournament modes handler: shows the play layer over the others and lets the player pick
    /// arcade (0) or circuit (1); Back returns to the top menu with the cursor on play.
    /// </summary>
    private void MenuPlayModesUpdate()
    {
        // Move the other layers offscreen
        TopLayerParent.localPosition = Vector3.SmoothDamp(TopLayerParent.localPosition, TopLayerLocationOffscreen, ref TopLayerVel, 0.25f);
        QuitLayerParent.localPosition = Vector3.SmoothDamp(QuitLayerParent.localPosition, QuitLayerLocationOffscreen, ref QuitLayerVel, 0.25f);
        playLayerParent.localPosition = Vector3.SmoothDamp(playLayerParent.localPosition, playLayerLocation, ref playLayerVelocity, 0.25f);

        playLayerOptions[selectionInc].Selected();

        // Increase / decrease selected option
        if (rewired.GetButtonDown("Horizontal") || rewired.GetButtonDown("Interact Right"))
        {
            if (ChangeResultMethods.Changed(selectionInc.Incr(false)))
            {
                RuntimeManager.PlayOneShot(menuSelectEvent);
            }
        }
        if (rewired.GetNegativeButtonDown("Horizontal") || rewired.GetButtonDown("Interact Left"))
        {
            if (ChangeResultMethods.Changed(selectionInc.Decr(false)))
            {
                RuntimeManager.PlayOneShot(menuSelectEvent);
            }
        }

        if (rewired.GetButtonDown("Cancel") || rewired.GetButtonDown("Back"))
        {
            ChooseCamera(defaultCam);
            menuState = MenuState.DEFAULT;
            selectionInc = new WrapCounter(3, 2);
            RuntimeManager.PlayOneShot(menuBackEvent);
        }

        switch (selectionInc)
        {
            case 0: // Arcade
                if (rewired.GetButtonDown("Interact"))
                {
                    ChooseCamera(levelSelectCam);
                    menuState = MenuState.LEVELSELECT;

                    while (!FileStorage.variables.GetSongUnlockedState(selectedSong, true))
                    {
                        string prevDifficulty = selectedDifficulty;
                        songsInc.Incr(true);
                        UpdateDifficulties(prevDifficulty);
                    }

                    DOTween.To(GetMenuMusicVolume, SetMenuMusicVolume, 0f, 1f);
                    DOTween.To(GetTrainLoopVolume, SetTrainLoopVolume, 0.1f, 1f);

                    if (walkmanSideA)
                    {
                        Walkman.Play("WalkmanTransitionToLevelSelectA");
                    }
                    else
                    {
                        Walkman.Play("WalkmanTransitionToLevelSelectB");
                    }
                }
                break;
            case 1: // Circuit
                if (rewired.GetButtonDown("Interact"))
                {
                    // Entering circuit mode sets assist, song speed and no-fail to 0, shows the
                    // tournament objects, fades the menu audio and plays the cassette pickup
                    // animation.
                    ChooseCamera(tournamentOptionsCamera);
                    menuState = MenuState.CIRCUITMODE;
                    QuaroRaController.SetAssistMode(0);
                    QuaroRaController.SetSongSpeed(0);
                    QuaroRaController.SetNoFail(0);
                    foreach (Transform obj in TourneyEnable)
                    {
                        obj.gameObject.SetActive(true);
                    }

                    DOTween.To(GetMenuMusicVolume, SetMenuMusicVolume, 0f, 1f);
                    DOTween.To(GetTrainLoopVolume, SetTrainLoopVolume, 0.1f, 1f);
                    
                    Cassettes.Play("CircuitCassettesPickup");
                    
                    RuntimeManager.PlayOneShot(menuAcceptEvent);
                }
                break;
        }
    }
    
    /// <summary>
    /// Quit confirmation handler: shows the quit layer; Interact on index 0 quits the application,
    /// and index 1 or Back returns to the top menu with the cursor on index 0.
    /// </summary>
    private void MenuQuitUpdate()
    {
        // Move the other layers offscreen
        TopLayerParent.localPosition = Vector3.SmoothDamp(TopLayerParent.localPosition, TopLayerLocationOffscreen, ref TopLayerVel, 0.25f);
        playLayerParent.localPosition = Vector3.SmoothDamp(playLayerParent.localPosition, playLayerLocationOffscreen, ref playLayerVelocity, 0.25f);
        QuitLayerParent.localPosition = Vector3.SmoothDamp(QuitLayerParent.localPosition, QuitLayerLocation, ref QuitLayerVel, 0.25f);

        QuitLayerOptions[selectionInc].Selected();

        if (rewired.GetButtonDown("Horizontal") || rewired.GetButtonDown("Interact Right"))
        {
            if (ChangeResultMethods.Changed(selectionInc.Incr(false)))
            {
                RuntimeManager.PlayOneShot(menuSelectEvent);
            }
        }
        if (rewired.GetNegativeButtonDown("Horizontal") || rewired.GetButtonDown("Interact Left"))
        {
            if (ChangeResultMethods.Changed(selectionInc.Decr(false)))
            {
                RuntimeManager.PlayOneShot(menuSelectEvent);
            }
        }
        if(rewired.GetButtonDown("Cancel") || rewired.GetButtonDown("Back"))
        {
            ChooseCamera(defaultCam);
            menuState = MenuState.DEFAULT;
            selectionInc = new WrapCounter(3, 0);
            RuntimeManager.PlayOneShot(menuBackEvent);
        }

        switch (selectionInc)
        {
            case 0: // Yes
                if (rewired.GetButtonDown("Interact"))
                {
                    Application.Quit();
                }
                break;
            case 1: // No, go back
                if (rewired.GetButtonDown("Interact"))
                {
                    ChooseCamera(defaultCam);
                    menuState = MenuState.DEFAULT;
                    selectionInc = new WrapCounter(3, 0);
                    RuntimeManager.PlayOneShot(menuBackEvent);
                }
                break;
        }
    }

    /// <summary>
    /// Options handler: turns the options menu on when first reached, waits for Back (ignored while
    /// its controls page is open) or its returnToMain flag, then leaves options on that same frame.
    /// </summary>
    private void MenuOptionsUpdate()
    {
        if (!optionsMenu.gameObject.activeSelf)
        {
            optionsMenu.gameObject.SetActive(true);
        }

        // Back to main menu
        if (rewired.GetButtonDown("Cancel") || rewired.GetButtonDown("Back"))
        {
            if (!optionsMenu.inControls)
            {
                menuState = MenuState.DEFAULT;
            }
        }
        if (menuState == MenuState.OPTIONS && optionsMenu.returnToMain)
        {
            menuState = MenuState.DEFAULT;
            // The options menu's request flag is consumed here so it does not close options again
            // the next time they open.
            optionsMenu.returnToMain = false;
        }

        // The exit block runs on the frame menuState changes, returning to level select if options
        // were opened from the cassette and to the top menu otherwise.
        if (menuState != MenuState.OPTIONS)
        {
            if (optionFromCassette)
            {
                optionFromCassette = false;

                ChooseCamera(levelSelectCam);
                menuState = MenuState.LEVELSELECT;

                while (!FileStorage.variables.GetSongUnlockedState(selectedSong, true))
                {
                    string prevDifficulty = selectedDifficulty;
                    songsInc.Incr(true);
                    UpdateDifficulties(prevDifficulty);
                }
                
                DOTween.To(GetMenuMusicVolume, SetMenuMusicVolume, 0f, 1f);
                DOTween.To(GetTrainLoopVolume, SetTrainLoopVolume, 0.1f, 1f);

                if (walkmanSideA)
                {
                    Walkman.Play("WalkmanTransitionToLevelSelectA");
                }
                else
                {
                    Walkman.Play("WalkmanTransitionToLevelSelectB");
                }
            }
            else
            {
                ChooseCamera(defaultCam);
            }

            RuntimeManager.PlayOneShot(menuBackEvent);

            optionsMenu.gameObject.SetActive(false);
            // Writes PlayerPrefs to disk each time options are closed.
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Gets the level-select sub-state from the name of the clip playing on animator layer 0, so
    /// input is taken only while the Walkman is showing a cassette and not between animations.
    /// </summary>
    private void GetLevelSelectState()
    {
        var transitionClip = Walkman.GetCurrentAnimatorClipInfo(0)[0];
        var transitionState = Walkman.GetCurrentAnimatorStateInfo(0);

        // Checked first, so "WalkmanTransitionToRestingA" counts as a transition even though its
        // name also contains "Resting".
        if (transitionClip.clip.name.Contains("WalkmanTransitionTo"))
        {
            lvlselectState = LevelSelectState.TRANSITION;
        }
        else if (transitionClip.clip.name.Contains("WalkmanLevelSelectFlipCassette") || transitionClip.clip.name.Contains("WalkmanLevelSelectSwitchCassette"))
        {
            // Flip and switch clips count as transitions for their first half; once normalizedTime
            // reaches 0.5 input is taken again and the labels refresh.
            if (transitionState.normalizedTime < 0.5)
            {
                lvlselectState = LevelSelectState.TRANSITION;

                if (transitionClip.clip.name.Contains("WalkmanLevelSelectSwitchCassette"))
                {
                    updateText = false;
                }
            }
            else
            {
                lvlselectState = LevelSelectState.ACTIVE;
                updateText = true;
            }
        }
        else if (transitionClip.clip.name.Contains("Resting"))
        {
            lvlselectState = LevelSelectState.DEACTIVATED;
        } 
        else if (transitionClip.clip.name.Contains("Close") || transitionClip.clip.name.Contains("Case"))
        {
            lvlselectState = LevelSelectState.PLAY;
        }
        else
        {
            lvlselectState = LevelSelectState.ACTIVE;
        }
    }
    
    /// <summary>
    /// Level-select handler: works out the sub-state first so LevelSelect acts on the current
    /// animation; Back leaves only in the active state and only once LevelManager reports loading
    /// done.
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
                    
                    // Goes back to the modes layer with arcade highlighted in tournament mode, or
                    // else to the top menu with play highlighted, then stops the preview and
                    // brings the menu audio back to full volume.
                    if (isTournamentActive)
                    {
                        menuState = MenuState.MODES;
                        selectionInc = new WrapCounter(2, 0);
                    }
                    else
                    {
                        menuState = MenuState.DEFAULT;
                        selectionInc = new WrapCounter(3, 2);
                    }

                    StopSongPreview();
                    playing = false;

                    DOTween.To(GetMenuMusicVolume, SetMenuMusicVolume, 1f, 1f);
                    DOTween.To(GetTrainLoopVolume, SetTrainLoopVolume, 1f, 1f);

                    if (walkmanSideA)
                    {
                        Walkman.Play("WalkmanTransitionToRestingA");
                    }
                    else
                    {
                        Walkman.Play("WalkmanTransitionToRestingB");
                    }

                    RuntimeManager.PlayOneShot(menuBackEvent);
                }
            }
        }
    }

    /// <summary>
    /// Circuit mode handler: shows the scroll-speed control, plays a preview of the circuit's first
    /// song, and either goes back to the modes layer or loads the whole circuit; beatmap options
    /// are saved in both cases.
    /// </summary>
    private void MenuCircuitModeUpdate()
    {
        circuitAr.gameObject.SetActive(true);
        circuitArTitle.gameObject.SetActive(true);
        if (playing)
        {
            songPreviewInstance.setPitch(FileStorage.beatmapOptions.songSpeed);
        }
        else
        {
            // Takes the song part of the first circuit path; playing is set even if the split
            // fails, so the attempt is not repeated every frame.
            if (Beatmap.TrySplitPath(circuitBeatmaps[0], out string songPath, out _))
            {
                PlaySongPreview(songPath);
            }
            playing = true;
        }

        circuitAr.Selected();
        circuitAr.SetFocused(true);

        if (rewired.GetButtonDown("Cancel") || rewired.GetButtonDown("Back"))
        {
            FileStorage.profile.SaveBeatmapOptions();
            circuitAr.gameObject.SetActive(false);
            circuitArTitle.gameObject.SetActive(false);
            ChooseCamera(defaultCam);
            menuState = MenuState.MODES;
            selectionInc = new WrapCounter(2, 1);
            StopSongPreview();
            playing = false;
            foreach (Transform obj in TourneyEnable)
            {
                obj.gameObject.SetActive(false);
            }

            DOTween.To(GetMenuMusicVolume, SetMenuMusicVolume, 1f, 1f);
            DOTween.To(GetTrainLoopVolume, SetTrainLoopVolume, 1f, 1f);

            Cassettes.Play("CircuitCassettesPutdown");

            RuntimeManager.PlayOneShot(menuBackEvent);
            // Returns so an Interact on the same frame cannot start the circuit after the menu has
            // already gone back.
            return;
        }

        if (rewired.GetButtonDown("Interact"))
        {
            FileStorage.profile.SaveBeatmapOptions();
            QuaroRaController.canPause = true;
            LevelManager.LoadCircuitBeatmaps(circuitBeatmaps, "ScoreScreenCircuitFinal");
        }
    }

    /// <summary>
    /// Refreshes the labels on the visible cassette side, handles song, difficulty and confirm
    /// input in the active state, runs the beatmap options in the play state, then parses again and
    /// restarts the preview as needed.
    /// </summary>
    private void LevelSelect()
    {
        if (updateText)
        {
            // Score text is the score followed by accuracy as a percentage with two decimals, e.g.
            // score 1500 with accuracy 0.9876 gives "1500 POINTS! 98.76%".
            HighScoreItem highScoreItem = HighScoreScreen.LoadHighScores("wl-highscores").GetScoreItem(selectedBeatmapPath);

            if (walkmanSideA)
            {
                SongNameA.text = beatmap.metadata.title;
                DifficultyNameA.text = beatmap.metadata.version;
                HighScoreA.text = highScoreItem.score.ToString() + " POINTS! " +
                                  $"{(highScoreItem.accuracy * 100f):0.00}%";
            }
            else
            {
                SongNameB.text = beatmap.metadata.title;
                DifficultyNameB.text = beatmap.metadata.version;
                HighScoreB.text = highScoreItem.score.ToString() + " POINTS! " +
                                  $"{(highScoreItem.accuracy * 100f):0.00}%";
            }
        }

        if (lvlselectState == LevelSelectState.ACTIVE)
        {
            if (rewired.GetNegativeButtonDown("Horizontal"))
            {
                if (walkmanSideA)
                {
                    // Playing from time 0 on layer -1 restarts the switch clip even if it is
                    // already running, so quick repeated presses each animate.
                    Walkman.Play("WalkmanLevelSelectSwitchCassetteALeft", -1, 0f);
                }
                else
                {
                    Walkman.Play("WalkmanLevelSelectSwitchCassetteBLeft", -1, 0f);
                }

                string prevDifficulty = selectedDifficulty;
                songsInc.Decr(true);

                // After the step, locked songs are skipped in the same direction; the previous
                // difficulty is read before the step so UpdateDifficulties can try to keep it.
                while (!FileStorage.variables.GetSongUnlockedState(selectedSong, true))
                {
                    songsInc.Decr(true);
                }

                UpdateDifficulties(prevDifficulty);
            }
            if (rewired.GetButtonDown("Horizontal"))
            {
                if (walkmanSideA)
                {
                    Walkman.Play("WalkmanLevelSelectSwitchCassetteARight", -1, 0f);
                }
                else
                {
                    Walkman.Play("WalkmanLevelSelectSwitchCassetteBRight", -1, 0f);
                }

                string prevDifficulty = selectedDifficulty;
                songsInc.Incr(true);

                while (!FileStorage.variables.GetSongUnlockedState(selectedSong, true))
                {
                    songsInc.Incr(true);
                }

                UpdateDifficulties(prevDifficulty);
            }

            // Changing difficulty flips the cassette, so the other side's labels receive the new
            // difficulty while the side that was showing keeps the old one during the flip.
            if (rewired.GetNegativeButtonDown("Vertical") || rewired.GetButtonDown("Interact Left"))
            {
                if (walkmanSideA)
                {
                    Walkman.Play("WalkmanLevelSelectFlipCassetteACW");
                    walkmanSideA = false;
                }
                else
                {
                    Walkman.Play("WalkmanLevelSelectFlipCassetteBCW");
                    walkmanSideA = true;
                }

                diffInc.Decr(true);
                reload = true;
            }
            if (rewired.GetButtonDown("Vertical") || rewired.GetButtonDown("Interact Right"))
            {
                if (walkmanSideA)
                {
                    Walkman.Play("WalkmanLevelSelectFlipCassetteACCW");
                    walkmanSideA = false;
                }
                else
                {
                    Walkman.Play("WalkmanLevelSelectFlipCassetteBCCW");
                    walkmanSideA = true;
                }

                diffInc.Incr(true);
                reload = true;
            }

            // Only starts the close-case clip and opens the beatmap options; the PLAY branch below
            // takes over once GetLevelSelectState sees that clip.
            if (rewired.GetButtonDown("Interact"))
            {
                if (walkmanSideA)
                {
                    Walkman.Play("WalkmanCloseCaseA");
                }
                else
                {
                    Walkman.Play("WalkmanCloseCaseB");
                }
                beatmapOptionsMenu.gameObject.SetActive(true);
                ChooseCamera(playCam);
            }
        }
        else if (lvlselectState == LevelSelectState.PLAY)
        {
            // The beatmap options menu is run from here and not by itself, and its inOptions and
            // leftFocus flags choose the camera.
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
                // Right opens the global options from the cassette; optionFromCassette makes
                // closing them come back here, and the preview is stopped so a new one starts on
                // return.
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

                    if (walkmanSideA)
                    {
                        Walkman.Play("WalkmanTransitionToRestingA");
                    }
                    else
                    {
                        Walkman.Play("WalkmanTransitionToRestingB");
                    }

                    RuntimeManager.PlayOneShot(menuAcceptEvent);
                }

                // Back reopens the case and hides the beatmap options; the open-case clip keeps
                // the state as PLAY until it ends.
                if (rewired.GetButtonDown("Cancel") || rewired.GetButtonDown("Back"))
                {
                    if (walkmanSideA)
                    {
                        Walkman.Play("WalkmanOpenCaseA");
                    }
                    else
                    {
                        Walkman.Play("WalkmanOpenCaseB");
                    }
                    beatmapOptionsMenu.gameObject.SetActive(false);
                    ChooseCamera(levelSelectCam);
                }

                if (rewired.GetButtonDown("Interact"))
                {
                    QuaroRaController.canPause = true;
                    LevelManager.LoadArcadeBeatmap(selectedBeatmapPath);
                }
            }
        }

        // Parsing happens before the preview check so that a song change in this call gives
        // PlaySongPreview the new songName on the same frame.
        if (reload)
        {
            BeatmapParser.ParseBeatmap(beatmapIndex, selectedBeatmapPath, out beatmapInfo, out beatmap, out songName);

            reload = false;
        }

        // A running preview follows the song speed option every frame; a cleared flag starts a new
        // preview, but only while still in level select, so leaving for options does not restart
        // it.
        if (playing)
        {
            songPreviewInstance.setPitch(FileStorage.beatmapOptions.songSpeed);
        }
        else if (menuState == MenuState.LEVELSELECT)
        {
            PlaySongPreview(songName);
            playing = true;
        }
    }

    /// <summary>
    /// Rebuilds the difficulty list and its counter for a newly selected song, keeping
    /// prevDifficulty when the new song has it; e.g. from "Hard" to a song without it, the counter
    /// goes to index 0.
    /// </summary>
    private void UpdateDifficulties(string prevDifficulty)
    {
        // Get all difficulties of the selected song
        difficulties = beatmapIndex.DifficultiesBySong(selectedSong).ToList();

        // Try to stay on the same difficulty. If not, go to the first one
        int difficultyStartingIndex = difficulties.IndexOf(prevDifficulty);

        if (difficultyStartingIndex == -1)
        {
            difficultyStartingIndex = 0;
        }

        diffInc = new WrapCounter(difficulties.Count, difficultyStartingIndex);

        // Marks the preview for a restart and the beatmap for parsing again, both done in
        // LevelSelect.
        playing = false;
        reload = true;
    }

    /// <summary>
    /// Puts every virtual camera at priority 10 and the chosen one at 15, so Cinemachine blends to
    /// it; a new camera must be added to this reset or it can keep a higher priority.
    /// </summary>
    private void ChooseCamera(CinemachineVirtualCamera camera)
    {
        playCam.Priority = 10;
        defaultCam.Priority = 10;
        levelSelectCam.Priority = 10;
        optionsCam.Priority = 10;
        beatmapOptionsCam.Priority = 10;
        tournamentOptionsCamera.Priority = 10;

        camera.Priority = 15;
    }

    /// <summary>
    /// Called at the end of each camera blend: gives a screen impulse except in the play sub-state,
    /// and a short rumble on motor 0 at half strength for 0.1 seconds when rumble is on.
    /// </summary>
    private void CameraBlendFinished()
    {
        if (lvlselectState != LevelSelectState.PLAY)
        {
            impulseSource.GenerateImpulse();
        }

        if (FileStorage.options.GetRumble())
        {
            rewired.SetVibration(0, 0.5f, 0.1f);
        }
    }

    /// <summary>
    /// Stops the current preview with a fade-out and releases it, then creates a new instance for
    /// audioPath and sets its pitch to the song speed before starting it.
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
    /// Restarts the preview for the song last parsed by BeatmapParser.
    /// </summary>
    public void PlaySongPreview()
    {
        PlaySongPreview(songName);
    }

    /// <summary>
    /// Guarded by isValid, so calling it when no preview was created skips the stop and release
    /// calls.
    /// </summary>
    public void StopSongPreview()
    {
        if (songPreviewInstance.isValid())
        {
            songPreviewInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            songPreviewInstance.release();
        }
    }

    /// <summary>
    /// Same stop-and-release pattern as StopSongPreview, used for the menu music from OnDisable.
    /// </summary>
    public void StopMenuMusic()
    {
        if (menuMusicInstance.isValid())
        {
            menuMusicInstance.stop(STOP_MODE.ALLOWFADEOUT);
            menuMusicInstance.release();
        }
    }

    /// <summary>
    /// Same stop-and-release pattern for the train loop, also called from OnDisable.
    /// </summary>
    public void StopTrainLoop()
    {
        if (menuTrainLoopInstance.isValid())
        {
            menuTrainLoopInstance.stop(STOP_MODE.ALLOWFADEOUT);
            menuTrainLoopInstance.release();
        }
    }
}
