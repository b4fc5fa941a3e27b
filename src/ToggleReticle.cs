/*
 * Hides this sprite at start when the reticle option is off, and never turns it back on.
 */
using UnityEngine;

public class ToggleReticle : MonoBehaviour
{
    void Start()
    {
        var spriteRenderer = GetComponent<SpriteRenderer>();
        if (!FileStorage.options.isReticleOn)
        {
            spriteRenderer.enabled = false;
        }
    }
}
