/*
 * Choices for what a character orients towards: gravity, a normal, or nothing.
 */
namespace Platformer.Components
{
    public enum OrientTowards
    {
        Gravity,
        Normal,
        None
    }
}
