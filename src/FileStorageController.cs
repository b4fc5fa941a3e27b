/*
 * Keeps game settings and save profiles on disk under Application.persistentDataPath. On Awake the
 * single FileStorageController reads or creates the system options JSON and applies it. It then
 * reads the profile order list and loads the first profile, and creates a "Default" profile when
 * the list or folder is missing. Every frame, and once more on destroy, it writes the current
 * profile's variables or progress only when their change flags are set. StoryProgress stores song
 * and item state in a small binary file, and SystemOptions holds each setting along with the calls
 * that push it into audio, input, quality and screen state.
 */
using RhythmTool;
using Rewired;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

/// <summary>
/// Awake fetches the variable storage with GetComponent, and this attribute makes sure that
/// component is on the same object.
/// </summary>
[RequireComponent(typeof(DialogueVariableStorageController))]
public class FileStorageController : MonoBehaviour
{
    public const string ProfilesFolder = "PROFILES";
    public const string SystemFolder = "SYSTEM";
    public const string SystemOptionsFilename = "system-options.json";
    public const string ProfileOrderFilename = "profile-order.json";

    public const int ProfileVersion = 1;
    public const int OptionsVersion = 1;

    /// <summary>
    /// Set by the first instance to run Awake; any later instance destroys its own GameObject.
    /// </summary>
    static public FileStorageController instance;

    static public readonly Guid DebugGuid = new Guid("940db7ee-69cf-43b3-b1f2-2a99a96f5775");

    [Tooltip("Use this only in dev scenes")]
    public bool loadDebugSave = false;
    [HideInInspector]
    public DialogueVariableStorageController variablesController;

    /// <summary>
    /// Filled in Awake: the options file sits in the SYSTEM folder and the order list in the
    /// PROFILES folder.
    /// </summary>
    string profilesPath;
    string systemPath;
    string optionsPath;
    string profileOrderPath;

    [HideInInspector]
    public SystemOptions options;
    [HideInInspector]
    public ProfileFolderList profiles;

