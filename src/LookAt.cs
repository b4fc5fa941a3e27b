/*
 * Turns this object toward the main camera when lookAtMainCamera is set, otherwise toward target.
 * This happens every Update and inspector change, also in edit mode. With the flag set and no main
 * camera, it does not fall back to target.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LookAt : MonoBehaviour
{
    public bool lookAtMainCamera;
    public Transform target;

    void Update()
    {
        Look();
    }
    void OnValidate()
    {
        Look();
    }
    void Look()
    {
        if(lookAtMainCamera)
        {
            if(Camera.main != null)
            {
                transform.LookAt(Camera.main.transform);
            }
            return;
        }

        if(target == null) return;

        transform.LookAt(target, Vector3.up);
    }
}
