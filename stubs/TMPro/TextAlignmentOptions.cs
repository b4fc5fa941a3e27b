// Stand-in for TextMesh Pro (TMPro): TextAlignmentOptions, where the text sits in its box.
namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft, Top, TopRight,
        Left, Center, Right,
        BottomLeft, BottomRight,
        MidlineLeft, Midline, MidlineRight
    }
}
