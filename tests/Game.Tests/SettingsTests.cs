/*
 * Drives the options menu scene through keys and checks what reaches the save folder, the engine,
 * FMOD and Rewired. Keys feeds one key per 0.1 s run of the player, so each press is handled
 * before the next. Held instead steps the host frame by frame and reads player 0's button. Restart
 * ends the session without clearing the static game flow, so a test can read files written on the
 * way out. Every test builds on SceneTest's fresh save folder, and any exception the game logs
 * fails it.
 */
using System.IO;
using System.Linq;
using FMODUnity;
using Rewired;
using StandIn;
using TMPro;
using UnityEngine;
using Xunit;

public class SettingsTests : SceneTest
{
    const string Scene = "WhiteLabelOptionsMenu";


    /// Presses each key for a frame, 0.1 s apart.
    static void Keys(params string[] keys)
    {
        // Each key gets its own Player.Run with a one-line script, so a menu opened by one key
        // exists before the next key is parsed.
        foreach (string key in keys) Player.Run(0.1f, InputScript.Parse(new[] { "0 " + key }));
    }

    /// <summary>
    /// Tests Prepend to the result, and the second Prepend lands in front. For example, Times(6,
    /// "DownArrow").Prepend("RightArrow").Prepend("RightArrow") gives Right, Right and then six
    /// Downs.
    /// </summary>
    static string[] Times(int n, string key) => Enumerable.Repeat(key, n).ToArray();

    /// Quits and starts again: every object is destroyed (saving on the way out), then the scene loads anew.
    void Restart()
    {
        // Same order as the SceneTest constructor, but without ResetGameState. Scenes must be
        // registered again after the reset before the load can find them.
        Host.Reset();
        Scenes.Register();
        Host.Load(Scene);
    }

    /// <summary>
    /// Reads the raw text of a world-space TextMeshPro, not the parsed TMP_Text used in
    /// SetlistTests. It throws if no object has that name.
    /// </summary>
    static string Text(string name) => Object.FindObjectsOfType<TextMeshPro>().First(t => t.name == name).text;

    /// <summary>
    /// Presses and steps one frame, then reads the action. Releasing and stepping again leaves the
    /// key up for the next call. In a chained call such as Held(L, "Jump") &amp;&amp; Held(L,
    /// "Top"), the second call runs only if the first returns true.
    /// </summary>
    static bool Held(KeyCode key, string action)
    {
        Host.PressKey(key);
        Host.Step();
        bool held = ReInput.players.GetPlayer(0).GetButton(action);
        Host.ReleaseKey(key);
        Host.Step();
        return held;
    }

    [Fact]
    public void ProfilesAreWrittenWhenChangedAndLoadedAtTheNextStart()
    {
        Host.Load(Scene);
        // Loading the scene on an empty save folder must leave exactly one profile; Assert.Single
        // throws otherwise.
        string folder = Assert.Single(FileStorage.profileFolders);
        string profilePath = Path.Combine(saveFolder, "PROFILES", folder);
        foreach (string file in new[] { "format-version.txt", "profile-metadata.json", "gameplay-settings.json", "variable-storage.json", "story-progress.json" })
            Assert.True(File.Exists(Path.Combine(profilePath, file)), file);

        FileStorage.variables.SetValue("$met_the_band", true);
        FileStorage.variables.areasVisited = 1;
        // The test sets areasVisited again after the time change. It then expects (1, 1) after the
        // restart.
        FileStorage.variables.currentTime = 1;   // a new time of day counts areas afresh
        FileStorage.variables.areasVisited = 1;
        FileStorage.progress.songStats[4].isUnlocked = true;
        // Without this flag the progress change would not count as changed, and the reload below
        // would not see the unlock.
        FileStorage.progress.hasChanged = true;
        FileStorage.options.SetAndApplyMusicVolume(0.5f);
        FileStorage.SaveSettings();
        Player.Run(0.1f);
        // A separate ProfileInfo built from the same guid reads straight from disk. So the asserts
        // prove SaveSettings wrote the files, not the save made on quitting.
        var onDisk = new ProfileInfo(FileStorage.profile.guid);   // what the files hold before any quit
        onDisk.FillPaths(Path.Combine(saveFolder, "PROFILES"));
        onDisk.LoadAll();
        Assert.True(onDisk.variables.GetValueDefault("$met_the_band", false));
        Assert.True(onDisk.progress.songStats[4].isUnlocked);

        Restart();
        Assert.Equal(folder, FileStorage.profile.folder);
        Assert.True(FileStorage.variables.GetValueDefault("$met_the_band", false));
        Assert.Equal((1, 1), (FileStorage.variables.currentTime, FileStorage.variables.areasVisited));
        Assert.True(FileStorage.progress.songStats[4].isUnlocked);
        // The bus volume set before the restart must come back from the system options file alone.
        RuntimeManager.GetBus("bus:/music").getVolume(out float volume);
        Assert.Equal(0.5f, volume);   // system options applied at start

        FileStorageController.instance.CreateNewProfile("Second");
        Restart();
        Assert.Equal("Second", FileStorage.profile.metadata.profileName);   // the newest profile is first in the order
        Assert.Equal(2, FileStorage.profileFolders.Count);
        // The new profile has its own variables, so the flag set on the first profile is absent.
        Assert.False(FileStorage.variables.Contains("$met_the_band"));

        // Resetting before the delete lets the save on the way out run first, so it cannot write
        // the file back. The load must then write the default, where musicVolume is 1 even though
        // the old file held 0.5.
        Host.Reset();   // a SYSTEM folder without its options file: the defaults are written
        string optionsFile = Path.Combine(saveFolder, "SYSTEM", "system-options.json");
        File.Delete(optionsFile);
        Scenes.Register();
        Host.Load(Scene);
        Assert.Equal(1f, JsonUtility.FromJson<SystemOptions>(File.ReadAllText(optionsFile)).musicVolume);
    }