    /// <summary>
    /// The profile that Update and OnDestroy save; CreateNewProfile and LoadProfile replace it.
    /// </summary>
    [HideInInspector]
    public ProfileInfo profile;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            // Only the registered instance listens for scene loads, so the resolution is
            // re-applied once per load.
            SceneManager.sceneLoaded += OnLevelFinishedLoading;
        }
        else
        {
            Destroy(gameObject);
        }

        variablesController = GetComponent<DialogueVariableStorageController>();

        profilesPath = Path.Combine(Application.persistentDataPath, ProfilesFolder);
        systemPath = Path.Combine(Application.persistentDataPath, SystemFolder);
        optionsPath = Path.Combine(systemPath, SystemOptionsFilename);
        profileOrderPath = Path.Combine(profilesPath, ProfileOrderFilename);

        // An existing options file is read back, and fields it lacks are patched before the
        // settings are applied.
        if (Directory.Exists(systemPath) && File.Exists(optionsPath))
        {
            string contents = File.ReadAllText(optionsPath);
            options = JsonUtility.FromJson<SystemOptions>(contents);

            options.CheckForUninitializedVariables(OptionsVersion);
            options.ApplyOptions();
        }
        else
        {
            // First run: defaults come from PlayerPrefs, are applied, and are then written, so the
            // next start takes the read branch above.
            Directory.CreateDirectory(systemPath);

            options = new SystemOptions();
            options.FillDefaults(OptionsVersion);

            options.ApplyOptions();
            File.WriteAllText(optionsPath, JsonUtility.ToJson(options));
        }

        if (Directory.Exists(profilesPath))
        {
            try
            {
                // A missing or unreadable order file throws and lands in the catch, which starts
                // an empty list with a fresh Default profile.
                string contents = File.ReadAllText(profileOrderPath);
                profiles = JsonUtility.FromJson<ProfileFolderList>(contents);
            }
            catch
            {
                profiles.folders = new List<string>();
                CreateNewProfile("Default");
            }

            // Index 0 is the profile LoadProfile last moved to the front, so the last one used is
            // reopened; after the catch path this reloads the Default profile just written.
            LoadProfile(0, true);
        }
        else
        {
            // No profiles folder yet: CreateNewProfile both writes the Default profile and makes
            // it current, so nothing needs loading here.
            Directory.CreateDirectory(profilesPath);
            profiles.folders = new List<string>();
            CreateNewProfile("Default");
        }
    }

    void OnDestroy()
    {
        // Unsubscribe only when this is the registered instance, since a destroyed duplicate never
        // subscribed.
        if (instance == this)
        {
            SceneManager.sceneLoaded -= OnLevelFinishedLoading;
        }

        // Save once on close
        if (profile.variables.dirty)
        {
            profile.variables.dirty = false;
            profile.SaveVariables();
        }

        // Same flush as Update, so a change made on the last frame still reaches disk.
        if (profile.progress.hasChanged)
        {
            profile.SaveProgress();

            profile.progress.hasChanged = false;
        }
    }

    void Update()
    {
        // Save only if data has changed and by at least one frame so as
        // to make sure that variable and other profile updates can catch up
        if (profile.variables.dirty)
        {
            // The variables flag is cleared before its save and the progress flag after its save;
            // in both cases one save clears one pending change.
            profile.variables.dirty = false;
            profile.SaveVariables();
        }

        if (profile.progress.hasChanged)
        {
            profile.SaveProgress();

            profile.progress.hasChanged = false;
        }
    }

    void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
    {
        // Only the resolution is re-applied per scene; the other options are applied once in Awake
        // and then by their own setters.
        options.ApplyResolution();
    }

    /// <summary>
    /// Builds the same path as the profilesPath field without needing an instance.
    /// </summary>
    public static string GetProfilesPath()
    {
        return Path.Combine(Application.persistentDataPath, ProfilesFolder);
    }

    public static string GetProfileOrderPath(string profilesPath)
    {
        return Path.Combine(profilesPath, ProfileOrderFilename);
    }

    /// <summary>
    /// Overwrites the options file with the current fields as JSON; the setters only change memory,
    /// so this call is what persists them.
    /// </summary>
    public void SaveSettings()
    {
        File.WriteAllText(optionsPath, JsonUtility.ToJson(options));
    }

    public void SaveProfileList()
    {
        File.WriteAllText(profileOrderPath, JsonUtility.ToJson(profiles));
    }

    public void SaveProfile()
    {
        profile.SaveAll();
    }

    /// <summary>
    /// Makes the new profile current and writes its folder and files before adding it to the order
    /// list and saving that list.
    /// </summary>
    public ProfileInfo CreateNewProfile(string name)
    {
        profile = new ProfileInfo(name, ProfileVersion);
        profile.FillPaths(profilesPath);
        profile.CreateDirectory();
        profile.SaveAll();

        profiles.AddProfile(profile);
        SaveProfileList();

        return profile;
    }

    /// <summary>
    /// An out-of-range index, including any index on an empty list, leaves the current profile
    /// unchanged. Folder names must be GUIDs in the hyphenated "D" form (32 hex digits grouped
    /// 8-4-4-4-12), or ParseExact throws.
    /// </summary>
    public void LoadProfile(int index = 0, bool makeFirst = true)
    {
        if (index >= 0 && index < profiles.folders.Count)
        {
            var guid = Guid.ParseExact(profiles.folders[index], "D");
            profile = new ProfileInfo(guid);
            profile.FillPaths(profilesPath);
            profile.LoadAll();

            // Moving the loaded profile to the front and saving the order makes Awake's
            // LoadProfile(0) open it on the next launch.
            if (makeFirst && index != 0)
            {
                profiles.MakeProfileFirst(profile);
                SaveProfileList();
            }
        }
    }
}

/// <summary>
/// Unlock and play state for one profile; hasChanged marks it for the controller's next frame save.
/// </summary>
public class StoryProgress
{
    public SongStats[] songStats;
    public ItemState[] itemStates;

