/*
 * Sets whether a setpiece QTE takes one timed input or repeated input.
 */
namespace Rhythm
{
    public enum SetpieceQTEInputMode : byte
    {
        Timed,
        Repeated
    }
}
