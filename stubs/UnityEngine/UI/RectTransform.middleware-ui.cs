// Stand-in for the Unity engine: the UI members of RectTransform (its rectangle, centred on its
// pivot, is its size, and the 3D anchored position is its local position).
namespace UnityEngine
{
    public partial class RectTransform
    {
        public Rect rect => new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y);

        public Vector3 anchoredPosition3D
        {
            get => localPosition;
            set => localPosition = value;
        }
    }
}
