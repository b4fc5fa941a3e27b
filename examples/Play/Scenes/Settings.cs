// Settings and saves: the options menu (WhiteLabelOptionsMenu over SystemOptions) with its controller presets and
// keybind panels (KeybindMenu, UISelectionKeybind). The game opens it as a panel of the main menu scene
// (WhiteLabelMainMenu.optionsMenu, MainMenuController.optionsMenu), never as a scene of its own; OptionsMenu()
// composes that panel, and the scene "WhiteLabelOptionsMenu" (named after the menu class) holds it with its LevelManager.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using FMODUnity;
using Rewired;
using StandIn;
using TMPro;
using UnityEngine;

public static partial class Scenes
{
    static partial void RegisterSettings()
    {
        Host.RegisterScene("WhiteLabelOptionsMenu", () => { Boot(); LoadingScreen(); OptionsMenu(); });
    }

    /// <summary>
    /// Option labels for the two-state settings: index 0 is "Off", index 1 is "On".
    /// </summary>
    static readonly string[] OffOn = { "Off", "On" };

    /// The options panel: the settings in three columns, the controller presets and the keybinds, each a navigator.
    public static WhiteLabelOptionsMenu OptionsMenu(Transform parent = null)
    {
        var menu = Add<WhiteLabelOptionsMenu>("OptionsMenu", parent);
        Transform t = menu.transform;

        // The settings navigator gets three columns, one per Column call, in call order: display,
        // presentation, then audio and the buttons that open other panels.
        var settings = menu.settingsNavigator = Add<UINavigator>("Settings", t);
        Column(settings,
            menu.resolution = Cycle(settings, "Resolution"),   // the menu fills in Screen.resolutions
            menu.fullscreen = Cycle(settings, "Fullscreen", "Windowed", "Fullscreen", "Exclusive"),
            menu.vsync = Cycle(settings, "VSync", OffOn),
            menu.framerate = Cycle(settings, "Frame rate", "30", "60", "120", "240", "Unlimited"),
            menu.graphics = Cycle(settings, "Graphics"),       // the menu fills in QualitySettings.names
            menu.vhs = Cycle(settings, "VHS filter", OffOn),
            menu.post = Cycle(settings, "Post effects", OffOn));
        // Background dim offers eleven steps from Range(0, 11) times ten: "0%", "10%" … "100%".
        Column(settings,
            menu.reduceCamera = Cycle(settings, "Reduce motion", OffOn),
            menu.cameraSwap = Cycle(settings, "Camera swap", "Zoom out", "All", "None"),
            menu.dimming = Cycle(settings, "Background dim", Enumerable.Range(0, 11).Select(i => i * 10 + "%").ToArray()),
            menu.rumble = Cycle(settings, "Rumble", "Always", "Auto", "Off"),
            menu.measurebars = Cycle(settings, "Measure bars", OffOn),
            menu.bgBars = Cycle(settings, "Background bars", OffOn),
            menu.reticle = Cycle(settings, "Reticle", OffOn));
        Column(settings,
            menu.music = Slider(settings, "Music"),
            menu.sfx = Slider(settings, "SFX"),
            menu.sfxVary = Cycle(settings, "Combat SFX", "Default", "Varied"),
            menu.bgMute = Cycle(settings, "Mute in background", OffOn),
            menu.offsetWizard = Button(settings, "Offset wizard"),
            menu.controllerPresets = Button(settings, "Controls"),
            menu.resetProgress = Button(settings, "Reset progress"));

        // The controls navigator is a separate UINavigator with one column: the keyboard preset,
        // the gamepad preset and the button into the keybinds.
        var controls = menu.controlsNavigator = Add<UINavigator>("Controls", t);
        Column(controls,
            menu.controls = Cycle(controls, "Keyboard layout", "Default", "Preset 1", "Preset 2", "Preset 3", "Preset 4", "Custom"),
            menu.controlsGamepad = Cycle(controls, "Gamepad layout", "Default", "Preset 1", "Preset 2", "Preset 3", "Preset 4"),
            menu.keybinds = Button(controls, "Keybinds"));

        // KeybindMenu is passed wherever a UINavigator is taken, so Column and Element build its
        // rows the same way as the other panels.
        var keybinds = Add<KeybindMenu>("Keybinds", t);
        keybinds.inheritNav = true;   // the options menu moves through it
        menu.keybindsNavigator = keybinds;
        // Each row names one Rewired action and the half of its axis to bind: Up and Down share
        // VERTICAL, split into Positive and Negative, and Left is HORIZONTAL's Negative half.
        var binds = new (string label, int action, AxisRange range, string category)[]
        {
            ("Top", RewiredConsts.Action.TOP, AxisRange.Positive, "Rhythm"),
            ("Low", RewiredConsts.Action.LOW, AxisRange.Positive, "Rhythm"),
            ("Up", RewiredConsts.Action.VERTICAL, AxisRange.Positive, "Default"),
            ("Down", RewiredConsts.Action.VERTICAL, AxisRange.Negative, "Default"),
            ("Left", RewiredConsts.Action.HORIZONTAL, AxisRange.Negative, "Default"),
            ("Right", RewiredConsts.Action.HORIZONTAL, AxisRange.Positive, "Default"),
            ("Jump", RewiredConsts.Action.JUMP, AxisRange.Positive, "Default"),
            ("Crouch", RewiredConsts.Action.CROUCH, AxisRange.Positive, "Default"),
            ("Sprint", RewiredConsts.Action.SPRINT, AxisRange.Positive, "Default"),
        };
        // The first column binds all nine rows to the primary keymap.
        Column(keybinds, binds.Select(b => Keybind(keybinds, b.label, b.action, b.range, b.category, KeymapIndex.Primary)).ToArray());
        // The second column holds secondary binds only for the first two rows, Top and Low,
        // labelled "Top 2" and "Low 2".
        Column(keybinds, binds.Take(2).Select(b => Keybind(keybinds, b.label + " 2", b.action, b.range, b.category, KeymapIndex.Secondary)).ToArray());
        Column(keybinds, keybinds.resetKeybinds = Button(keybinds, "Reset keybinds"));

        menu.resetProgressWarning = Text("Reset warning", t, "Press again to erase all progress");
        // The shadow text starts empty and disabled.
        menu.resetProgressWarningBg = Text("Reset warning shadow", t, "");
        menu.resetProgressWarningBg.enabled = false;
        Fill(menu);
        // Both the controls and keybinds cameras are set to priority 0 after Fill(menu) has run.
        menu.controlsCam.Priority = 0;
        menu.keybindsCam.Priority = 0;
        // Called on the menu itself so that its own menu…Event fields get their UI sounds, as each
        // element does in Element.
        Sounds(menu);

        // The hint line names the keys bound to the actions (KeybindTextReplace).
        Text("Hint", t, "<c>Interact</c> change  <c>Cancel</c> back  attack <c>Top</c> / <c>Low</c>").gameObject.AddComponent<KeybindTextReplace>();
        return menu;
    }

