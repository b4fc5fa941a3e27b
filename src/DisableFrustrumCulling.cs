/*
 * Before each cull, replaces the camera's culling matrix with a huge orthographic box based on its
 * view, so objects outside the real frustum are still drawn. Disabling the component restores the
 * normal culling matrix.
 */
using UnityEngine;
 
public class DisableFrustrumCulling : MonoBehaviour
{
    Camera cam;

    void Start()
    {
        cam = GetComponent<Camera>();
	}
     
 
    void OnPreCull()
    {
        cam.cullingMatrix = 
        Matrix4x4.Ortho(-99999, 99999, -99999, 99999, 0.001f, 99999) * 
        Matrix4x4.Translate(Vector3.forward * -99999 / 2f) * 
        cam.worldToCameraMatrix;
    }
     
    void OnDisable()
    {
        cam.ResetCullingMatrix();
    }
}
