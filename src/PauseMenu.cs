/*
 * Drives the in-game pause menu, a record-shaped dial that slides and spins into view while the
 * game is paused. From it the player can resume or restart a song, change display and audio
 * options, or quit to the main menu. Update reads QuaroRaController's pause flags to choose
 * on-screen or off-screen targets, eases the menu toward them with unscaled time and, while
 * paused, calls SelectionInput and then OptionRender. SelectionInput turns Rewired presses into a
 * moved selection or a one-frame left/right step in subSelection, which OptionRender consumes in
 * the same frame. OptionRender is a state machine over subMenu: it restyles the highlighted entry,
 * sets rotation targets, applies option changes through FileStorage.options and saves them when
 * the options page is left.
 */
using Audio;
using FMODUnity;
using Rhythm;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PauseMenu : MonoBehaviour
{
    [Header("Sound Effects")]
    public EventReference spinAcceptEvent;
    public EventReference spinBackEvent;
    public EventReference acceptEvent;
    public EventReference selectEvent;

    [Header("Transforms")]
    public RectTransform record;
    public RectTransform pauseMenuParent;
    public Transform quitMenu;
    public Transform OptionsMenu;
    public Transform background;

    [Header("Music Info")]
    public TextMeshProUGUI SongName;
    public TextMeshProUGUI ArtistName;

    [Header("Text")]
    public TextMeshProUGUI resume;
    public TextMeshProUGUI save;
    public TextMeshProUGUI options;
    public TextMeshProUGUI quit;
    public TextMeshProUGUI quitYes;
    public TextMeshProUGUI quitNo;

    [Header("Options")]
    public TextMeshProUGUI Vsync;
    public TextMeshProUGUI VsyncSelect;
    public TextMeshProUGUI FPScap;
    public TextMeshProUGUI FPSSelect;
    public TextMeshProUGUI Volume;
    public Image VolumeSlider;
    public Image VolumeSliderParent;
    public TextMeshProUGUI Fullscreen;
    public TextMeshProUGUI FullscreenSelect;
    public TextMeshProUGUI Resolution;
    public TextMeshProUGUI ResolutionSelect;
    public TextMeshProUGUI MusicOffset;
    public TextMeshProUGUI MusicOffsetSelect;

    /// <summary>
    /// Index of the highlighted entry. OptionRender rebuilds it every frame with 3, 2 or 6 as the
    /// first argument, matching the menu shown (main page, quit prompt, options), and passes the
    /// current value through.
    /// </summary>
    private WrapCounter selection = new WrapCounter(3, 0);

    private RhythmController rhythmController;
    private Animator backgroundAnimator;

    // input player
    private Player rewired;

    // movement variables
    private Vector3 recordVelocity;
    /// <summary>
    /// Anchored position that pauseMenuParent eases toward: incomingTarget (-800, 0) while the main
    /// page is up, subOptionTarget (800, 0) for the quit or options page, and awayTarget (3000, 0)
    /// to move it off screen when unpaused.
    /// </summary>
    private Vector3 target;
    private Vector3 incomingTarget;
    private Vector3 awayTarget;
    private Vector3 subOptionTarget;

    /// <summary>
    /// Record spin target in degrees, paired with target: 0 on the main page, 180 on a sub page and
    /// 360 when hidden. rot eases toward rotTarget plus rotOffset.
    /// </summary>
    private float rotTarget;
    private float rot;
    private float incomingRotTarget;
    private float awayRotTarget;
    private float subOptionRotTarget;
    private float rotVelocity;
    /// <summary>
    /// Small per-entry tilt added to the spin target so the record turns a few degrees with the
    /// highlighted entry, for example -4 on Resume and 4 on Options.
    /// </summary>
    private float rotOffset;

    /// <summary>
    /// Page that OptionRender draws; PauseSubMenu.None is the main page. A change made inside the
    /// switch takes effect from the next frame's pass.
    /// </summary>
    private PauseSubMenu subMenu;

    // direction input switching
    private bool inputDelay;
    /// <summary>
    /// When true, on the options page, left/right change the highlighted setting through
    /// subSelection instead of moving selection.
    /// </summary>
    private bool splitInputDir;

    /// <summary>
    /// Whether the menu is currently shown, so the slide-in and slide-out transitions and their
    /// sounds fire once per pause rather than every frame.
    /// </summary>
    private bool loaded;

    // used for lerping back and forth
    private float optionsRot;
    private float optionsRotVel;

    /// <summary>
    /// Left/right step for this frame only: -1, 0 or 1. SelectionInput clears it at the start of
    /// each call, so a held direction changes an option once per press.
    /// </summary>
    private int subSelection;

    // options variables
    private bool setVsync;
    /// <summary>
    /// Frame-rate level from 0 to 4, where 4 is shown as no cap; labels for lower levels come from
    /// FileStorage.options.GetFrameRateByLevel.
    /// </summary>
    private int setFPS;
    private float setVolume;
    private bool setFullScreen;

    // resolution
    private int resSelection;

    // color cache
    private static readonly Color32 black = new Color32(0, 0, 0, 255);
    private static readonly Color32 white = new Color32(255, 255, 255, 255);

    // cache stuff
    bool hasUpdatedSongName;
    /// <summary>
    /// Guards so the song title, the artist and the game-over text are written once per component
    /// instance instead of every frame; Start is the only place they are reset.
    /// </summary>
    bool hasUpdatedGameOverText;
    /// <summary>
    /// Active scene name, read once in Start and compared each paused frame to choose the quit
    /// label.
    /// </summary>
    private string cachedSceneName;

    void Awake()
    {
        // Looks up shared objects once: the scene's RhythmController, the background Animator, and
        // Rewired player 0, whose input drives every menu action.
        rhythmController = FindObjectOfType<RhythmController>();
        backgroundAnimator = background.GetComponent<Animator>();
        rewired = ReInput.players.GetPlayer(0);
    }

    void Start()
    {
        // Fixed positions and spins for the three poses. The menu starts in the away pose, so it
        // stays off screen until the first pause.
        incomingTarget = new Vector3(-800, 0, 0);
        awayTarget = new Vector3(3000, 0, 0);
        subOptionTarget = new Vector3(800, 0, 0);

        awayRotTarget = 360;
        incomingRotTarget = 0;
        subOptionRotTarget = 180;

        target = awayTarget;

        rotTarget = awayRotTarget;

        // Seeds the working copies and labels from saved options, so the options page shows
        // current values before it is first opened.
        setVsync = FileStorage.options.isVSyncOn;
        setFPS = FileStorage.options.frameRateLevel;
        setFullScreen = FileStorage.options.isInFullscreen;
        setVolume = FileStorage.options.musicVolume;
        resSelection = FileStorage.options.resolutionIndex;
        ResolutionSelect.text = FileStorage.options.GetResolution().ToString();

        if (setFullScreen)
        {
            FullscreenSelect.text = "ON";
        }
        else
        {
            FullscreenSelect.text = "OFF";
        }

        if (setVsync)
        {
            VsyncSelect.text = "ON";
        }
        else
        {
            VsyncSelect.text = "OFF";
        }

        // A level of 4 or above reads as no cap; any other level shows its frame rate.
        if (setFPS >= 4)
        {
            FPSSelect.text = "NO CAP";
        }
        else
        {
            FPSSelect.text = FileStorage.options.GetFrameRateByLevel().ToString() + " FPS";
        }

        // The volume bar is drawn by scaling its parent on x, so a volume of 0.7 shows a bar at
        // 70% width.
        VolumeSliderParent.transform.localScale = new Vector3(setVolume, 1, 1);

        // The offset is stored in seconds and shown in whole milliseconds: 0.015 becomes 15,
        // displayed with a half-size ms suffix through TextMeshPro rich text.
        float offsetMS =
            Mathf.Round(FileStorage.options.rhythmTrackerPositionOffset * 1000f);

        MusicOffsetSelect.text = $"{offsetMS}<size=50%>ms";

        hasUpdatedSongName = false;
        hasUpdatedGameOverText = false;

        cachedSceneName = SceneManager.GetActiveScene().name;
    }

    void Update()
    {
        // Opening edge. On the first frame the game is paused and pausing is allowed, the menu
        // swings in and the background transition plays from its midpoint.
        if (QuaroRaController.inPauseMenu && !loaded && QuaroRaController.canPause)
        {
            loaded = true;
            target = incomingTarget;
            rotTarget = incomingRotTarget;
            backgroundAnimator.Play("Transition", -1, 0.5f);
            RuntimeManager.PlayOneShot(spinAcceptEvent);
        }

        else if (!QuaroRaController.inPauseMenu || !QuaroRaController.canPause)
        {
            // Closing edge. Once the game is unpaused or pausing is disallowed, the menu is sent
            // away only if it was shown, so the sound plays once.
            if (loaded)
            {
                loaded = false;
                target = awayTarget;
                rotTarget = awayRotTarget;
                backgroundAnimator.Play("TransitionAway");
                RuntimeManager.PlayOneShot(spinBackEvent);
            }
        }

        // All motion uses Time.unscaledDeltaTime, so the easing does not depend on Time.timeScale,
        // which resuming changes through SetTimeScale. Each of the three eases uses a smoothing
        // time of 0.1 seconds.
        rot = Mathf.SmoothDamp(rot, rotTarget + rotOffset, ref rotVelocity, 0.1f, Mathf.Infinity, Time.unscaledDeltaTime);
        // The options wheel eases its z angle toward optionsRot, which each options row sets to a
        // different angle so the highlighted row turns into place.
        OptionsMenu.transform.localEulerAngles = new Vector3(0, 0, Mathf.SmoothDamp(OptionsMenu.transform.localEulerAngles.z, optionsRot, ref optionsRotVel, 0.1f, Mathf.Infinity, Time.unscaledDeltaTime));
        pauseMenuParent.anchoredPosition = Vector3.SmoothDamp(pauseMenuParent.anchoredPosition, target, ref recordVelocity, 0.1f, Mathf.Infinity, Time.unscaledDeltaTime);
        record.localEulerAngles = new Vector3(0, 0, rot);

        // Input and page drawing run only while paused, after the movement step. SelectionInput
        // must run first so that OptionRender sees this frame's subSelection.
        if (QuaroRaController.inPauseMenu && QuaroRaController.canPause)
        {
            SelectionInput();
            OptionRender();
        }
    }

    /// <summary>
    /// Maps Rewired presses to navigation. Only the first matching branch runs per frame, checked
    /// in this order: negative vertical, positive vertical, positive horizontal, negative
    /// horizontal.
    /// </summary>
    void SelectionInput()
    {
        subSelection = 0;

        // The negative vertical direction moves to the next entry and the positive one to the
        // previous entry; each move plays the select sound.
        if (rewired.GetNegativeButtonDown("Vertical"))
        {
            selection.Incr();
            RuntimeManager.PlayOneShot(selectEvent);
        }
        else if (rewired.GetButtonDown("Vertical"))
        {
            selection.Decr();
            RuntimeManager.PlayOneShot(selectEvent);
        }
        else if (rewired.GetButtonDown("Horizontal"))
        {
            RuntimeManager.PlayOneShot(selectEvent);

            // Outside the options page, right also advances the selection. On the options page,
            // right becomes a +1 setting change and left a -1 change.
            if (!splitInputDir)
            {
                selection.Incr();
            }
            else
            {
                subSelection = 1;
            }
        }
        else if (rewired.GetNegativeButtonDown("Horizontal"))
        {
            RuntimeManager.PlayOneShot(selectEvent);

            if (!splitInputDir)
            {
                selection.Decr();
            }
            else
            {
                subSelection = -1;
            }
        }
    }

    /// <summary>
    /// Draws the active page and handles its confirm and back buttons. It runs every paused frame,
    /// so it first resets each page's styling and then highlights the selected entry, leaving that
    /// entry as the white one.
    /// </summary>
    private void OptionRender()
    {
        // Publishes through QuaroRaController.pausedState whether the player is on the main page
        // or in a sub page.
        if (subMenu == PauseSubMenu.None)
        {
            QuaroRaController.pausedState = PausedState.InPauseMenu;
        }
        else
        {
            QuaroRaController.pausedState = PausedState.InSubPauseMenu;
        }

        // The quit entry is relabeled per scene. Only the label changes; the Quit action below
        // opens the same prompt in every scene.
        if (cachedSceneName == "PracticeRoomRhythm")
        {
            quit.text = "CHANGE SETTINGS";
        }
        else if (cachedSceneName == "Tutorial")
        {
            quit.text = "SKIP";
        }
        else
        {
            quit.text = "QUIT";
        }

        // During a beatmap, the song title and artist come from the RhythmController's beatmap
        // metadata, and the first entry reads RESTART because confirming it retries the song.
        if (QuaroRaController.isPlayingBeatmap)
        {
            if (!hasUpdatedSongName)
            {
                SongName.text = rhythmController.beatmap.metadata.title;
                SongName.enabled = true;
                ArtistName.text = rhythmController.beatmap.metadata.artist;
                ArtistName.enabled = true;
                resume.text = "RESTART";
                hasUpdatedSongName = true;
            }

            if (!hasUpdatedGameOverText)
            {
                // Once health reaches zero, the title shows GAME OVER and the first entry reads
                // SKIP in a circuit progression or RESTART otherwise, matching what confirming it
                // does below.
                if (rhythmController.song.health <= 0f)
                {
                    resume.text = "";
                    SongName.text = "GAME OVER";
                    hasUpdatedGameOverText = true;

                    if (QuaroRaController.rhythmProgression is CircuitProgression)
                        resume.text = "SKIP";
                    else
                        resume.text = "RESTART";
                }
            }
        }
        else
        {
            SongName.enabled = false;
            ArtistName.enabled = false;
        }

        switch (subMenu)
        {
            // main menu
            case PauseSubMenu.None:

                // defaults
                target = incomingTarget;
                // Main page pose: the menu is on screen, the options wheel is parked at 100
                // degrees, left/right move the selection, and both sub pages are hidden.
                rotTarget = incomingRotTarget;
                optionsRot = 100;
                splitInputDir = false;
                selection = new WrapCounter(3, selection.value);

                // All three entries are reset to black, unrotated and unscaled before the selected
                // one is enlarged, tilted and turned white.
                resume.transform.localEulerAngles = Vector3.zero;
                resume.color = black;
                options.transform.localEulerAngles = Vector3.zero;
                options.color = black;
                quit.transform.localEulerAngles = Vector3.zero;
                quit.color = black;
                quitMenu.gameObject.SetActive(false);
                OptionsMenu.gameObject.SetActive(false);
                resume.transform.localScale = Vector3.one;
                options.transform.localScale = Vector3.one;
                quit.transform.localScale = Vector3.one;

                // failed song, massage selection to go to the next song
                if (QuaroRaController.isPlayingBeatmap && resume.text == "" && selection == 0)
                    selection.value = 1;

                switch ((PauseMainAction)selection.value)
                {
                    case PauseMainAction.Resume:

                        rotOffset = -4;
                        resume.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
                        resume.transform.localEulerAngles = new Vector3(0, 0, 5);
                        resume.color = white;

                        if (rewired.GetButtonDown("Interact"))
                        {
                            // Confirming Resume clears the paused state and starts restoring the
                            // time scale through SetTimeScale. In a beatmap it also retries the
                            // song, or, after a game over in a circuit, moves on to the next
                            // stage.
                            QuaroRaController.pausedState = PausedState.None;
                            QuaroRaController.SetTimeScale(QuaroRaController.approachTimeScale, 5f);

                            if (QuaroRaController.isPlayingBeatmap)
                            {
                                if (rhythmController.song.health <= 0f)
                                {
                                    if (QuaroRaController.rhythmProgression is CircuitProgression circuitProgression)
                                    {
                                        circuitProgression.GotoNextStage();
                                    }
                                    else
                                    {
                                        QuaroRaController.rhythmProgression.Retry();
                                    }
                                }
                                else
                                {
                                    QuaroRaController.rhythmProgression.Retry();
                                }
                            }
                        }

                        break;
                    case PauseMainAction.Options:

                        rotOffset = 4;
                        options.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
                        options.transform.localEulerAngles = new Vector3(0, 0, 5);
                        options.color = white;

                        if (rewired.GetButtonDown("Interact"))
                        {
                            RuntimeManager.PlayOneShot(spinAcceptEvent);
                            // Entering the options page reloads the working copies and labels from
                            // saved options and starts on row 0, resolution.
                            subMenu = PauseSubMenu.Options;

                            // defaults
                            selection.value = 0;
                            setVsync = FileStorage.options.isVSyncOn;
                            setFPS = FileStorage.options.frameRateLevel;
                            setFullScreen = FileStorage.options.isInFullscreen;
                            setVolume = FileStorage.options.musicVolume;

                            // The saved index is clamped into the range of Screen.resolutions
                            // before it indexes the array; for example, index 7 with 5 resolutions
                            // becomes 4.
                            int numResolutions = Screen.resolutions.Length;
                            resSelection = Mathf.Clamp(FileStorage.options.resolutionIndex, 0, numResolutions - 1);

                            ResolutionSelect.text = Screen.resolutions[resSelection].ToString();

                            FPSSelect.text = setFPS == 4
                                ? "NO CAP"
                                : $"{FileStorage.options.GetFrameRateByLevel()} FPS";

                            FullscreenSelect.text = setFullScreen
                                ? "ON"
                                : "OFF";

                            VsyncSelect.text = setVsync
                                ? "ON"
                                : "OFF";

                            MusicOffsetSelect.text =
                                Mathf.Round(FileStorage.options.rhythmTrackerPositionOffset * 1000f).ToString() + "<size=50%>ms";
                        }

                        break;
                    case PauseMainAction.Quit:

                        rotOffset = 4;
                        quit.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
                        quit.transform.localEulerAngles = new Vector3(0, 0, -5);
                        quit.color = white;

                        if (rewired.GetButtonDown("Interact"))
                        {
                            RuntimeManager.PlayOneShot(spinAcceptEvent);
                            subMenu = PauseSubMenu.Quit;
                            // Opens the yes/no quit prompt with a two-entry selection starting at
                            // 1.
                            selection = new WrapCounter(2, 1);
                        }

                        break;
                }

                break;

            // quit
            case PauseSubMenu.Quit:

                // Quit page: the menu moves to the sub-page pose and the prompt is shown. Both
                // answers are reset to black before the selected one is highlighted.
                quitMenu.gameObject.SetActive(true);

                target = subOptionTarget;
                rotTarget = subOptionRotTarget;
                selection = new WrapCounter(2, selection.value);
                quitYes.transform.localEulerAngles = Vector3.zero;
                quitYes.color = black;
                quitNo.transform.localEulerAngles = Vector3.zero;
                quitNo.color = black;
                quitNo.transform.localScale = Vector3.one;
                quitYes.transform.localScale = Vector3.one;

                // Cancel or Back returns to the main page from the next frame on.
                if (rewired.GetButtonDown("Cancel") || rewired.GetButtonDown("Back"))
                {
                    RuntimeManager.PlayOneShot(spinBackEvent);
                    subMenu = PauseSubMenu.None;
                }

                switch ((PauseQuitAction)selection.value)
                {
                    case PauseQuitAction.No:

                        rotOffset = 0;
                        quitNo.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
                        quitNo.transform.localEulerAngles = new Vector3(0, 0, 5);
                        quitNo.color = white;

                        if (rewired.GetButtonDown("Interact"))
                        {
                            RuntimeManager.PlayOneShot(spinBackEvent);
                            subMenu = PauseSubMenu.None;
                            // Answering No returns to the main page and resets selection to 1; the
                            // main page rebuilds it with three entries on the next frame.
                            selection = new WrapCounter(2, 1);
                        }
                        break;

                    case PauseQuitAction.Yes:

                        rotOffset = 4;
                        quitYes.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
                        quitYes.transform.localEulerAngles = new Vector3(0, 0, -5);
                        quitYes.color = white;

                        if (rewired.GetButtonDown("Interact"))
                        {
                            // Answering Yes stops the background music and loads the main menu
                            // scene.
                            BackgroundMusicController.Stop(true);
                            LevelManager.LoadLevel(QuaroRaController.mainMenuScene);
                        }
                        break;
                }

                break;

            // options
            case PauseSubMenu.Options:

                // Options page: the menu takes the sub-page pose, the wheel is shown, and
                // left/right are routed to subSelection so they change the highlighted setting.
                target = subOptionTarget;
                rotTarget = subOptionRotTarget;
                OptionsMenu.gameObject.SetActive(true);
                splitInputDir = true;

                // Every label goes black before the selected row's pair is turned white below.
                Vsync.color = black;
                VsyncSelect.color = black;
                FPScap.color = black;
                FPSSelect.color = black;
                Volume.color = black;
                VolumeSlider.color = black;
                Fullscreen.color = black;
                FullscreenSelect.color = black;
                Resolution.color = black;
                ResolutionSelect.color = black;
                MusicOffset.color = black;
                MusicOffsetSelect.color = black;

                selection = new WrapCounter(6, selection.value);

                // Rows 0 to 5 are resolution, fullscreen, VSync, frame cap, volume and music
                // offset. Each row sets the record tilt (15 down to 0 in steps of 3) and the wheel
                // angle (about 360 down to 310 in steps of 10), and applies a change at once when
                // subSelection is non-zero.
                switch (selection)
                {
                    case 0:

                        rotOffset = 15;
                        optionsRot = 360 - 0.1f; // fix for funny circuit appearing like for multiple frames

                        ResolutionSelect.color = white;
                        Resolution.color = white;

                        if (subSelection != 0)
                        {
                            // The resolution index wraps at both ends: stepping left from 0 goes
                            // to the last resolution, and stepping right past the last goes back
                            // to 0.
                            resSelection += subSelection;
                            if (resSelection < 0)
                                resSelection = Screen.resolutions.Length - 1;
                            if (resSelection >= Screen.resolutions.Length)
                                resSelection = 0;

                            // The new index is applied immediately through FileStorage.options,
                            // and the label is read back from Screen.resolutions at that index.
                            FileStorage.options.SetAndApplyResolutionIndex(resSelection);

                            ResolutionSelect.text = Screen.resolutions.GetValue(resSelection).ToString();
                        }

                        break;

                    case 1:

                        rotOffset = 12;
                        optionsRot = 350;

                        Fullscreen.color = white;
                        FullscreenSelect.color = white;

                        if (subSelection != 0)
                        {
                            // Either direction toggles fullscreen, and the bool is passed on as 1
                            // or 0.
                            setFullScreen = !setFullScreen;

                            FileStorage.options.SetAndApplyIsInFullscreen(setFullScreen
                                ? 1
                                : 0);

                            FullscreenSelect.text = setFullScreen
                                ? "ON"
                                : "OFF";
                        }

                        break;

                    case 2:

                        rotOffset = 9;
                        optionsRot = 340;

                        Vsync.color = white;
                        VsyncSelect.color = white;

                        if (subSelection != 0)
                        {
                            setVsync = !setVsync;
                            FileStorage.options.SetAndApplyVSyncMode(setVsync ? 1 : 0);
                            VsyncSelect.text = setVsync ? "ON" : "OFF";
                        }

                        break;

                    case 3:

                        rotOffset = 6;
                        optionsRot = 330;

                        FPScap.color = white;
                        FPSSelect.color = white;

                        if (subSelection != 0)
                        {
                            // The frame-rate level is clamped, not wrapped: left at 0 stays at 0,
                            // and right at 4 (no cap) stays at 4.
                            setFPS += subSelection;
                            setFPS = Mathf.Clamp(setFPS, 0, 4);
                            FileStorage.options.SetAndApplyFrameRateLevel(setFPS);

                            if (setFPS == 4)
                            {
                                FPSSelect.text = "NO CAP";
                            }
                            else
                            {
                                FPSSelect.text = FileStorage.options.GetFrameRateByLevel().ToString() + " FPS";
                            }
                        }

                        break;

                    case 4:

                        rotOffset = 3;
                        optionsRot = 320;

                        Volume.color = white;
                        VolumeSlider.color = white;

                        if (subSelection != 0)
                        {
                            // Volume moves in steps of 0.1 and is clamped to 0..1, so 0.95 plus
                            // one step gives 1.
                            setVolume += subSelection * 0.1f;
                            setVolume = Mathf.Clamp(setVolume, 0f, 1f);
                            FileStorage.options.SetAndApplyMusicVolume(setVolume);
                        }

                        break;

                    case 5:

                        rotOffset = 0;
                        optionsRot = 310;

                        MusicOffset.color = white;
                        MusicOffsetSelect.color = white;

                        if (subSelection == 1)
                        {
                            // The offset changes by 0.005 seconds (5 ms) per press and is written
                            // straight into FileStorage.options rather than through a SetAndApply
                            // call; no limit is applied in either direction.
                            FileStorage.options.rhythmTrackerPositionOffset += 0.005f;
                        }
                        else if (subSelection == -1)
                        {
                            FileStorage.options.rhythmTrackerPositionOffset -= 0.005f;
                        }

                        if (subSelection != 0)
                        {
                            MusicOffsetSelect.text =
                                Mathf.Round(FileStorage.options.rhythmTrackerPositionOffset * 1000f).ToString() + "<size=50%>ms";
                        }

                        break;
                }

                // The volume bar is rescaled every frame on this page, so it follows setVolume
                // after any change.
                VolumeSliderParent.transform.localScale = new Vector3(setVolume, 1, 1);

                if (rewired.GetButtonDown("Cancel") || rewired.GetButtonDown("Back"))
                {
                    RuntimeManager.PlayOneShot(spinBackEvent);
                    subMenu = PauseSubMenu.None;
                    // Leaving the options page saves both settings and options. Changes were
                    // already applied while browsing, so backing out keeps them.
                    FileStorage.SaveSettings();
                    FileStorage.SaveOptions();
                    Debug.Log("Saved system options");
                }

                break;
        }
    }

    private void Update_Main()
    {

    }

    private void Update_Options()
    {

    }

    private void Update_Quit()
    {

    }
}