    public bool hasChanged = false;

    /// <summary>
    /// Song entries start at their default values; item entries copy their names from the item
    /// index in the same order and start locked.
    /// </summary>
    public StoryProgress(int songCount, ItemIndex itemIndex)
    {
        this.songStats = new SongStats[songCount];

        this.itemStates = new ItemState[itemIndex.items.Count];
        for (int i = 0; i < this.itemStates.Length; ++i)
        {
            this.itemStates[i].name = itemIndex.items[i].itemName;
            this.itemStates[i].isUnlocked = false;
        }
    }

    /// <summary>
    /// Returns false without touching state when the file is absent. The layout matches Save: an
    /// int32 song count, then a bool and an int32 per song, then an int32 item count, then a bool
    /// and a length-prefixed string per item.
    /// </summary>
    public bool LoadAndApply(string FilePath)
    {
        if (File.Exists(FilePath))
        {
            using (Stream fileStream = File.Open(FilePath, FileMode.Open))
            {
                using (BinaryReader binaryReader = new BinaryReader(fileStream))
                {
                    int count;

                    count = binaryReader.ReadInt32();
                    // Songs are restored by position, so songStats must hold at least as many
                    // entries as the file lists.
                    for (int i = 0; i < count; ++i)
                    {
                        songStats[i].isUnlocked = binaryReader.ReadBoolean();
                        songStats[i].playCount = binaryReader.ReadInt32();
                    }

                    count = binaryReader.ReadInt32();
                    for (int i = 0; i < count; ++i)
                    {
                        bool isUnlocked = binaryReader.ReadBoolean();
                        string name = binaryReader.ReadString();

                        // Items are matched by name rather than position, so reordered items keep
                        // their state and names no longer in the index are skipped.
                        for (int j = 0; j < itemStates.Length; ++j)
                        {
                            if (itemStates[j].name == name)
                            {
                                itemStates[j].isUnlocked = isUnlocked;
                                break;
                            }
                        }
                    }
                }
            }

            return true;
        }

        return false;
    }

    public void Save(string FilePath)
    {
        // FileMode.Create truncates an existing file, so each save replaces the whole file.
        using (Stream fileStream = File.Open(FilePath, FileMode.Create))
        {
            using (BinaryWriter binaryWriter = new BinaryWriter(fileStream))
            {
                binaryWriter.Write(songStats.Length);
                for (int i = 0; i < songStats.Length; ++i)
                {
                    binaryWriter.Write(songStats[i].isUnlocked);
                    binaryWriter.Write(songStats[i].playCount);
                }

                binaryWriter.Write(itemStates.Length);
                for (int i = 0; i < itemStates.Length; ++i)
                {
                    // The bool goes before the name, the same order LoadAndApply reads them in.
                    binaryWriter.Write(itemStates[i].isUnlocked);
                    binaryWriter.Write(itemStates[i].name);
                }
            }
        }
    }

}

/// <summary>
/// Serializable so JsonUtility can write and read its public fields; the methods push those values
/// into FMOD, Rewired, QualitySettings and Screen.
/// </summary>
[System.Serializable]
public class SystemOptions
{
    public int fileVersion;

    public float musicVolume;
    public float sfxVolume;

    public int frameRateLevel;
    public int qualityLevel;

    public int resolutionIndex;
    public Boolean isInFullscreen;

    public bool useExclusiveFullscreen;
    public Boolean isVSyncOn;

    public Boolean shouldAudioMuteWhenOutOfFocus;
    public Boolean shouldReduceMotion;

    public Boolean isMeasureBarsOn;
    public Boolean isBGBarsOn;
    public Boolean isReticleOn;

    public Boolean canScreenShake;
    public Boolean canScreenTilt;
    public Boolean canScreenZoom;

    public Boolean isPostEffectsOn;
    public Boolean isVhsFilterOn;

    public int backgroundDimAmount;

