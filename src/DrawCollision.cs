/*
 * In the editor, draws a half-transparent green unit cube with the object's transform, so the cube
 * follows its position, rotation and scale.
 */
using UnityEngine;

public class DrawCollision : MonoBehaviour
{
    private void OnDrawGizmos()
    {
        Gizmos.color = new Color(0, 1, 0, 0.5f);
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawCube(Vector3.zero, Vector3.one);
    }
}
