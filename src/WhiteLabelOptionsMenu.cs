/*
 * Drives the options menu: Awake fills the resolution and quality lists and binds each menu
 * control's getter and setter to the stored options, plus handlers for four buttons. Each frame
 * Update handles navigation through the current UINavigator unless an element is focused, and
 * fades the reset warning. The settings, controls-preset and keybinds navigators act as nested
 * screens; moving between them swaps the current navigator and changes Cinemachine camera
 * priorities so the matching view shows. Options are saved when the component is disabled.
 */
using Cinemachine;
using DG.Tweening;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WhiteLabelOptionsMenu : MonoBehaviour
{
  [Header("UI Navigation")]
  public UINavigator settingsNavigator;
  public UINavigator controlsNavigator;
  public UINavigator keybindsNavigator;

  [Header("UI Elements")]
  public UISelectionCycle resolution;
  public UISelectionCycle fullscreen;
  public UISelectionCycle vsync;
  public UISelectionCycle framerate;
  public UISelectionCycle graphics;
  public UISelectionCycle vhs;
  public UISelectionCycle post;

  public UISelectionCycle controls;
  public UISelectionCycle controlsGamepad;

  public UISelectionCycle reduceCamera;
  public UISelectionCycle cameraSwap;
  public UISelectionCycle dimming;
  public UISelectionCycle rumble;

  public UISelectionCycle measurebars;
  public UISelectionCycle bgBars;
  public UISelectionCycle reticle;
  public UISelectionCycle bgMute;

  public UISelectionCycle sfxVary;
  public UISelectionSlider music;
  public UISelectionSlider sfx;
  public UISelectionButton offsetWizard;
  public UISelectionButton controllerPresets;
  public UISelectionButton keybinds;
  public UISelectionButton resetProgress;

  [Header("Text")]
  public TextMeshPro resetProgressWarning;
  public TextMeshPro resetProgressWarningBg;

  [Header("Cameras")]
  public CinemachineVirtualCamera controlsCam;
  public CinemachineVirtualCamera keybindsCam;

  [Header("Sound effects")]
  public EventReference menuAcceptEvent;
  public EventReference menuBackEvent;
  public EventReference menuOptionToggleEvent;
  public EventReference menuSelectEvent;

  [HideInInspector]
  public bool returnToMain;

  // Values
  public bool inControls => currentNavigator == controlsNavigator || currentNavigator == keybindsNavigator;

  // Private Fields
  private Rewired.Player rewired;

  /// <summary>
  /// DEFAULT handles navigation input, FOCUSED only keeps the selection shown; recomputed at the
  /// end of each Update from focus.
  /// </summary>
  private State state;
  private UINavigator currentNavigator;

  /// <summary>
  /// Armed by the first reset press; while armed the warning fades in and a second press wipes
  /// progress.
  /// </summary>
  private bool confirmReset;
  private float resetFadeAlpha;
  private float resetFadeVelocity;

  public enum State
  {
    DEFAULT,
    FOCUSED,
    DISABLED
  }

  private void Awake()
  {
    rewired = Rewired.ReInput.players.GetPlayer(0);

    // Initialize the options
    resolution.PopulateOptions(Screen.resolutions, Screen.resolutions.Length > FileStorage.options.resolutionIndex ? Screen.resolutions[FileStorage.options.resolutionIndex] : Screen.resolutions[^1]);
    graphics.PopulateOptions(QualitySettings.names, FileStorage.options.qualityLevel);

    // Bind the getters and setters of each option
    resolution.GetValue += FileStorage.options.GetResolutionIndex;
    resolution.SetValue += FileStorage.options.SetAndApplyResolutionIndex;

    graphics.GetValue += FileStorage.options.GetQualityLevel;
    graphics.SetValue += FileStorage.options.SetAndApplyQualityLevel;

    music.GetValue += FileStorage.options.GetMusicVolume;
    music.SetValue += FileStorage.options.SetAndApplyMusicVolume;

    sfx.GetValue += FileStorage.options.GetSfxVolume;
    sfx.SetValue += FileStorage.options.SetAndApplySfxVolume;

    framerate.GetValue += FileStorage.options.GetFrameRateLevel;
    framerate.SetValue += FileStorage.options.SetAndApplyFrameRateLevel;

    fullscreen.GetValue += FileStorage.options.GetIsInFullscreen;
    fullscreen.SetValue += FileStorage.options.SetAndApplyIsInFullscreen;

    vsync.GetValue += FileStorage.options.GetVSyncMode;
    vsync.SetValue += FileStorage.options.SetAndApplyVSyncMode;

    rumble.GetValue += FileStorage.options.GetRumbleMode;
    rumble.SetValue += FileStorage.options.SetRumbleMode;

    measurebars.GetValue += FileStorage.options.GetMeasureBarsMode;
    measurebars.SetValue += FileStorage.options.SetMeasureBarsMode;

    bgBars.GetValue += FileStorage.options.GetBGBarsMode;
    bgBars.SetValue += FileStorage.options.SetBGBarsMode;

    reticle.GetValue += FileStorage.options.GetReticleMode;
    reticle.SetValue += FileStorage.options.SetReticleMode;

    bgMute.GetValue += FileStorage.options.GetAudioMuteWhenOutOfFocusMode;
    bgMute.SetValue += FileStorage.options.SetAudioMuteWhenOutOfFocusMode;

    vhs.GetValue += FileStorage.options.GetVhsFilterMode;
    vhs.SetValue += FileStorage.options.SetVhsFilterMode;

    post.GetValue += FileStorage.options.GetPostEffectsMode;
    post.SetValue += FileStorage.options.SetPostEffectsMode;

    // The dim cycle works in tenths of the stored amount: choosing option 3 stores 30, and a
    // stored 30 shows as option 3.
    dimming.GetValue += () => { return FileStorage.options.GetBackgroundDimAmount() / 10; };
    dimming.SetValue += value =>
    {
      FileStorage.options.SetBackgroundDimAmount(value * 10);
    };

    sfxVary.GetValue += FileStorage.options.GetCombatSfxStyle;
    sfxVary.SetValue += FileStorage.options.SetAndApplyCombatSfxStyle;

    reduceCamera.GetValue += FileStorage.options.GetReduceMotionMode;
    reduceCamera.SetValue += FileStorage.options.SetReduceMotionMode;

    cameraSwap.GetValue += FileStorage.options.GetCameraSwapMode;
    cameraSwap.SetValue += FileStorage.options.SetCameraSwapMode;

    controls.GetValue += FileStorage.options.GetKeyboardLayoutIndex;
    controls.SetValue += FileStorage.options.SetAndApplyKeyboardLayoutIndex;

    controlsGamepad.GetValue += FileStorage.options.GetGamepadLayoutIndex;
    controlsGamepad.SetValue += FileStorage.options.SetAndApplyGamepadLayoutIndex;

    offsetWizard.AfterPress += OffsetWizardPress;
    controllerPresets.AfterPress += ControllerPresetsPress;
    keybinds.AfterPress += KeybindsPress;
    resetProgress.AfterPress += ResetProgressPress;
  }

  private void OnEnable()
  {
    // Each opening starts on the main settings list, not on the screen left open when it closed.
    state = State.DEFAULT;
    currentNavigator = settingsNavigator;

    // Repopulated on each opening so the lists show the current screen modes and saved choices.
    resolution.PopulateOptions(Screen.resolutions, Screen.resolutions.Length > FileStorage.options.resolutionIndex ? Screen.resolutions[FileStorage.options.resolutionIndex] : Screen.resolutions[^1]);
    graphics.PopulateOptions(QualitySettings.names, FileStorage.options.qualityLevel);
  }

  private void OnDisable()
  {
    FileStorage.SaveSettings();
  }

  private void Update()
  {
    // update the state
    switch (state)
    {
      case State.DEFAULT:
        currentNavigator.Selected();
        DefaultUpdate();
        break;
      case State.FOCUSED:
        currentNavigator.Selected();
        break;
      case State.DISABLED:
        break;
    }

    // State is set after the switch, so whether input is handled is decided by the previous
    // frame's focus.
    if (currentNavigator.ElementIsFocused())
    {
      state = State.FOCUSED;
    }
    else
    {
      state = State.DEFAULT;
    }

	// Handle fading
    if (confirmReset)
    {
      // Eases toward fully shown or hidden with a 0.1 s smooth time; both warning texts share this
      // alpha.
      resetFadeAlpha = Mathf.SmoothDamp(resetFadeAlpha, 1, ref resetFadeVelocity, 0.1f);
    }
    else
    {
      resetFadeAlpha = Mathf.SmoothDamp(resetFadeAlpha, 0, ref resetFadeVelocity, 0.1f);
    }
    resetProgressWarning.alpha = resetFadeAlpha;
    resetProgressWarningBg.alpha = resetFadeAlpha;
  }

  private void DefaultUpdate()
  {
    // move through the rows and columns
    if (rewired.GetButtonDown("Horizontal") || rewired.GetButtonDown("Interact Right"))
    {
      // The select sound plays only when Changed reports that the position moved.
      if (currentNavigator.IncrCol().Changed())
      {
        RuntimeManager.PlayOneShot(menuSelectEvent);
      }
    }
    if (rewired.GetNegativeButtonDown("Horizontal") || rewired.GetButtonDown("Interact Left"))
    {
      if (currentNavigator.DecrCol().Changed())
      {
        RuntimeManager.PlayOneShot(menuSelectEvent);
      }
    }
    // Positive Vertical calls DecrRow and negative calls IncrRow, the reverse of the horizontal
    // mapping.
    if (rewired.GetButtonDown("Vertical"))
    {
      if (currentNavigator.DecrRow().Changed())
      {
        RuntimeManager.PlayOneShot(menuSelectEvent);
      }
    }
    if (rewired.GetNegativeButtonDown("Vertical"))
    {
      if (currentNavigator.IncrRow().Changed())
      {
        RuntimeManager.PlayOneShot(menuSelectEvent);
      }
    }

    // Reset confirm
    if (!resetProgress.isSelected())
    {
      confirmReset = false;
    }

    // cancel controls
    if (currentNavigator == controlsNavigator)
    {
      if (rewired.GetButtonDown("Cancel") || rewired.GetButtonDown("Back"))
      {
        QuaroRaController.updateKeybindText = true;
        controlsCam.Priority = 0;
        currentNavigator = settingsNavigator;
        RuntimeManager.PlayOneShot(menuBackEvent);
      }
    }

    // cancel keybinds
    if (currentNavigator == keybindsNavigator)
    {
      if (rewired.GetButtonDown("Cancel") || rewired.GetButtonDown("Back"))
      {
        // Saves the edited bindings through Rewired, then returns to the presets screen with its
        // camera back at 20 above the dropped keybinds camera.
        Rewired.ReInput.userDataStore.Save();
        keybindsCam.Priority = 0;
        controlsCam.Priority = 20;
        currentNavigator = controlsNavigator;
        RuntimeManager.PlayOneShot(menuBackEvent);
      }
    }
  }

  private void OffsetWizardPress(UISelectionButton button)
  {
    // Clears rhythm progress, stored latency and song speed index before loading the OffsetWizard
    // level.
    QuaroRaController.rhythmProgression = null;
    QuaroRaController.prevAvgLatency = 0;
    FileStorage.beatmapOptions.songSpeedIndex = 0;
    RuntimeManager.PlayOneShot(menuAcceptEvent);
    LevelManager.LoadLevel("OffsetWizard", 0, true, false);
  }

  private void ControllerPresetsPress(UISelectionButton button)
  {
    controlsCam.Priority = 20;
    currentNavigator = controlsNavigator;
    RuntimeManager.PlayOneShot(menuAcceptEvent);
  }

  private void KeybindsPress(UISelectionButton button)
  {
    // Entering keybinds switches the keyboard layout to the custom one, then refreshes the keybind
    // list and resyncs both layout cycles to the stored indices so the presets screen shows the
    // change.
    FileStorage.options.SetAndApplyKeyboardLayoutIndex(RewiredConsts.Layout.Keyboard.CUSTOM);

    // 30 keeps the keybinds camera above the controls camera, which stays at 20.
    keybindsCam.Priority = 30;
    currentNavigator = keybindsNavigator;
    ((KeybindMenu)keybindsNavigator).Refresh();
    controls.SetCurrentIndex(FileStorage.options.GetKeyboardLayoutIndex());
    controlsGamepad.SetCurrentIndex(FileStorage.options.GetGamepadLayoutIndex());
    RuntimeManager.PlayOneShot(menuAcceptEvent);
  }

  private void ResetProgressPress(UISelectionButton button)
  {
    // The first press only arms the confirmation; the second clears all variables and progress,
    // calls LockSong for "Motherbound" and raises returnToMain. The accept sound plays on both.
    if (!confirmReset)
    {
      confirmReset = true;
    }
    else
    {
      FileStorage.variables.ClearAllVariables();
      QuaroRaController.ResetAllProgress();
      FileStorage.variables.LockSong("Motherbound", true);
      returnToMain = true;
    }
    RuntimeManager.PlayOneShot(menuAcceptEvent);
  }
}