    public int keyboardLayoutIndex;
    public int gamepadLayoutIndex;

    public Vector2 joystickLookSensitivity;
    public Vector2 mouseLookSensitivity;

    public float rhythmTrackerPositionOffset;
    public CameraSwapMode cameraSwapMode;
    public RumbleMode rumbleMode;

    public CombatSfxStyle combatSfxStyle;

    /// <summary>
    /// Seeds each setting from its PlayerPrefs key, falling back to the given value when the key is
    /// absent; integer flags count as true when above 0.
    /// </summary>
    public void FillDefaults(int version)
    {
        musicVolume = PlayerPrefs.GetFloat("MusicVolume", 1.0f);
        sfxVolume = PlayerPrefs.GetFloat("SFXVolume", 1.0f);

        frameRateLevel = PlayerPrefs.GetInt("FramerateTier", 4);
        qualityLevel = PlayerPrefs.GetInt("QualityLevel", 4);

        isInFullscreen = PlayerPrefs.GetInt("Fullscreen", 1) > 0;
        useExclusiveFullscreen = false;
        isVSyncOn = PlayerPrefs.GetInt("Vsync", 0) > 0;

        keyboardLayoutIndex = PlayerPrefs.GetInt("Controls", 0);
        gamepadLayoutIndex = PlayerPrefs.GetInt("ControlsGamepad", 0);

        rhythmTrackerPositionOffset = PlayerPrefs.GetFloat("PlayerTimingOffset", 0.0f);

        rumbleMode = (RumbleMode)PlayerPrefs.GetInt("RumbleMode", 1);

        shouldAudioMuteWhenOutOfFocus = false;
        shouldReduceMotion = PlayerPrefs.GetInt("ReduceMotion", 1) > 0;

        canScreenShake = PlayerPrefs.GetInt("ScreenShake", 1) > 0;
        canScreenTilt = PlayerPrefs.GetInt("ScreenTilt", 1) > 0;
        canScreenZoom = PlayerPrefs.GetInt("ScreenZoom", 1) > 0;

        isPostEffectsOn = PlayerPrefs.GetInt("PostEffects", 1) > 0;
        isVhsFilterOn = PlayerPrefs.GetInt("VHSFilter", 1) > 0;

        // The stored float is rounded and then clamped, e.g. 42.6 becomes 43 and 130 becomes 100.
        backgroundDimAmount = Mathf.Clamp(Mathf.RoundToInt(PlayerPrefs.GetFloat("BackgroundDim", 0f)), 0, 100);
        combatSfxStyle = (CombatSfxStyle)PlayerPrefs.GetInt("SFXVary", 0);

        isMeasureBarsOn = true;
        isBGBarsOn = true;
        isReticleOn = true;

        // This isn't really a setting right now
        cameraSwapMode = CameraSwapMode.ZoomOut;

        joystickLookSensitivity = new Vector2(5, 5);
        mouseLookSensitivity = new Vector2(5, 5);

        // Picks the entry of Screen.resolutions whose width, height and refresh rate all equal the
        // current ones; with no match the last entry stays chosen, e.g. index 4 of 5.
        Resolution defaultResolution = Screen.currentResolution;
        Resolution[] allResolutions = Screen.resolutions;
        resolutionIndex = allResolutions.Length - 1;
        for (int i = 0; i < allResolutions.Length; ++i)
        {
            bool isSameWidth = defaultResolution.width == allResolutions[i].width;
            bool isSameHeight = defaultResolution.height == allResolutions[i].height;
            bool isSameRefreshRate = defaultResolution.refreshRate == allResolutions[i].refreshRate;

            if (isSameWidth && isSameHeight && isSameRefreshRate)
            {
                resolutionIndex = i;
                break;
            }
        }

        fileVersion = version;
    }

