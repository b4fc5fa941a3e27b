// Stand-in for the Unity engine's UI: Canvas (UnityEngine), the root of a UI (its camera, plane
// distance and scale factor are stored; nothing is drawn).
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
    }
}
