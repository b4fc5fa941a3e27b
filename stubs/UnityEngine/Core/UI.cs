// Stand-in for the Unity engine: UnityEngine.UI Graphic and Image (store what is set; nothing is drawn).
namespace UnityEngine.UI
{
    public partial class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public RectTransform rectTransform => Engine.MakeRectTransform(gameObject);
    }

    public partial class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }
}