    /// <summary>
    /// JsonUtility leaves fields missing from the file at zero, so a zero sensitivity is reset to 5
    /// on each axis; the version is then stamped as current.
    /// </summary>
    public void CheckForUninitializedVariables(int version)
    {
        if (joystickLookSensitivity == Vector2.zero)
        {
            joystickLookSensitivity = new Vector2(5, 5);
        }

        if (mouseLookSensitivity == Vector2.zero)
        {
            mouseLookSensitivity = new Vector2(5, 5);
        }

        fileVersion = version;
    }

    /// <summary>
    /// Applies everything except resolution and fullscreen mode, which ApplyResolution covers on
    /// each scene load.
    /// </summary>
    public void ApplyOptions()
    {
        SetAndApplyMusicVolume(musicVolume);
        SetAndApplySfxVolume(sfxVolume);
        SetAndApplyCombatSfxStyle((int)combatSfxStyle);

        SetAndApplyKeyboardLayoutIndex(keyboardLayoutIndex);
        SetAndApplyGamepadLayoutIndex(gamepadLayoutIndex);

        SetAndApplyQualityLevel(qualityLevel);
        SetAndApplyFrameRateLevel(frameRateLevel);
        SetAndApplyVSyncMode(isVSyncOn ? 1 : 0);
    }

    public void ApplyResolution()
    {
        SetAndApplyResolutionIndex(resolutionIndex);
    }

    /// <summary>
    /// Exclusive fullscreen takes priority over the fullscreen flag; otherwise true gives a
    /// borderless fullscreen window and false a normal window.
    /// </summary>
    public FullScreenMode GetFullScreenMode()
    {
        if (useExclusiveFullscreen)
        {
            return FullScreenMode.ExclusiveFullScreen;
        }

        return isInFullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
    }

    /// <summary>
    /// Uses the same table as SetAndApplyFrameRateLevel: levels 0 to 3 give 30, 60, 120 and 240,
    /// and any other level gives -1.
    /// </summary>
    public int GetFrameRateByLevel()
    {
        switch (frameRateLevel)
        {
            case 0:
                return 30;
            case 1:
                return 60;
            case 2:
                return 120;
            case 3:
                return 240;
            default:
                return -1; // unlimited rate
        }
    }

    public bool GetRumble()
    {
        switch (rumbleMode)
        {
            case RumbleMode.Always:
                return true;
            case RumbleMode.Auto:
                // Auto rumbles only while QuaroRaController.usingJoystick is set.
                return QuaroRaController.usingJoystick;
            case RumbleMode.Off:
                return false;
            default:
                return false;
        }
    }

    /// <summary>
    /// Reduce motion overrides the separate shake, tilt and zoom toggles.
    /// </summary>
    public bool GetScreenShake()
    {
        return canScreenShake && !shouldReduceMotion;
    }

    public bool GetScreenTilt()
    {
        return canScreenTilt && !shouldReduceMotion;
    }

    public bool GetScreenZoom()
    {
        return canScreenZoom && !shouldReduceMotion;
    }

    public bool GetMute()
    {
        // Audio mutes only when the option is on and the window has lost focus.
        return shouldAudioMuteWhenOutOfFocus && !Application.isFocused;
    }

    public Resolution GetResolution()
    {
        // A stored index past the end of the current list falls back to the last entry.
        if (resolutionIndex < Screen.resolutions.Length)
        {
            return Screen.resolutions[resolutionIndex];
        }

        return Screen.resolutions[Screen.resolutions.Length - 1];
    }

    public float GetMusicVolume()
    {
        return musicVolume;
    }

    public void SetAndApplyMusicVolume(float value)
    {
        // The volume goes to the FMOD music bus and is then stored; the sfx setter does the same
        // with its own bus.
        FMODUnity.RuntimeManager.GetBus("bus:/music").setVolume(value);

        musicVolume = value;
    }

    public float GetSfxVolume()
    {
        return sfxVolume;
    }

    public void SetAndApplySfxVolume(float value)
    {
        FMODUnity.RuntimeManager.GetBus("bus:/sfx").setVolume(value);

        sfxVolume = value;
    }

