/*
 * Shows one of two objects for a QTE result: true activates the success object and deactivates the
 * fail one, false the reverse.
 */
using UnityEngine;

namespace QTE
{
    public class QTEObjToggle : MonoBehaviour, IQTEToggle
    {
        public GameObject successTrack;
        public GameObject failTrack;

        public void Toggle(bool active)
        {
            Debug.Log("Toggling anim track to: " + active + " at time: " + Time.time);
            successTrack.SetActive(active);
            failTrack.SetActive(!active);
        }
    }
}
