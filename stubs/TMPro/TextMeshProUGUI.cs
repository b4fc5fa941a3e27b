// Stand-in for TextMesh Pro (TMPro): TextMeshProUGUI, the text component drawn on a UI canvas.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
