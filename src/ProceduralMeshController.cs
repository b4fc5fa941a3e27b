/*
 * Builds a one-square-unit quad centred on the origin in the XY plane, giving all four vertices
 * the same colour so the quad renders as one flat colour.
 */
using UnityEngine;

public static class ProceduralMeshController
{
    public static Mesh CreateQuadWithColor(Color32 Color)
    {
        Mesh mesh = new Mesh();

        Vector3[] vertices = new Vector3[4]
        {
            new Vector3(-0.5f, 0.5f, 0.0f),
            new Vector3(0.5f, 0.5f, 0.0f),
            new Vector3(0.5f, -0.5f, 0.0f),
            new Vector3(-0.5f, -0.5f, 0.0f)
        };

        Color32[] colors = new Color32[4]
        {
            Color,
            Color,
            Color,
            Color
        };

        // Both triangles share the diagonal from vertex 0 to vertex 2. Both run clockwise when
        // seen from negative Z, which is the winding Unity treats as front-facing.
        int[] triangles = new int[6]
        {
            // upper right triangle
            0, 1, 2,
            // lower left triangle
            0, 2, 3
        };

        mesh.vertices = vertices;
        mesh.colors32 = colors;
        mesh.triangles = triangles;

        return mesh;
    }
}
