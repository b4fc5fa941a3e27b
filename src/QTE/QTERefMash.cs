/*
 * Reference object for the mash QTE; MashToggle(false) ends the mash window, so an undecided mash
 * then fails.
 */
using UnityEngine;

namespace QTE
{
    public class QTERefMash : MonoBehaviour
    {
        void OnEnable()
        {
        }

        void Update()
        {
            
        }

        public void MashToggle(bool value)
        {
            if (!value)
            {
                QTEControl.instance.mashGroup.GetComponent<QTESingle>().MashWindowOver();
            }
        }
    }
}
