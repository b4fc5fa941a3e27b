/*
 * Loads an image file from a path relative to the data folder each time the object is enabled. It
 * shows the image on this object's SpriteRenderer or UI Image. The previous sprite and its texture
 * are destroyed when a new one replaces them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class LoadExternalImage : MonoBehaviour
{
    [Tooltip("Example: /../../Screencaps/Filename.jpg")]
    public string path = "";

    Sprite loaded;

    void OnEnable()
    {
        StartCoroutine(LoadImage());
    }

    IEnumerator LoadImage(){
        // The path is appended to Application.dataPath unchanged, so it needs a leading slash as
        // in the tooltip example.
        using (UnityWebRequest uwr = UnityWebRequest.Get("file:///" + Application.dataPath + path)) {
            yield return uwr.SendWebRequest();
            if(string.IsNullOrEmpty(uwr.error)) {

                // The 2x2 size is a placeholder; LoadImage resizes the texture to the decoded
                // image.
                Texture2D tex = new Texture2D(2,2);
                tex.LoadImage(uwr.downloadHandler.data);
                Sprite s = Sprite.Create(tex, new Rect(0,0,tex.width,tex.height), new Vector2(.5f,.5f));
                // The old sprite is freed only after the new one exists, so it stays visible if
                // the request fails.
                if(loaded != null) {
                    Destroy(loaded.texture);
                    Destroy(loaded);
                }
                loaded = s;

                // SpriteRenderer is tried before Image.
                if(TryGetComponent(out SpriteRenderer r)) {
                    r.sprite = s;
                } else if(TryGetComponent(out Image i)) {
                    i.sprite = s;
                } else {
                    Debug.LogError("Object Has No Compatible Renderer!");
                }

            } else {
                Debug.Log(uwr.error);
            }
        }
    }
}
