/*
 * Byte-sized choice between keeping the root transform's position and using a new root position.
 */
namespace Rhythm
{
    public enum RootPositionType : byte
    {
        KeepRootTransformPosition,
        UseNewRootPosition,
    }
}
