/*
 * Menu element that steps through a list of option strings. The index lives in a WrapCounter,
 * starts from GetValue, and each change goes out through SetValue. While the element is selected,
 * Interact toggles a focused mode. Only in that mode do directional inputs step the index, play a
 * toggle sound and push the new value.
 */
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

public class UISelectionCycle : UISelectionBase {
    [Header("Colors")]
    public Color selectColor;
    public Color focusColor;

    [Header("Sounds effects")]
    public EventReference menuAcceptEvent;
    public EventReference menuBackEvent;
    public EventReference menuOptionToggleEvent;
    public EventReference menuSelectEvent;

    [Header("Setting text")]
    public TMPro.TextMeshPro setting;

    [Header("Options")]
    [TextArea]
    public List<string> options;

    public bool wraps = true;
    
    public int cycleValue {
        // Reads 0 with no getter; writes are dropped with no setter.
        get => GetValue?.Invoke() ?? 0;
        set => SetValue?.Invoke(value);
    }
    [HideInInspector]
    public UIGetCycleValue GetValue;
    [HideInInspector]
    public UISetCycleValue SetValue;

    protected WrapCounter index;

    Color defaultColor;
    protected override void Start() {
        base.Start();
        defaultColor = setting.color;
        // GetValue must be assigned before Start for the stored value to show here.
        index = new WrapCounter(options.Count, cycleValue);
    }

    protected override void Update() {
        if (!selected) {
            setting.color = defaultColor;
        }
        setting.text = options[index];
        base.Update();
    }

    public override void Selected() {
        base.Selected();
        setting.color = selectColor;
        Focused();
    }

    void Focused() {
        if (rewired.GetButtonDown("Interact")) {
            // The same button both enters and leaves focus, with a matching sound.
            focused = !focused;
            if (focused) {
                RuntimeManager.PlayOneShot(menuAcceptEvent);
            }
            else {
                RuntimeManager.PlayOneShot(menuBackEvent);

            }
        }


        // Cancel or Back always clear focus and play the back sound, even when focus was already
        // off.
        if (rewired.GetButtonDown("Cancel") || rewired.GetButtonDown("Back")) {
            focused = false;

            RuntimeManager.PlayOneShot(menuBackEvent);

        }

        if (focused) {
            setting.color = focusColor;
            if (rewired.GetButtonDown("Horizontal") || rewired.GetButtonDown("Vertical") || rewired.GetButtonDown("Interact Right")) {
                // Value and sound are pushed only when the counter reports a change; wraps decides
                // what happens at either end.
                if(index.Incr(wraps).Changed()) {

                    cycleValue = index;

                    RuntimeManager.PlayOneShot(menuOptionToggleEvent);
                }
            }

            if (rewired.GetNegativeButtonDown("Horizontal") || rewired.GetNegativeButtonDown("Vertical") || rewired.GetButtonDown("Interact Left")) {
                if (index.Decr(wraps).Changed()) {

                    cycleValue = index;

                    RuntimeManager.PlayOneShot(menuOptionToggleEvent);
                }
            }
        }
    }

    public void PopulateOptions<T>(IList<T> array, int selected=0) {
        options = new List<string>();
        foreach(var element in array) {
            options.Add(element.ToString());
        }
        // Replaces the list and rebuilds the counter; SetValue is not called.
        index = new WrapCounter(options.Count, selected);
    }
    public void PopulateOptions<T>(IList<T> array, T selected) {
        PopulateOptions(array, array.IndexOf(selected));
    }

    public int GetCurrentIndex() {
        return index;
    }

    public void SetCurrentIndex(int loc) {
        // Clamps into range: with three options, 5 becomes 2 and -1 becomes 0; SetValue is not
        // called.
        index.value = Mathf.Max((loc >= options.Count ? options.Count - 1 : loc), 0);
    }

    public void SetCurrentIndex(string name) {
        int i = 0;
        // Searches from the end, so the last option containing name wins: with Low, Medium and
        // Lowest, the name Low gives index 2. With no match the loop ends at -1 and the index
        // falls back to 0.
        for (i = options.Count-1; i >= 0; i--) {
            if (options[i].Contains(name)) {
                break;
            }
        }
        if (i >= 0) index.value = i;
        else index.value = 0;
    }
}
