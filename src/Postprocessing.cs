/*
 * Jitters the camera image by copying source to destination with a tiny random UV offset. The
 * offset is re-picked every 0.042 to 0.12 unscaled seconds while the journal flag is off. While
 * the flag is on, the last offset is kept.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class Postprocessing : MonoBehaviour
{
    private float timer;
    private float offsetY;
    private float offsetX;
    private bool useEffect;

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {

        if (QuaroRaController.inJournal)
        {
            useEffect = false;
        }
        else
        {
            useEffect = true;
        }

        if (useEffect)
        {
        if (timer <= 0)
        {
            offsetY = Random.Range(-0.0005f, 0.0005f);
            offsetX = Random.Range(-offsetY/2, offsetY/2);
            timer = Random.Range(0.042f,0.12f);
        }
        else {
            timer -= Time.unscaledDeltaTime;
        }
    }

        Graphics.Blit(source, destination, Vector2.one, new Vector2(offsetX, offsetY));
    }
}
