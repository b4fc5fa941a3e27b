// Stand-in for the Unity engine: Mesh (vertex data stored as set; bounds follow the vertices unless set)
// and MeshFilter, whose .mesh gives the filter its own copy of its shared mesh.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        Vector3[] norms = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        Color32[] cols = new Color32[0];
        int[] tris = new int[0];
        /// The filter whose own copy this is (see MeshFilter.mesh).
        internal MeshFilter owner;

        public Mesh() { }
        internal Mesh(Mesh source)
        {
            // The copy keeps the source's name as is, whereas Unity adds " Instance" to a mesh
            // copied through MeshFilter.mesh.
            name = source.name;
            verts = (Vector3[])source.verts.Clone();
            norms = (Vector3[])source.norms.Clone();
            uvs = (Vector2[])source.uvs.Clone();
            cols = (Color32[])source.cols.Clone();
            tris = (int[])source.tris.Clone();
            bounds = source.bounds;
        }

        /// Setting the vertices recalculates the bounds, as Unity does.
        public Vector3[] vertices
        {
            get => (Vector3[])verts.Clone();
            set
            {
                verts = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }
        /// <summary>
        /// Normals, uv and colour arrays of any length are stored here, whereas Unity rejects one
        /// whose length differs from the vertex count and logs an error.
        /// </summary>
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        /// <summary>
        /// Indices are stored unchecked here, whereas Unity refuses a count that is not a multiple
        /// of three or an index past the vertices.
        /// </summary>
        public int[] triangles { get => (int[])tris.Clone(); set => tris = value == null ? new int[0] : (int[])value.Clone(); }
        public Color32[] colors32 { get => (Color32[])cols.Clone(); set => cols = value == null ? new Color32[0] : (Color32[])value.Clone(); }
        public Color[] colors
        {
            get => Array.ConvertAll(cols, c => (Color)c);
            set => cols = value == null ? new Color32[0] : Array.ConvertAll(value, c => (Color32)c);
        }
        public void SetColors(List<Color32> inColors) => cols = inColors == null ? new Color32[0] : inColors.ToArray();
        public void SetColors(List<Color> inColors) => colors = inColors?.ToArray();

        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (Vector3 v in verts) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void Clear()
        {
            verts = new Vector3[0]; norms = new Vector3[0]; uvs = new Vector2[0]; cols = new Color32[0]; tris = new int[0];
            RecalculateBounds();
        }
    }

    public partial class MeshFilter : Component
    {
        Mesh shared;
        public Mesh sharedMesh { get => shared; set => shared = value; }

        public Mesh mesh
        {
            get
            {
                if (shared != null && shared.owner == this) return shared;
                shared = shared != null ? new Mesh(shared) : new Mesh();
                shared.owner = this;
                return shared;
            }
            set => shared = value;
        }
    }
}
