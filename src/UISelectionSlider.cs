/*
 * Menu slider whose value lives outside it and is read and written through the GetValue and
 * SetValue delegates. Each frame the bar sprite is scaled on x to the value's place between
 * sliderMin and sliderMax. While the slider is selected, Interact toggles a focused mode. In that
 * mode, positive or negative inputs add or remove one sliderTick, clamped to the bounds, and play
 * a toggle sound pitched by the new position.
 */
using UnityEngine;
using FMOD.Studio;
using FMODUnity;

public class UISelectionSlider : UISelectionBase {
    [Header("Colors")]
    public Color selectColor;
    public Color focusColor;

    [Header("Sounds effects")]
    public EventReference menuAcceptEvent;
    public EventReference menuBackEvent;
    public EventReference menuOptionToggleEvent;
    public EventReference menuSelectEvent;

    [Header("Setting text")]
    public SpriteRenderer setting;


    [Header("Value bounds")]
    [Tooltip("The amount added to/removed from the slider value each button press")]
    public float sliderTick = 0.1f;
    [Tooltip("The lowest value that the slider can contain")]
    public float sliderMin = 0f;
    [Tooltip("the highest value that the slider can contain")]
    public float sliderMax = 1f;
    public float sliderValue {
        get => GetValue?.Invoke() ?? 0;
        set => SetValue?.Invoke(value);
    }
    public float sliderNormal {
        // Maps the value to 0..1: with range 0..10, a value of 4 gives 0.4; a missing getter reads
        // as 0.
        get => Mathf.InverseLerp(sliderMin, sliderMax, GetValue?.Invoke() ?? 0);
        // Input is clamped first, so 1.5 writes sliderMax.
        set => SetValue?.Invoke(Mathf.Lerp(sliderMin, sliderMax, Mathf.Clamp01(value)));
    }
    [HideInInspector]
    public UIGetSliderValue GetValue;
    [HideInInspector]
    public UISetSliderValue SetValue;

    Vector3 barScale;
    Color defaultColor;
    protected override void Start() {
        base.Start();
        defaultColor = setting.color;
        barScale = setting.transform.localScale;
    }

    protected override void Update() {
        if (!selected) {
            setting.color = defaultColor;
        }
        // Keeps at least 1% of the original width, so an empty slider still shows a sliver.
        float sizeX = barScale.x * Mathf.Max(0.01f, sliderNormal);
        setting.transform.localScale = new Vector3(sizeX, barScale.y, barScale.z);
        base.Update();
    }

    public override void Selected() {
        base.Selected();
        setting.color = selectColor;
        Focused();
    }

    void Focused() {
        if (rewired.GetButtonDown("Interact")) {
            focused = !focused;
            if (focused) {
                RuntimeManager.PlayOneShot(menuAcceptEvent);
            }
            else {
                RuntimeManager.PlayOneShot(menuBackEvent);

            }
        }


        if (rewired.GetButtonDown("Cancel") || rewired.GetButtonDown("Back")) {
            focused = false;

            RuntimeManager.PlayOneShot(menuBackEvent);

        }

        if (focused) {
            setting.color = focusColor;
            if (rewired.GetButtonDown("Horizontal") || rewired.GetButtonDown("Vertical") || rewired.GetButtonDown("Interact Right")) {

                // For example, 0.95 plus a tick of 0.1 clamps to 1.
                sliderValue = Mathf.Clamp(sliderValue + sliderTick, sliderMin, sliderMax);

                EventInstance sound = RuntimeManager.CreateInstance(menuOptionToggleEvent);
                // Reads the value back through GetValue after the write: at the top the pitch is
                // 2, at the bottom 1.
                sound.setPitch(1.0f + this.sliderNormal);
                sound.start();
                // Releasing right after start lets FMOD free the instance once the sound ends.
                sound.release();
            }

            if (rewired.GetNegativeButtonDown("Horizontal") || rewired.GetNegativeButtonDown("Vertical") || rewired.GetButtonDown("Interact Left")) {

                sliderValue = Mathf.Clamp(sliderValue - sliderTick, sliderMin, sliderMax);

                EventInstance sound = RuntimeManager.CreateInstance(menuOptionToggleEvent);
                sound.setPitch(1.0f + this.sliderNormal);
                sound.start();
                sound.release();
            }
        }  

    }
}
