/*
 * Colour and placement of one of the setlist menu's background quads.
 */
using UnityEngine;

[System.Serializable]
public struct UIQuadProperties
{
    public Color color;
    public Vector3 offset;
    public Vector3 scale;
    public float angle;
}
