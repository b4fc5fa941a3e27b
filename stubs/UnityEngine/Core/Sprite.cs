// Stand-in for the Unity engine: Sprite, a blank placeholder image (nothing is drawn).
namespace UnityEngine
{
    public partial class Sprite : Object
    {
        public Rect rect { get; internal set; } = new Rect(0f, 0f, 1920f, 1080f);
    }
}
