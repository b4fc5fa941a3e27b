/*
 * Each LateUpdate while the setlist is active, places it 1.125 units in front of the main camera,
 * rotated with the camera and at a fixed scale.
 */
using UnityEngine;

public class SetlistController : MonoBehaviour {
    public Setlist setlist;
    private Camera camera;

    private void Start() {
        camera = UnityEngine.Camera.main;
    }

    private void LateUpdate() {
        if(setlist.mode == SetlistMode.Inactive)
            return;

        transform.position = camera.transform.position + camera.transform.forward * 1.125f;
        transform.rotation = camera.transform.rotation;
        transform.localScale = new Vector3(0.175f, 0.175f, 0.25f);
    }
}
