/*
 * Menu button that tints its text while selected. When Interact is pressed on it, an optional veto
 * check runs first. If the press is allowed, the press callback and the accept sound fire; if it
 * is vetoed, a refuse sound plays.
 */
using UnityEngine;
using FMODUnity;

public class UISelectionButton : UISelectionBase {
    [Header("Colors")]
    public Color selectColor;

    [Header("Sound effects")]
    public EventReference menuAcceptEvent;
    public EventReference menuRefuseEvent;

    [Header("Setting text")]
    public TMPro.TextMeshPro title;
    public TMPro.TextMeshPro setting;

    [HideInInspector]
    public UIBeforeButtonPress BeforePress;
    [HideInInspector]
    public UIAfterButtonPress AfterPress;

    Color defaultColor;
    protected override void Start() {
        base.Start();
        defaultColor = setting.color;
    }

    protected override void Update() {
        // Checked before base.Update, which clears selected.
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

    void Focused() {
        if (rewired.GetButtonDown("Interact")) {
            // With no BeforePress delegate the press is allowed.
            if(BeforePress?.Invoke(this) ?? true) {
                AfterPress?.Invoke(this);
                RuntimeManager.PlayOneShot(menuAcceptEvent);
            }
            else {
                RuntimeManager.PlayOneShot(menuRefuseEvent);
            }
        }
    }

    public bool isSelected() {
        return selected;
    }
}