    /// <summary>
    /// Appends one column per call, creating the list on first use, so a navigator's column order
    /// is its call order.
    /// </summary>
    static void Column(UINavigator navigator, params UISelectionBase[] rows)
    {
        navigator.columns ??= new List<UIColumn>();
        navigator.columns.Add(new UIColumn { rows = rows.ToList() });
    }

    /// <summary>
    /// Shared setup for every selectable: a selectSize of 1.1 times its scale, its local scale
    /// reset to one, and its menu sound fields filled by Sounds.
    /// </summary>
    static T Element<T>(UINavigator navigator, string name) where T : UISelectionBase
    {
        var element = Add<T>(name, navigator.transform);
        element.selectSize = Vector3.one * 1.1f;
        element.transform.localScale = Vector3.one;
        Sounds(element);
        return element;
    }

    static UISelectionCycle Cycle(UINavigator navigator, string label, params string[] options)
    {
        // The setting text is created empty; with no options given (Resolution, Graphics), the
        // options list is empty.
        var cycle = Element<UISelectionCycle>(navigator, label);
        cycle.setting = Text(label, cycle.transform, "");
        cycle.options = options.ToList();
        return cycle;
    }

    static UISelectionSlider Slider(UINavigator navigator, string label)
    {
        // The label text is made but not kept; the slider's setting is a sprite, the "Bar".
        var slider = Element<UISelectionSlider>(navigator, label);
        Text(label, slider.transform, label);
        slider.setting = Add<SpriteRenderer>("Bar", slider.transform);
        return slider;
    }

    static UISelectionButton Button(UINavigator navigator, string label)
    {
        var button = Element<UISelectionButton>(navigator, label);
        button.title = Text("Button", button.transform, label);
        button.setting = Text("Setting", button.transform, "");
        button.setting.enabled = false;   // the buttons show no value
        return button;
    }

    /// <summary>
    /// The keymap index selects which of the action's bindings this row edits: Primary for the
    /// first column, Secondary for the second.
    /// </summary>
    static UISelectionKeybind Keybind(KeybindMenu menu, string label, int action, AxisRange range, string category, KeymapIndex index)
    {
        var keybind = Element<UISelectionKeybind>(menu, label);
        keybind.menu = menu;
        keybind.actionId = action;
        keybind.actionRange = range;
        keybind.category = category;
        keybind.keymapIndex = index;
        keybind.setting = Text(label, keybind.transform, "");
        return keybind;
    }

    static TextMeshPro Text(string name, Transform parent, string text)
    {
        var tmp = Add<TextMeshPro>(name, parent);
        tmp.text = text;
        return tmp;
    }

    /// Points the component's menu sound fields (menuAcceptEvent...) at the UI events of the banks (event:/ui/menu_accept...).
    static void Sounds(Component component)
    {
        // Only public instance fields are looked at.
        foreach (FieldInfo f in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            // The name must be "menu", at least one word character, then "Event", so a field named
            // just "menuEvent" is left alone.
            Match m = Regex.Match(f.Name, "^menu(\\w+)Event$");
            // Each capital letter of the captured part becomes "_" plus its lower case:
            // menuAcceptEvent captures "Accept", giving "_accept" and the path
            // "event:/ui/menu_accept"; a field named menuBackSelectEvent would map to
            // "event:/ui/menu_back_select".
            if (f.FieldType == typeof(EventReference) && m.Success)
                f.SetValue(component, new EventReference { Path = "event:/ui/menu" + Regex.Replace(m.Groups[1].Value, "[A-Z]", c => "_" + c.Value.ToLowerInvariant()) });
        }
    }
}