    [Fact]
    public void EveryOptionChangesAppliesAndIsSavedWhenTheMenuCloses()
    {
        Host.Load(Scene);
        var menu = Object.FindObjectOfType<WhiteLabelOptionsMenu>();
        // In each column, each row is opened, stepped right once and confirmed, then left.
        // RightArrow then moves to the next column and six UpArrows climb back to its top.
        for (int column = 0; column < 2; column++)   // every cycle of the first two columns one step on
        {
            for (int row = 0; row < 7; row++) Keys("Return", "RightArrow", "Return", "DownArrow");
            Keys(Times(6, "UpArrow").Prepend("RightArrow").ToArray());
        }
        Keys("Return", "LeftArrow", "Return", "DownArrow", "Return", "LeftArrow", "Return", "DownArrow");   // music, sfx sliders down
        Keys("Return", "RightArrow", "Return", "DownArrow", "Return", "RightArrow", "Return", "DownArrow");  // combat sfx, mute

        SystemOptions o = FileStorage.options;
        Assert.Equal((0, 2, 1, 0, 5), (o.resolutionIndex, o.GetIsInFullscreen(), o.GetVSyncMode(), o.frameRateLevel, o.qualityLevel));
        Assert.Equal((false, false, false, CameraSwapMode.All, 10, RumbleMode.Off), (o.isVhsFilterOn, o.isPostEffectsOn, o.shouldReduceMotion, o.cameraSwapMode, o.backgroundDimAmount, o.rumbleMode));
        Assert.Equal((false, false, false, CombatSfxStyle.Varied, true), (o.isMeasureBarsOn, o.isBGBarsOn, o.isReticleOn, o.combatSfxStyle, o.shouldAudioMuteWhenOutOfFocus));
        // One Left step from the default of 1 gives 0.9. The rounding to two places absorbs float
        // error.
        Assert.Equal((0.9f, 0.9f), (Mathf.Round(o.musicVolume * 100) / 100, Mathf.Round(o.sfxVolume * 100) / 100));
        Assert.Equal(FullScreenMode.ExclusiveFullScreen, Screen.fullScreenMode);
        Assert.Equal((1, 5, 30), (QualitySettings.vSyncCount, QualitySettings.GetQualityLevel(), Application.targetFrameRate));
        RuntimeManager.GetBus("bus:/sfx").getVolume(out float sfx);
        RuntimeManager.StudioSystem.getParameterByName("Combat SFX Type", out float sfxStyle);
        // The stored sfx volume must equal the live FMOD bus volume, and the Varied style reads
        // back as 1 in the studio parameter.
        Assert.Equal((o.sfxVolume, 1f), (sfx, sfxStyle));

        Keys("DownArrow", "Return", "Return", "RightArrow", "RightArrow", "Return");   // Controls: keyboard layout Preset 2 (W / S)
        Assert.True(Held(KeyCode.W, "Top"));
        Assert.False(Held(KeyCode.J, "Top"));
        Keys("Escape");

        // Deactivating the menu is what triggers the save. The file read below shows the values as
        // written then, with keyboardLayoutIndex 2 from the preset chosen above.
        menu.gameObject.SetActive(false);   // as the main menu closes it
        var saved = JsonUtility.FromJson<SystemOptions>(File.ReadAllText(Path.Combine(saveFolder, "SYSTEM", "system-options.json")));
        Assert.Equal((0, 0, RumbleMode.Off, 2, true), (saved.resolutionIndex, saved.frameRateLevel, saved.rumbleMode, saved.keyboardLayoutIndex, saved.shouldAudioMuteWhenOutOfFocus));
    }

