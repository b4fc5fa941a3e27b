/*
 * At random gaps of 0.042 to 0.12 unscaled seconds, adds a vertical nudge of up to ±0.003 to the
 * camera's world position. The nudges are added, so they build up over time.
 */
using UnityEngine;

public class CameraWobble : MonoBehaviour
{
    float timer;
    float offsetY;
    Camera cam;

    void Start()
    {
        cam = GetComponent<Camera>();
    }

    void LateUpdate()
    {
        if (timer <= 0)
        {
            offsetY = Random.Range(-0.003f, 0.003f);
            cam.transform.position += new Vector3(0, offsetY, 0);
            timer = Random.Range(0.042f, 0.12f);
        }
        else timer -= Time.unscaledDeltaTime;
    }
}
