/*
 * Replaces tokens written as <c>...</c> in a TextMeshPro or TextMeshProUGUI text with the name of
 * the input bound to that action on player 0's current controller. RefreshKeybinds runs on enable
 * and every frame, but only rebuilds when the text was changed from outside, the controller type
 * changed, or QuaroRaController.updateKeybindText is set. ogText keeps the tokenized source and
 * replacedText the last output, so a rebuild can restore the tokens before substituting again.
 * Both component branches share these fields and follow the same steps.
 */
using TMPro;
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Rewired;

public class KeybindTextReplace : MonoBehaviour
{
    private TextMeshPro text;
    private TextMeshProUGUI textUi;
    private string ogText;

    private string replacedText;
    public Controller controller => rewired.controllers.GetController(QuaroRaController.currentControllerType, 0);
    /// <summary>
    /// Maps of every category and layout for that controller; RefreshKeybinds filters them by the
    /// saved layout.
    /// </summary>
    public IList<ControllerMap> controllerMaps => (controller == null) ? null : rewired.controllers.maps.GetMaps(controller.type, controller.id);

    Player rewired;

    ControllerType prevControllerType;

    private void OnEnable()
    {
        // Components are looked up on every enable; a missing one is null and its branch below is
        // skipped.
        rewired = ReInput.players.GetPlayer(0);
        text = GetComponent<TextMeshPro>();
        textUi = GetComponent<TextMeshProUGUI>();
        RefreshKeybinds();
    }
    /// <summary>
    /// Runs each frame so a controller switch or a text change made elsewhere shows up on the next
    /// frame.
    /// </summary>
    void Update()
    {
        RefreshKeybinds();
    }
    void RefreshKeybinds()
    {
        if (text) {
            // Text differing from the last output is new source and is saved; text equal to it is
            // this script's own output, so the source is put back to restore the tokens.
            if (text.text != replacedText || prevControllerType != QuaroRaController.currentControllerType || QuaroRaController.updateKeybindText) {
                if (text.text != replacedText) {
                    ogText = text.text;
                }
                else {
                    text.text = ogText;
                }
                prevControllerType = QuaroRaController.currentControllerType;
                // The lookarounds keep the tags out of the match, Singleline lets a token span
                // lines, and the content must start and end with non-space, so at least two
                // characters: "<c>Jump</c>" yields "Jump" while a one-letter token is left
                // unmatched.
                Regex regexp = new Regex(@"(?<=<c>)([^\s].*?[^\s])(?=</c>)", RegexOptions.Singleline);

                foreach (Match m in regexp.Matches(text.text)) //extract things for each instance found
                {
                    // Group 0 is the whole match, which the lookarounds limit to the text between
                    // the tags.
                    string all = m.Groups[0].Value;
                    if (all != "" && controllerMaps != null) {
                        // The action name comes first, then optional parts: "2" takes the second
                        // qualifying binding, "+" or "-" keeps only bindings shown for the
                        // positive or negative axis, e.g. "Move|-|2" picks the second negative
                        // Move binding.
                        string[] split = all.Split('|');
                        bool alt = false;
                        int axisRange = 0;
                        foreach (string s in split) {
                            if (s == "2") {
                                alt = true;
                            }
                            if (s == "+") {
                                axisRange = 1;
                            }
                            else if (s == "-") {
                                axisRange = -1;
                            }
                        }
                        foreach (ControllerMap controllerMap in controllerMaps) {
                            bool onKeyboardCond = QuaroRaController.currentControllerType == ControllerType.Keyboard;
                            bool onGamepadCond = QuaroRaController.currentControllerType == ControllerType.Joystick;
                            int setKeyboardLayout = FileStorage.options.GetKeyboardLayoutIndex();
                            int setGamepadLayout = FileStorage.options.GetGamepadLayoutIndex();
                            int mapLayout = controllerMap.layoutId;
                            // Keyboard and joystick maps count only in the layout saved in
                            // options; maps of other controller types pass unfiltered.
                            if ((onKeyboardCond && mapLayout != setKeyboardLayout) || (onGamepadCond && mapLayout != setGamepadLayout)) {
                                continue;
                            }
                            bool pushed = false;
                            // Bindings are looked up by the action name, the first token part.
                            IEnumerable<ActionElementMap> maps = controllerMap.ElementMapsWithAction(split[0], true);
                            foreach (ActionElementMap elementMap in maps) {
                                string name = elementMap.elementIdentifierName;
                                // Long shoulder and trigger names are shortened, e.g. "Right
                                // Trigger" becomes "RT"; other names pass through.
                                switch (name) {
                                    case "Right Trigger":
                                        name = "RT";
                                        break;
                                    case "Left Trigger":
                                        name = "LT";
                                        break;
                                    case "Right Shoulder":
                                        name = "RB";
                                        break;
                                    case "Left Shoulder":
                                        name = "LB";
                                        break;
                                    default: break;
                                }
                                // With no sign any binding qualifies; alt belongs to the token, so
                                // the skipped first match may lie in an earlier map.
                                if ((axisRange == 1 && elementMap.ShowInField(AxisRange.Positive)) || (axisRange == -1 && elementMap.ShowInField(AxisRange.Negative)) || axisRange == 0) {
                                    if (alt) {
                                        alt = false;
                                        continue;
                                    }
                                    else {
                                        pushed = true;
                                        // Every copy of this token in the text is replaced, and a
                                        // D-Pad name loses its prefix, e.g. "D-Pad Up" becomes
                                        // "Up".
                                        text.text = text.text.Replace("<c>" + m.Groups[0].Value + "</c>", name.Replace("D-Pad ", ""));
                                        replacedText = text.text;
                                        break;
                                    }
                                }
                            }
                            // Only the first map that yields a name is used; a token with no
                            // matching binding stays in the text with its tags.
                            if (pushed) {
                                break;
                            }
                        }
                    }
                }
            }
        }
        if (textUi) {
            // Same rebuild rule and steps as the TextMeshPro branch, applied to the UI text
            // component.
            if (textUi.text != replacedText || prevControllerType != QuaroRaController.currentControllerType || QuaroRaController.updateKeybindText) {
                if (textUi.text != replacedText) {
                    ogText = textUi.text;
                }
                else {
                    textUi.text = ogText;
                }
                prevControllerType = QuaroRaController.currentControllerType;
                Regex regexp = new Regex(@"(?<=<c>)([^\s].*?[^\s])(?=</c>)", RegexOptions.Singleline);

                foreach (Match m in regexp.Matches(textUi.text)) //extract things for each instance found
                {
                    string all = m.Groups[0].Value;
                    if (all != "" && controllerMaps != null) {
                        string[] split = all.Split('|');
                        bool alt = false;
                        int axisRange = 0;
                        foreach (string s in split) {
                            if (s == "2") {
                                alt = true;
                            }
                            if (s == "+") {
                                axisRange = 1;
                            }
                            else if (s == "-") {
                                axisRange = -1;
                            }
                        }
                        foreach (ControllerMap controllerMap in controllerMaps) {
                            bool onKeyboardCond = QuaroRaController.currentControllerType == ControllerType.Keyboard;
                            bool onGamepadCond = QuaroRaController.currentControllerType == ControllerType.Joystick;
                            int setKeyboardLayout = FileStorage.options.GetKeyboardLayoutIndex();
                            int setGamepadLayout = FileStorage.options.GetGamepadLayoutIndex();
                            int mapLayout = controllerMap.layoutId;
                            if ((onKeyboardCond && mapLayout != setKeyboardLayout) || (onGamepadCond && mapLayout != setGamepadLayout)) {
                                continue;
                            }
                            bool pushed = false;
                            IEnumerable<ActionElementMap> maps = controllerMap.ElementMapsWithAction(split[0], true);
                            foreach (ActionElementMap elementMap in maps) {
                                string name = elementMap.elementIdentifierName;
                                switch (name) {
                                    case "Right Trigger":
                                        name = "RT";
                                        break;
                                    case "Left Trigger":
                                        name = "LT";
                                        break;
                                    case "Right Shoulder":
                                        name = "RB";
                                        break;
                                    case "Left Shoulder":
                                        name = "LB";
                                        break;
                                    default: break;
                                }
                                if ((axisRange == 1 && elementMap.ShowInField(AxisRange.Positive)) || (axisRange == -1 && elementMap.ShowInField(AxisRange.Negative)) || axisRange == 0) {
                                    if (alt) {
                                        alt = false;
                                        continue;
                                    }
                                    else {
                                        pushed = true;
                                        // Here the binding name is inserted as it is, with no
                                        // D-Pad prefix removed.
                                        textUi.text = textUi.text.Replace("<c>" + m.Groups[0].Value + "</c>", name);
                                        replacedText = textUi.text;
                                        break;
                                    }
                                }
                            }
                            if (pushed) {
                                break;
                            }
                        }
                    }
                }
            }
        }

    }
}
