// Stand-in for the Unity engine's UI (UnityEngine.UI): Selectable, a UI control that can be the
// event system's selected object.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting)
                return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }
}
