/*
 * Switches the CanvasScaler between matching height and matching width by the main camera's aspect
 * ratio, and rechecks whenever that ratio changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPreserveHorizontalAspect : MonoBehaviour {
    Camera camera;
    CanvasScaler scaler;
    float UIMatchWidthOrHeight;
    float prevAspect;
    // Use this for initialization
    void Start () {
        camera = Camera.main;
        scaler = GetComponent<CanvasScaler>();
        // Below 1.7 (4:3 is 1.33) the scaler matches height; 16:9, about 1.78, matches width.
        if (camera.aspect < 1.7f)  {
            scaler.matchWidthOrHeight = 1;
        }
        else {
            scaler.matchWidthOrHeight = 0;
        }
        prevAspect = camera.aspect;
	}
	
	// Update is called once per frame
	void Update () {
		if(prevAspect != camera.aspect) {
            if (camera.aspect < 1.7f) {
                scaler.matchWidthOrHeight = 1;
            }
            else {
                scaler.matchWidthOrHeight = 0;
            }
        }
        prevAspect = camera.aspect;
	}
}
