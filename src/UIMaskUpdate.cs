/*
 * Turns the sibling Mask off and on each physics step, or each frame after Update when
 * useLateUpdate is set; this also runs in the editor.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UIMaskUpdate : MonoBehaviour {
    [Tooltip("If false, will use FixedUpdate instead")]
    public bool useLateUpdate;
    Mask mask;
    void Start() {
        mask = this.GetComponent<Mask>();
    }

    void FixedUpdate() {
        if (useLateUpdate) return;

        mask.enabled = false;
        mask.enabled = true;
    }

    void LateUpdate () {
        if (!useLateUpdate) return;

        mask.enabled = false;
        mask.enabled = true;

   }
}
