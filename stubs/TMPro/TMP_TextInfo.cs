// Stand-in for TextMesh Pro (TMPro): the text info of a text component (characters and meshes).
using UnityEngine;

namespace TMPro
{
    public class TMP_TextInfo
    {
        internal readonly TMP_Text owner;

        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];

        internal TMP_TextInfo(TMP_Text owner)
        {
            this.owner = owner;
        }

        /// A copy of the meshes' vertex data, for effects that move vertices from their rest places.
        public TMP_MeshInfo[] CopyMeshInfoVertexData()
        {
            var copy = new TMP_MeshInfo[meshInfo.Length];
            for (int i = 0; i < meshInfo.Length; i++)
            {
                copy[i].mesh = meshInfo[i].mesh;
                copy[i].vertices = (Vector3[])meshInfo[i].vertices.Clone();
                copy[i].colors32 = (Color32[])meshInfo[i].colors32.Clone();
            }
            return copy;
        }
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public bool isVisible;
        public int vertexIndex;
        public int materialReferenceIndex;
    }

    public struct TMP_MeshInfo
    {
        public Mesh mesh;
        public Vector3[] vertices;
        public Color32[] colors32;
    }
}