    public int GetResolutionIndex()
    {
        return resolutionIndex;
    }

    public void SetAndApplyResolutionIndex(int index)
    {
        // Clamping keeps the index valid for the current list, e.g. 9 with 6 entries becomes 5 and
        // -1 becomes 0, and the clamped value is what gets stored.
        index = Mathf.Clamp(index, 0, Screen.resolutions.Length - 1);
        Resolution res = Screen.resolutions[index];
        FullScreenMode mode = GetFullScreenMode();

        Screen.SetResolution(res.width, res.height, mode, res.refreshRate);

        resolutionIndex = index;
    }

    public int GetQualityLevel()
    {
        return qualityLevel;
    }

    public void SetAndApplyQualityLevel(int level)
    {
        QualitySettings.SetQualityLevel(level);

        qualityLevel = level;
    }

    public int GetFrameRateLevel()
    {
        return frameRateLevel;
    }

    public void SetAndApplyFrameRateLevel(int level)
    {
        int targetFrameRate = -1;
        switch (level)
        {
            case 0:
                targetFrameRate = 30;
                break;
            case 1:
                targetFrameRate = 60;
                break;
            case 2:
                targetFrameRate = 120;
                break;
            case 3:
                targetFrameRate = 240;
                break;
            default:
                targetFrameRate = -1; // unlimited rate
                break;
        }

        Application.targetFrameRate = targetFrameRate;

        frameRateLevel = level;
    }

    /// <summary>
    /// Encodes the mode as 0 windowed, 1 fullscreen window and 2 exclusive;
    /// SetAndApplyIsInFullscreen takes the same codes.
    /// </summary>
    public int GetIsInFullscreen()
    {
        if (useExclusiveFullscreen)
        {
            return 2;
        }

        return isInFullscreen ? 1 : 0;
    }

    public void SetAndApplyIsInFullscreen(int mode)
    {
        // Mode 2 sets both flags and mode 1 only the first, so 1 yields FullScreenWindow and 2
        // yields ExclusiveFullScreen.
        isInFullscreen = mode > 0;
        useExclusiveFullscreen = (mode > 1);

        Resolution res = Screen.resolutions[resolutionIndex];
        FullScreenMode fsMode = GetFullScreenMode();

        Screen.SetResolution(res.width, res.height, fsMode, res.refreshRate);
    }

    public int GetVSyncMode()
    {
        return isVSyncOn ? 1 : 0;
    }

    public void SetAndApplyVSyncMode(int mode)
    {
        // vSyncCount only ever gets 0 or 1, while any positive mode is stored as on.
        QualitySettings.vSyncCount = Mathf.Clamp(mode, 0, 1);

        isVSyncOn = mode > 0;
    }

    public int GetKeyboardLayoutIndex()
    {
        return keyboardLayoutIndex;
    }

    public void SetAndApplyKeyboardLayoutIndex(int index)
    {
        // Changes only player 0's keyboard: all keyboard maps are turned off, then categories 0, 1
        // and 2 are turned on in the chosen layout. The index is stored even when no keyboard is
        // attached.
        Player player = ReInput.players.GetPlayer(0);
        Player.ControllerHelper ch = player.controllers;

        if (ch.hasKeyboard)
        {
            ch.maps.SetAllMapsEnabled(false, ControllerType.Keyboard);
            ch.maps.SetMapsEnabled(true, ch.Keyboard, 0, index);
            ch.maps.SetMapsEnabled(true, ch.Keyboard, 1, index);
            ch.maps.SetMapsEnabled(true, ch.Keyboard, 2, index);
        }

        keyboardLayoutIndex = index;
    }

    public int GetGamepadLayoutIndex()
    {
        return gamepadLayoutIndex;
    }