    [Fact]
    public void ResetProgressNeedsASecondPressOnTheButtonThenClearsTheProfile()
    {
        Host.Load(Scene);
        var menu = Object.FindObjectOfType<WhiteLabelOptionsMenu>();
        FileStorage.variables.playedTutorial = true;
        FileStorage.progress.songStats[4].isUnlocked = true;
        // Right, Right, then six Downs reach the reset button.
        Keys(Times(6, "DownArrow").Prepend("RightArrow").Prepend("RightArrow").ToArray());

        // The second Return counts as a new first press because the cursor left the button in
        // between, so nothing is cleared yet.
        Keys("Return", "UpArrow", "DownArrow", "Return");   // leaving the button forgets the first press
        Assert.True(FileStorage.variables.playedTutorial);
        Assert.False(menu.returnToMain);

        Keys("Return");
        Assert.False(FileStorage.variables.playedTutorial);
        Assert.False(FileStorage.variables.GetSongUnlockedState("Motherbound"));
        // Only the fifth song, unlocked above, is locked again.
        Assert.Equal(new[] { true, true, true, true, false }, FileStorage.progress.songStats.Select(s => s.isUnlocked));
        Assert.True(menu.returnToMain);
        // The cleared variables are also written to the profile's file, not just changed in
        // memory.
        Assert.DoesNotContain("played_tutorial", File.ReadAllText(FileStorage.profile.variablesPath));
    }

