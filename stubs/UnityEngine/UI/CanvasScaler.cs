// Stand-in for the Unity engine's UI (UnityEngine.UI): CanvasScaler (its settings are stored).
namespace UnityEngine.UI
{
    public class CanvasScaler : MonoBehaviour
    {
        public float matchWidthOrHeight { get; set; }
    }
}