    public void SetAndApplyGamepadLayoutIndex(int index)
    {
        Player player = ReInput.players.GetPlayer(0);
        Player.ControllerHelper ch = player.controllers;

        // Only the first connected joystick gets the layout; with no joystick the index is just
        // stored.
        if (ch.joystickCount > 0)
        {
            ch.maps.SetAllMapsEnabled(false, ControllerType.Joystick);
            ch.maps.SetMapsEnabled(true, ch.Joysticks[0], 0, index);
            ch.maps.SetMapsEnabled(true, ch.Joysticks[0], 1, index);
            ch.maps.SetMapsEnabled(true, ch.Joysticks[0], 2, index);
        }

        gamepadLayoutIndex = index;
    }

    public Vector2 GetJoystickLookSensitivity()
    {
        // While paused the sensitivity reads as zero, so look input has no effect.
        if (!QuaroRaController.isPaused)
        {
            return this.joystickLookSensitivity;
        }

        return Vector2.zero;
    }

    public void SetJoystickLookSensitivity(Vector2 lookSensitivity)
    {
        this.joystickLookSensitivity = lookSensitivity;
    }

    public Vector2 GetMouseLookSensitivity()
    {
        if (!QuaroRaController.isPaused)
        {
            return this.mouseLookSensitivity;
        }

        return Vector2.zero;
    }

    public void SetMouseLookSensitivity(Vector2 lookSensitivity)
    {
        this.mouseLookSensitivity = lookSensitivity;
    }

    public int GetRumbleMode()
    {
        return (int)rumbleMode;
    }

    public void SetRumbleMode(int mode)
    {
        // Clamped to the three codes 0 to 2.
        rumbleMode = (RumbleMode)Mathf.Clamp(mode, 0, 2);
    }

    public int GetMeasureBarsMode()
    {
        return isMeasureBarsOn ? 1 : 0;
    }

    public void SetMeasureBarsMode(int mode)
    {
        isMeasureBarsOn = mode > 0;
    }

    public int GetBGBarsMode()
    {
        return isBGBarsOn ? 1 : 0;
    }

    public void SetBGBarsMode(int mode)
    {
        isBGBarsOn = mode > 0;
    }

    public int GetReticleMode()
    {
        return isReticleOn ? 1 : 0;
    }

    public void SetReticleMode(int mode)
    {
        isReticleOn = mode > 0;
    }

    public int GetAudioMuteWhenOutOfFocusMode()
    {
        return shouldAudioMuteWhenOutOfFocus ? 1 : 0;
    }

    public void SetAudioMuteWhenOutOfFocusMode(int mode)
    {
        shouldAudioMuteWhenOutOfFocus = mode > 0;
    }

    public int GetReduceMotionMode()
    {
        return shouldReduceMotion ? 1 : 0;
    }

    public void SetReduceMotionMode(int mode)
    {
        shouldReduceMotion = mode > 0;
    }

    public int GetPostEffectsMode()
    {
        return isPostEffectsOn ? 1 : 0;
    }

    public void SetPostEffectsMode(int mode)
    {
        isPostEffectsOn = mode > 0;
    }

    public int GetVhsFilterMode()
    {
        return isVhsFilterOn ? 1 : 0;
    }

    public void SetVhsFilterMode(int mode)
    {
        isVhsFilterOn = mode > 0;
    }

    public int GetCameraSwapMode()
    {
        return (int)cameraSwapMode;
    }

    public void SetCameraSwapMode(int mode)
    {
        cameraSwapMode = (CameraSwapMode)mode;
    }

    public int GetBackgroundDimAmount()
    {
        return backgroundDimAmount;
    }

    public void SetBackgroundDimAmount(int value)
    {
        // The stored percentage is kept between 0 and 100.
        backgroundDimAmount = Mathf.Clamp(value, 0, 100);
    }

    public int GetCombatSfxStyle()
    {
        return (int)combatSfxStyle;
    }

    public void SetAndApplyCombatSfxStyle(int style)
    {
        // Sets the FMOD global parameter "Combat SFX Type" to the style number before storing it.
        FMODUnity.RuntimeManager.StudioSystem.setParameterByName("Combat SFX Type", style);

        combatSfxStyle = (CombatSfxStyle)style;
    }
}
