/*
 * A setlist panel attached to one of the background quads. While it opens, time runs from 0 to 1
 * at speed per second and the parent quad moves from its own offset and angle to parentNewOffset
 * and parentNewAngle; the panel sits at offset within it.
 */
using UnityEngine;

[System.Serializable]
public class SetlistAttachmentUI
{
    public Transform transform;
    public int parentIndex;
    public float time;
    public float speed;
    public Vector3 parentNewOffset;
    public float parentNewAngle;
    public Vector3 offset;
}
