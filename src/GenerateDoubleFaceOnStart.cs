/*
 * On Start, makes the mesh show from both sides. It appends a copy of every vertex with its normal
 * flipped, and a copy of every triangle that points at those copies with its winding reversed.
 * Reading .mesh gives this filter its own mesh instance, so the shared asset is not changed.
 */
using UnityEngine;

public class GenerateDoubleFaceOnStart : MonoBehaviour
{
    void Start()
    {
        Mesh mesh = GetComponent<MeshFilter>().mesh;
        Vector3[] vertices = mesh.vertices;
        Vector2[] uvs = mesh.uv;
        Vector3[] normals = mesh.normals;

        int oldSize = vertices.Length;
        Vector3[] newVerts = new Vector3[oldSize * 2];
        Vector2[] newUVs = new Vector2[oldSize * 2];
        Vector3[] newNormals = new Vector3[oldSize * 2];

        for (int i = 0; i < oldSize; i++)
        {
            // Copies sit at index i + oldSize, so the first half keeps the original vertices and
            // their indices unchanged.
            newVerts[i] = newVerts[i + oldSize] = vertices[i];
            newUVs[i] = newUVs[i + oldSize] = uvs[i];

            newNormals[i] = normals[i];
            newNormals[i + oldSize] = -normals[i];
        }

        int[] oldTris = mesh.triangles;
        int oldTriSize = oldTris.Length;
        int[] newTris = new int[oldTriSize * 2];
        for (int i = 0; i < oldTriSize; i += 3)
        {
            newTris[i] = oldTris[i];
            newTris[i + 1] = oldTris[i + 1];
            newTris[i + 2] = oldTris[i + 2];

            int i2 = i + oldTriSize;

            newTris[i2] = oldTris[i] + oldSize;
            // Swapping the last two indices reverses the winding so the copy faces the other way;
            // with 4 vertices, triangle (0,1,2) gains the copy (4,6,5).
            newTris[i2 + 2] = oldTris[i + 1] + oldSize;
            newTris[i2 + 1] = oldTris[i + 2] + oldSize;
        }


        mesh.vertices = newVerts;
        mesh.uv = newUVs;
        mesh.normals = newNormals;
        mesh.triangles = newTris;

    }
}
