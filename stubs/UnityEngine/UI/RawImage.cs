// Stand-in for the Unity engine's UI (UnityEngine.UI): RawImage, a graphic showing a texture
// (its colour and texture are stored; nothing is drawn).
namespace UnityEngine.UI
{
    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }
}
