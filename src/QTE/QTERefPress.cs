/*
 * When enabled, sets the shared press button that the press QTE labels and polls.
 */
using UnityEngine;

namespace QTE
{
    public class QTERefPress : MonoBehaviour
    {
        public PressButton button;

        void OnEnable()
        {
            Debug.Log("Setting QTE button to: " + button);
            QTEControl.pressButton = button;
        }
    }
}
