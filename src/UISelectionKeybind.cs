/*
 * Menu entry that shows and rebinds one input action for the controller chosen in the keybind
 * menu. Refresh picks the binding to show by its position among the matching element maps and
 * writes its key name. An allowed Interact press turns off the keyboard maps. After a short delay,
 * the menu then starts listening for a new input.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using Rewired;

public class UISelectionKeybind : UISelectionBase {
    [Header("UI Selection Keybind")]
    public KeybindMenu menu;

    [ActionIdProperty(typeof(RewiredConsts.Action))]
    public int actionId;

    [Header("Colors")]
    public Color selectColor;

    [Header("Sound effects")]
    public EventReference menuAcceptEvent;
    public EventReference menuRefuseEvent;

    [Header("Settings")]
    public TMPro.TextMeshPro setting;

    [Tooltip("Default: Overworld Movement; Rhythm: Rhythm Gameplay")]
    public string category = "Default";

    public KeymapIndex keymapIndex;

    public AxisRange actionRange;
    [HideInInspector]
    public UIBeforeKeybindPress BeforePress;
    [HideInInspector]
    public UIAfterKeybindPress AfterPress;

    public ControllerMap controllerMap {
        get {
            // Returns null when no controller is chosen; Refresh and Focused stop early on null.
            if (menu.controller == null) {
                Debug.Log("No Controller!");
                return null;
            }
            // Looks up this category's map in the Custom layout.
            return rewired.controllers.maps.GetMap(menu.controller.type, menu.controller.id, category, "Custom");
        }
    }
    [HideInInspector]
    public ActionElementMap actionElementMap;
    [HideInInspector]
    public int actionElementMapId;

    Color defaultColor;
    protected override void Start() {
        base.Start();
        
        defaultColor = setting.color;
    }

    protected override void Update() {

        if (!selected) {
            setting.color = defaultColor;
        }
        base.Update();
    }

    public override void Selected() {
        base.Selected();
        setting.color = selectColor;
        Focused();
    }

    public override void Refresh() {
        // Switches the stored keyboard layout to the custom one before maps are read.
        FileStorage.options.SetAndApplyKeyboardLayoutIndex(RewiredConsts.Layout.Keyboard.CUSTOM);
        int i = (int)keymapIndex;
        // Cleared before the null check, so a missing map leaves no stale binding, though the
        // label keeps its old text.
        actionElementMap = null;
        actionElementMapId = -1;
        if (controllerMap == null) return;
        foreach (ActionElementMap elementMap in controllerMap.ElementMapsWithAction(actionId)) {
            if (elementMap.ShowInField(actionRange)) {
                // keymapIndex counts matching maps from 0: with 1, the first match is skipped and
                // the second is taken.
                if (i != 0) {
                    i--;
                }
                else {
                    actionElementMap = elementMap;
                    actionElementMapId = elementMap.id;
                    break;
                }
            }
        }
        // None when there are fewer matches than keymapIndex needs.
        setting.text = actionElementMap != null ? actionElementMap.elementIdentifierName : "None";
        QuaroRaController.updateKeybindText = true;
        base.Refresh();
    }
    void Focused() {
        if (rewired.GetButtonDown("Interact")) {
            if (BeforePress?.Invoke(this) ?? true) {
                AfterPress?.Invoke(this);
                RuntimeManager.PlayOneShot(menuAcceptEvent);
                if (controllerMap == null) return;

                // All keyboard maps are disabled before listening starts; this class does not
                // enable them again.
                rewired.controllers.maps.SetAllMapsEnabled(false, ControllerType.Keyboard);

                StartCoroutine(StartListeningDelayed());

            }
            else {
                RuntimeManager.PlayOneShot(menuRefuseEvent);
            }
        }
    }

    IEnumerator StartListeningDelayed() {
        // WaitForSeconds counts scaled time; the wait keeps listening from starting in the same
        // frame as the Interact press.
        yield return new WaitForSeconds(0.1f);
        menu.StartListening();

        setting.text = "Rebinding";
    }

    public bool isSelected() {
        return selected;
    }
}
