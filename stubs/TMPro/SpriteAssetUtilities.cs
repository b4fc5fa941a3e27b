// Stand-in for TextMesh Pro (TMPro): the TMPro.SpriteAssetUtilities namespace, which the game
// imports and uses nothing from. A namespace only reaches a compiled library through a type in it,
// hence the internal placeholder.
namespace TMPro.SpriteAssetUtilities
{
    internal static class NamespacePlaceholder
    {
    }
}
