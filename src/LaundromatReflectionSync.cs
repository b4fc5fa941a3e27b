/*
 * While both sprite renderers are assigned, this object's Renderer is fetched lazily in play mode
 * on the first LateUpdate. On later frames the code reads beatRenderer's sprite geometry, reports
 * the pivot, size and rect through DebugDisplay, and assigns the sprite's texture to _BeatTex on
 * the shared material. quaverRenderer only gates the update. RemoveRend puts the default textures
 * back and forgets the renderer.
 */
using UnityEngine;

public class LaundromatReflectionSync : MonoBehaviour
{
    public SpriteRenderer beatRenderer;
    public SpriteRenderer quaverRenderer;

    public Texture defaultBeat;
    public Texture defaultQuaver;
    Renderer rend;
    void GetRend()
    {
        rend = this.GetComponent<Renderer>();
    }
    void RemoveRend()
    {
        if(rend != null)
        {
            // These writes go to the shared material, so every renderer using it sees the default
            // textures.
            rend.sharedMaterial.SetTexture("_BeatTex",defaultBeat);
            rend.sharedMaterial.SetTexture("_QuaverTex",defaultQuaver);
        }
        rend = null;
    }
    void LateUpdate()
    {
        if(beatRenderer == null || quaverRenderer == null) return;
        var logString = "";
        if(rend == null && Application.isPlaying)
        {
            GetRend();
        }
        else if(rend != null)
        {
            var sr = beatRenderer;
            var tex = sr.sprite.texture;

            var pivot = sr.sprite.pivot;
            var w = sr.sprite.rect.width;
            var h = sr.sprite.rect.height;
            logString += "pivot point: " + pivot.ToString();
            logString += "\nw/h : " + sr.sprite.rect.width.ToString() + "/" + sr.sprite.rect.height.ToString();
            // pivot starts at the center of the rect
            Rect newRect = new Rect(pivot.x - w/2, pivot.y - h/2, w, h);
            // A pivot of (32, 32) with a 64x64 sprite gives newRect (0, 0, 64, 64). The int casts
            // truncate toward zero, so -0.5 becomes 0.
            Rect roundedRect = new Rect((int)newRect.x, (int)newRect.y, (int)newRect.width, (int)newRect.height);
            logString += "\nnewRect: " + roundedRect.ToString();
            var pixels = tex.GetPixels((int)newRect.x, (int)newRect.y, (int)newRect.width, (int)newRect.height);
            tex.Apply();
            
            rend.sharedMaterial.SetTexture("_BeatTex", tex);
        }
        // This runs whenever both renderers are set, and passes an empty string on frames that
        // took no measurement.
        DebugDisplay.SetText(logString);

    }
    void OnGUI()
    {
    }
}
