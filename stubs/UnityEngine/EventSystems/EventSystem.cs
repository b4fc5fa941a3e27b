// Stand-in for the Unity engine's UI event system (UnityEngine.EventSystems): EventSystem, which
// keeps the selected UI object. The last one enabled is current.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        GameObject selected;
        bool selecting;

        public GameObject currentSelectedGameObject => selected;

        public bool alreadySelecting => selecting;

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selecting)
                return;
            selecting = true;
            this.selected = selected;
            selecting = false;
        }

        void OnEnable()
        {
            current = this;
        }

        void OnDisable()
        {
            if (current == this)
                current = null;
        }
    }
}
