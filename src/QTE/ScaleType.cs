/*
 * Picks the transform value that gets scaled: local scale, Y position or X position.
 */
namespace QTE
{
    public enum ScaleType
    {
        LocScale,
        Ypos,
        Xpos,
    }
}
