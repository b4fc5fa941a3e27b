/*
 * Hides this sprite at start when the background bars option is off, and never turns it back on.
 */
using UnityEngine;

public class ToggleBGBars : MonoBehaviour
{
    void Start()
    {
        var spriteRenderer = GetComponent<SpriteRenderer>();
        if (!FileStorage.options.isBGBarsOn)
        {
            spriteRenderer.enabled = false;
        }
    }
}