    [Fact]
    public void TheOffsetWizardButtonLoadsTheWizard()
    {
        Host.Load(Scene);
        Keys(Times(4, "DownArrow").Prepend("RightArrow").Prepend("RightArrow").Append("Return").ToArray());
        // Gives the scene load time to finish before the active scene is read.
        Player.Run(2.5f);
        Assert.Equal("OffsetWizard", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void AKeyRebindsThroughTheInputMapperShowsInTextsAndIsKeptAfterAQuit()
    {
        Host.Load(Scene);
        Keys(Times(5, "DownArrow").Prepend("RightArrow").Prepend("RightArrow").Append("Return").Concat(new[] { "DownArrow", "DownArrow", "Return" }).ToArray());
        // Entering the keybind menu sets the layout index to 5, with Top on J and Top 2 on F.
        Assert.Equal((5, "J", "F"), (FileStorage.options.keyboardLayoutIndex, Text("Top"), Text("Top 2")));

        Keys("Return");
        // One more run lets the input mapper start listening before the key is pressed.
        Player.Run(0.1f);
        Assert.Equal("Rebinding", Text("Top"));
        Keys("L");
        Assert.Equal("L", Text("Top"));
        Assert.Contains("attack L / K", Text("Hint"));
        Assert.True(Held(KeyCode.L, "Top"));
        // The rebind replaces J rather than adding L, so J no longer triggers Top.
        Assert.False(Held(KeyCode.J, "Top"));

        Keys("Escape", "Escape");   // keybinds saved, back to the settings
        Restart();
        Assert.True(Held(KeyCode.L, "Top"));
        // The binding and the hint come from what the two Escapes saved, since Restart rebuilt
        // every object.
        Assert.Contains("attack L / K", Text("Hint"));
    }

    [Fact]
    public void ConflictingKeysAreAddedSwappedOrRefusedAndResetRestoresTheDefaults()
    {
        Host.Load(Scene);
        Keys(Times(5, "DownArrow").Prepend("RightArrow").Prepend("RightArrow").Append("Return").Concat(new[] { "DownArrow", "DownArrow", "Return" }).ToArray());

        Keys("Return");   // Top (J) to L, which no map uses
        Player.Run(0.1f);
        Keys("L");
        Keys("DownArrow", "Return");   // Low (K) to J, now bound in other layouts only: added
        Player.Run(0.1f);
        Keys("J");
        Assert.Equal(("L", "J", "D"), (Text("Top"), Text("Low"), Text("Low 2")));

        Keys(Times(5, "DownArrow").Append("Return").ToArray());   // Jump to LeftShift, Sprint's only key: refused
        Player.Run(0.1f);
        Keys("LeftShift");
        Assert.Equal("Rebinding", Text("Jump"));
        // The refused key leaves the mapper waiting. After it gives up, both texts show their old
        // keys.
        Player.Run(3f);   // the mapper gives up
        Assert.Equal(("Space", "Left Shift"), (Text("Jump"), Text("Sprint")));
        Keys("Return");   // Jump to L, Top's key in the rhythm map: another category, added to Jump's map alone
        Player.Run(0.1f);
        Keys("L");
        Assert.Equal(("L", "L"), (Text("Jump"), Text("Top")));
        Assert.Contains("attack L / J", Text("Hint"));
        Assert.True(Held(KeyCode.L, "Jump") && Held(KeyCode.L, "Top"));
        Assert.True(ReInput.players.GetPlayer(0).controllers.maps.GetMap(ControllerType.Mouse, 0, "Default", "Default").enabled);   // mouse look back on

        Keys(Times(6, "UpArrow").Append("RightArrow").Append("Return").ToArray());   // Top 2 (F) to J, Low's first key: Top takes it
        Player.Run(0.1f);
        Keys("J");
        // Before this step Low held J and Low 2 held D. Losing J to Top 2 moves D up to Low and
        // leaves Low 2 at None.
        Assert.Equal(("L", "J", "D", "None"), (Text("Top"), Text("Top 2"), Text("Low"), Text("Low 2")));
        Assert.True(Held(KeyCode.J, "Top"));
        Assert.False(Held(KeyCode.J, "Low"));

        Keys("RightArrow", "Return");   // reset keybinds
        Assert.Equal(("J", "F", "K", "D", "Space"), (Text("Top"), Text("Top 2"), Text("Low"), Text("Low 2"), Text("Jump")));
        // The reset restores the rebound keys too, such as Low back on K.
        Assert.True(Held(KeyCode.K, "Low"));
    }

    [Fact]
    public void AnUnboundSecondKeyShowsNoneAndRebindingItAddsAKey()
    {
        Host.Load(Scene);
        var keybinds = Object.FindObjectOfType<KeybindMenu>();
        // A secondary Jump row is built by hand. Appending it to column 1's rows lets the menu's
        // navigation reach it like any other row.
        var jump2 = Scenes.Add<UISelectionKeybind>("Jump 2", keybinds.transform);   // a second Jump key, none bound
        (jump2.menu, jump2.actionId, jump2.actionRange, jump2.category, jump2.keymapIndex) = (keybinds, RewiredConsts.Action.JUMP, AxisRange.Positive, "Default", KeymapIndex.Secondary);
        jump2.setting = Scenes.Add<TextMeshPro>("Jump 2", jump2.transform);
        keybinds.columns[1].rows.Add(jump2);
        Keys(Times(5, "DownArrow").Prepend("RightArrow").Prepend("RightArrow").Append("Return").Concat(new[] { "DownArrow", "DownArrow", "Return" }).ToArray());
        Assert.Equal(("Space", "None"), (Text("Jump"), Text("Jump 2")));

        Keys("RightArrow", "DownArrow", "DownArrow", "Return");
        Player.Run(0.1f);
        Keys("B");
        Assert.Equal(("Space", "B"), (Text("Jump"), Text("Jump 2")));
        // The rebind adds B to the empty secondary slot and keeps Space on Jump.
        Assert.True(Held(KeyCode.Space, "Jump") && Held(KeyCode.B, "Jump"));
    }

    [Fact]
    public void TextsNamingKeysStandAGamepadBackUnderAnotherId()
    {
        Host.Load(Scene);
        var prompt = Scenes.Add<TextMeshProUGUI>("Prompt");
        prompt.text = "<c>Top</c> to hit";
        // The replacer swaps the <c>Top</c> tag for the key now bound to Top, as the final assert
        // shows.
        prompt.gameObject.AddComponent<KeybindTextReplace>();
        Joystick gamepad = ReInput.players.GetPlayer(0).controllers.Joysticks[0];
        // Rewired's controller id has no public setter here, so reflection gives the gamepad a new
        // number, as after a reconnect.
        typeof(Controller).GetProperty("id").SetValue(gamepad, 1);   // reconnected: Rewired numbers it anew
        Keys("JoystickButton9", "JoystickButton9");
        Assert.Equal(ControllerType.Joystick, QuaroRaController.currentControllerType);

        // Arrow keys switch the controller type back. Any exception logged while texts refresh for
        // the gamepad under its new id would fail the test in Dispose.
        Keys("DownArrow", "UpArrow");   // the keyboard again
        Assert.Contains("attack J / K", Text("Hint"));
        Assert.Equal("J to hit", prompt.text);
    }

    [Fact]
    public void AchievementsAreWrittenToTheSteamFileAndKeptAcrossStarts()
    {
        Host.Load(Scene);
        QuaroRaController.steam.call_achievement("a1_tutorial");
        string file = Path.Combine(saveFolder, "steam_achievements.txt");
        Assert.Equal(new[] { "a1_tutorial" }, File.ReadAllLines(file));

        Restart();
        QuaroRaController.steam.call_achievement("a0_start");
        // The later call, a0_start, comes first in the file, so the expected lines are not in call
        // order.
        Assert.Equal(new[] { "a0_start", "a1_tutorial" }, File.ReadAllLines(file));
    }
}
