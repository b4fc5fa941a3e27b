// Stand-in for the Naninovel visual-novel engine: the game imports the namespace and uses nothing from it. The
// namespace holds only an internal marker, so that it exists for the importing files and no name in it can clash
// with UnityEngine's.
namespace Naninovel
{
    internal static class NamespaceMarker { }
}
