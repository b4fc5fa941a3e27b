/*
 * Spins the object about one local axis at 60 times multiplier degrees per second, in the negative
 * direction: axis 1 is Y, 0 is X, any other value Z.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
    public int axis = 1;
    public float multiplier = 1;

    void Update()
    {
        if(axis == 1) {
            transform.Rotate(0f, -Time.deltaTime * 60 * multiplier, 0f, Space.Self);
        } else if(axis == 0) {
            transform.Rotate(-Time.deltaTime * 60 * multiplier, 0f, 0f, Space.Self);
        } else {
            transform.Rotate(0f, 0f, -Time.deltaTime * 60 * multiplier, Space.Self);
        }
        
    }
}
