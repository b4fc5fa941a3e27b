using UnityEngine;

public class RotationMatch3D : MonoBehaviour
{
    [SerializeField]
    Transform target;
    [SerializeField]
    bool alsoMatchPosition;

    // LateUpdate is called once per frame after Update
    void LateUpdate()
    {
        transform.rotation = target.rotation;
        if (alsoMatchPosition)
            transform.position = target.position;
    }
}
