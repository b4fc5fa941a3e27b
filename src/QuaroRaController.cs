/*
 * The game's state between scenes. The component sits on the persistent object tagged "QuaroRa"
 * (kept by DontDestroyOnLoad), but everything it keeps is static so any script can read it. Each
 * frame it notes the type of the controller last used and opens or closes the pause menu and the
 * journal from the pause and journal buttons. While paused outside a scene transition it holds the
 * time scale at 0; otherwise it eases the time scale toward approachTimeScale on unscaled time.
 * It also carries the current dialogue view, the last song's results, the beatmap options the
 * menus cycle through, and the item index that story progress is built from.
 */
using System.Collections.Generic;
using System.IO;
using Rewired;
using Rhythm;
using UnityEngine;
using Yarn.Unity;

public class QuaroRaController : MonoBehaviour
{
    public const string mainMenuScene = "C2_MainMenu";

    // flow
    public static IProgression rhythmProgression;
    public static bool isPlayingBeatmap;
    public static bool returnFromArcade;
    public static bool inTransition;
    public static bool inMinigame;
    public static bool playerCanMove = true;
    public static bool canPause = true;

    // pause
    public static PausedState pausedState;
    public static bool isPaused => pausedState != PausedState.None;
    public static bool inPauseMenu => pausedState == PausedState.InPauseMenu || pausedState == PausedState.InSubPauseMenu;
    public static bool inJournal => pausedState == PausedState.InJournal || pausedState == PausedState.InJournalNotification;
    public static bool inJournalNotification => pausedState == PausedState.InJournalNotification;

    // time scale
    public static float approachTimeScale = 1f;
    private static float approachRate;
    private static bool timeScaleHeld;

    // rate the time scale returns at after a pause, as PauseMenu's resume asks
    private const float resumeRate = 5f;

    // dialogue
    public static DialogueSpeechBubbleView mainDialogueView;
    // A new dialogue may start only when none runs: DialoguePlayer restarts its trigger's dialogue
    // on Interact while this holds, so it must not hold while a dialogue is being advanced
    public static bool mainDialogueViewIsStoppable => mainDialogueView == null;
    public static HashSet<DialogueSpeaker> currentSpeakers = new HashSet<DialogueSpeaker>();
    public static float dialogueScaleFactor = 1f;

    // input
    public static ControllerType currentControllerType = ControllerType.Keyboard;
    public static bool usingJoystick => currentControllerType == ControllerType.Joystick;

    private static bool _updateKeybindText;
    private static int updateKeybindTextFrame;

    /// <summary>
    /// Stays set through the whole frame after the last time it was set, so every
    /// KeybindTextReplace sees it once, then clears.
    /// </summary>
    public static bool updateKeybindText
    {
        get { return _updateKeybindText; }
        set
        {
            _updateKeybindText = value;
            updateKeybindTextFrame = Time.frameCount;
        }
    }

    // results of the last song
    public static int prevScore;
    public static int prevMaxCombo;
    public static int prevPerfect;
    public static int prevGreat;
    public static int prevGood;
    public static int prevOk;
    public static int prevBarely;
    public static int prevMiss;
    public static float prevAccuracy;
    public static float prevAvgLatency;
    public static bool prevFail;
    public static string prevSongTitle;
    public static string prevSongName;
    public static string prevSongDiff;

    public static SteamScript steam;

    private static ItemIndex _itemIndex;

    /// <summary>
    /// Loaded on first use, so it is there before any profile builds its story progress.
    /// </summary>
    public static ItemIndex itemIndex
    {
        get
        {
            if (_itemIndex == null)
            {
                _itemIndex = Resources.Load<ItemIndex>("ItemIndex");
            }
            return _itemIndex;
        }
    }

    private static QuaroRaController instance;

