// Stand-in for TextMesh Pro (TMPro): TextMeshPro, the text component drawn in the 3D world.
namespace TMPro
{
    public class TextMeshPro : TMP_Text
    {
    }
}
