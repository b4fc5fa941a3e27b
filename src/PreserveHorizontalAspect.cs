/*
 * Keeps the camera's horizontal field of view on screens narrower than aspect 1.7 by widening the
 * vertical FOV. It keeps the Inspector FOV otherwise, and recomputes only when the aspect changes.
 */
using UnityEngine;

public class PreserveHorizontalAspect : MonoBehaviour
{
    Camera camera;
    float defaultFOV;
    float prevAspect;
    // Start is called before the first frame update
    void Start()
    {
        camera = GetComponent<Camera>();
        defaultFOV = camera.fieldOfView;
        if(camera.aspect < 1.7f) {
            // Converts the default vertical FOV to a horizontal one at 1.778 (16:9), then back to
            // vertical at the current aspect; on 4:3 this gives a larger vertical FOV.
            camera.fieldOfView = Camera.HorizontalToVerticalFieldOfView(Camera.VerticalToHorizontalFieldOfView(defaultFOV, 1.778f), camera.aspect);
        } else {
            camera.fieldOfView = defaultFOV;
        }
        prevAspect = camera.aspect;
    }

    // Update is called once per frame
    void Update()
    {
        if(prevAspect != camera.aspect) {
            if(camera.aspect < 1.7f) {
                camera.fieldOfView = Camera.HorizontalToVerticalFieldOfView(Camera.VerticalToHorizontalFieldOfView(defaultFOV, 1.778f), camera.aspect);
            } else {
                camera.fieldOfView = defaultFOV;
            }
            prevAspect = camera.aspect;
        }
    }
}
