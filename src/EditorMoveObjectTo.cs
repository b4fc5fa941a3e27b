using UnityEngine;

/// <summary>
/// This is a utility class that makes moving two objects in relation to one another easier.
/// </summary>
[ExecuteInEditMode]
public class EditorMoveObjectTo : MonoBehaviour
{
    public bool useRotation = false;
    public Transform from;
    public Transform to;

    void MoveFromTo()
    {
        from.position = to.position;
        if(useRotation) from.rotation = to.rotation;
    }
}
