/*
 * Byte-sized mode that says whether a setpiece runs in combat or out of combat.
 */
namespace Rhythm
{
    public enum SetpieceMode : byte
    {
        InCombat,
        OutOfCombat
    }
}