    private Player rewired;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            steam = GetComponent<SteamScript>();
        }

        rewired = ReInput.players.GetPlayer(0);
    }

    void Update()
    {
        if (instance != this)
        {
            return;
        }

        Controller controller = rewired.controllers.GetLastActiveController();
        if (controller != null)
        {
            currentControllerType = controller.type;
        }

        UpdatePausedState();
    }

    void LateUpdate()
    {
        if (instance != this)
        {
            return;
        }

        // Every KeybindTextReplace has had a frame's Update with it set
        if (_updateKeybindText && Time.frameCount > updateKeybindTextFrame)
        {
            _updateKeybindText = false;
        }

        if (isPaused && !inTransition)
        {
            Time.timeScale = 0f;
            timeScaleHeld = true;
            return;
        }

        if (timeScaleHeld)
        {
            timeScaleHeld = false;
            if (approachRate == 0f)
            {
                approachRate = resumeRate;
            }
        }

        if (approachRate != 0f)
        {
            Time.timeScale = Mathf.MoveTowards(Time.timeScale, approachTimeScale, approachRate * Time.unscaledDeltaTime);
            if (Time.timeScale == approachTimeScale)
            {
                approachRate = 0f;
            }
        }
    }

    /// <summary>
    /// Cancel opens the pause menu and Quests the journal, where the scene has one and pausing is
    /// allowed; Cancel or Back close either, and Quests closes the journal. Sub-menus and
    /// notifications are left to PauseMenu and QuestJournalController.
    /// </summary>
    private void UpdatePausedState()
    {
        bool cancel = rewired.GetButtonDown("Cancel");
        bool back = rewired.GetButtonDown("Back");
        bool quests = rewired.GetButtonDown("Quests");

        switch (pausedState)
        {
            case PausedState.None:
                if (!canPause)
                {
                    break;
                }

                if (cancel && FindObjectOfType<PauseMenu>() != null)
                {
                    pausedState = PausedState.InPauseMenu;
                }
                else if (quests && FindObjectOfType<QuestJournalController>() != null)
                {
                    pausedState = PausedState.InJournal;
                }
                break;

            case PausedState.InPauseMenu:
                if (cancel || back)
                {
                    pausedState = PausedState.None;
                }
                break;

            case PausedState.InJournal:
                if (quests || cancel || back)
                {
                    pausedState = PausedState.None;
                }
                break;
        }
    }

    /// <summary>
    /// A rate of 0 sets the time scale at once; any other rate moves it toward the target by that
    /// much per second of unscaled time.
    /// </summary>
    public static void SetTimeScale(float target, float rate)
    {
        approachTimeScale = target;
        approachRate = rate;

        if (rate == 0f)
        {
            Time.timeScale = target;
        }
    }

    public static void StopCurrentDialogue()
    {
        if (mainDialogueView != null)
        {
            DialogueRunner runner = mainDialogueView.GetComponentInParent<DialogueRunner>();
            if (runner != null)
            {
                runner.Stop();
            }

            foreach (QuaroRa.SpeechBubbleController bubble in mainDialogueView.speechBubbles)
            {
                bubble.Kill();
            }
            mainDialogueView.speechBubbles.Clear();
            mainDialogueView.optionBubble = null;
        }

        mainDialogueView = null;
        playerCanMove = true;
    }

    // beatmap options
    public static int GetAssistMode()
    {
        return FileStorage.beatmapOptions.useAssistModeIndex;
    }

    public static void SetAssistMode(int value)
    {
        FileStorage.beatmapOptions.useAssistModeIndex = value;
    }

    public static int GetSongSpeed()
    {
        return FileStorage.beatmapOptions.songSpeedIndex;
    }

    public static void SetSongSpeed(int value)
    {
        FileStorage.beatmapOptions.songSpeedIndex = value;
    }

    public static int GetScrollSpeedIndex()
    {
        return FileStorage.beatmapOptions.scrollSpeedIndex;
    }

    public static void SetScrollSpeed(int value)
    {
        FileStorage.beatmapOptions.scrollSpeedIndex = value;
    }

    public static int GetNoFail()
    {
        return FileStorage.beatmapOptions.noFailIndex;
    }

    public static void SetNoFail(int value)
    {
        FileStorage.beatmapOptions.noFailIndex = value;
    }

    /// <summary>
    /// The story songs, in the order of the saved progress's songStats.
    /// </summary>
    public static SongDefinitions GetFullStorySongList()
    {
        return Resources.Load<SongDefinitions>("FullStorySongList");
    }

    /// <summary>
    /// Clears the variables and the PlayerPrefs fallbacks, and rebuilds the story progress with
    /// its default unlocks.
    /// </summary>
    public static void ResetAllProgress()
    {
        FileStorage.ResetProgress();
        File.Delete(FileStorage.profile.progressPath);
        FileStorage.profile.LoadProgress();
    }
}
