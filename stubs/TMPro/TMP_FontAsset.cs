// Stand-in for TextMesh Pro (TMPro): TMP_FontAsset, a font a text component refers to (no glyphs here).
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
    }
}
