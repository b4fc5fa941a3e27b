/*
 * Base for menu elements that grow while selected and shrink back otherwise. A caller must call
 * Selected on every frame the element is current. Update clears the flag each frame, so once the
 * calls stop the scale eases back to its starting size. Subclasses read selected before calling
 * base.Update, because it is cleared there.
 */
using UnityEngine;

public class UISelectionBase : MonoBehaviour {
    public float selectSpeed = 0.2f;
    public Vector3 selectSize;
    protected Vector3 defaultSize;
    protected Vector3 sizeVelocity = Vector3.zero;
    public bool isTimeScaleDependent = true;

    protected bool selected;
    protected bool focused;

    protected Rewired.Player rewired;

    protected virtual void Start() {
        rewired = Rewired.ReInput.players.GetPlayer(0);
        defaultSize = transform.localScale;
    }
    protected virtual void Update() {
        if (!selected) {
            transform.localScale = Vector3.SmoothDamp(transform.localScale, defaultSize, ref sizeVelocity, selectSpeed, Mathf.Infinity, (isTimeScaleDependent ? Time.deltaTime : Time.unscaledDeltaTime));
        }
        selected = false;
    }


    public virtual void Selected() {
        selected = true;
        transform.localScale = Vector3.SmoothDamp(transform.localScale, selectSize, ref sizeVelocity, selectSpeed, Mathf.Infinity, (isTimeScaleDependent ? Time.deltaTime : Time.unscaledDeltaTime));
    }
    public virtual void Refresh() {}
    public bool IsFocused() { return focused; }
    public void SetFocused(bool f) { focused = f; }
}
