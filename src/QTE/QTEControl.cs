/*
 * Chooses which quick-time-event group is shown each frame. It scans the mash reference objects,
 * then the press ones, and enables the matching group while disabling the rest; when no reference
 * is active it hides both. Its static colours and press button are shared with QTESingle and the
 * reference components. instance must be set by Start before QTERefMash or QTESingle reports
 * through it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace QTE
{

    public class QTEControl : MonoBehaviour
    {
        /// <summary>
        /// Set in Start; the reference and QTE components reach the groups and result events
        /// through it.
        /// </summary>
        public static QTEControl instance;
        #region Serialized
        public GameObject mashGroup;
        public List<GameObject> mashReference = new();
        public GameObject pressGroup;
        public List<GameObject> pressReference = new();

        [SerializeField]
        public UnityEvent success;
        [SerializeField]
        public UnityEvent failure;

        public float fadeOutSpeed = 1;

        public Color mainColorEditor;
        public Color backColorEditor;
        /// <summary>
        /// Static copies of the inspector colours, refreshed in Start and OnValidate, so QTESingle
        /// can read them without a reference.
        /// </summary>
        public static Color mainColor;
        public static Color backColor;

        #endregion


        #region Testing
        /// <summary>
        /// Manual test hooks that flip the first reference object, fire the result events or end
        /// the mash window; each needs the relevant list entry or group assigned.
        /// </summary>
        void OdinPress() => pressReference[0].SetActive(!pressReference[0].activeSelf);
        void OdinMash() => mashReference[0].SetActive(!mashReference[0].activeSelf);

        void OdinSuccess() => success.Invoke();
        void OdinFail() => failure.Invoke();

        void OdinMashWindowOver() => mashGroup.GetComponent<QTESingle>().MashWindowOver();
        #endregion

        public static PressButton pressButton = PressButton.Low1;
        /// <summary>
        /// Text QTESingle writes into its labels for the current press button; values not listed
        /// fall through to the default string.
        /// </summary>
        public static string ButtonText
        {
            get
            {
                switch (pressButton)
                {
                    case PressButton.Top1:
                        return "Top";
                    case PressButton.Top2:
                        return "Top|2";
                    case PressButton.Low1:
                        return "Low";
                    case PressButton.Low2:
                        return "Low|2";
                    default:
                        return "bruh...";
                }
            }
        }
        
        /// <summary>
        /// Action name QTESingle polls with Rewired's GetButton, so the 1 and 2 variants share one
        /// action.
        /// </summary>
        public static string Button
        {
            get
            {
                switch (pressButton)
                {
                    case PressButton.Top1:
                        return "Top";
                    case PressButton.Top2:
                        return "Top";
                    case PressButton.Low1:
                        return "Low";
                    case PressButton.Low2:
                        return "Low";
                    default:
                        return "bruh...";
                }
            }
        }

        private List<GameObject> QTEGroups = new();
        /// <summary>
        /// Set by DisableAllBut and cleared by NoQTE every frame, so IsQTE follows whether a group
        /// is shown.
        /// </summary>
        private static bool isInQTE = false;
        public static bool IsQTE => isInQTE;


        private void Start()
        {
            instance = this;
            mainColor = mainColorEditor;
            backColor = backColorEditor;
            
            QTEGroups.Add(mashGroup);
            QTEGroups.Add(pressGroup);
        }
        private void Update()
        {
            // Re-evaluated every frame, so toggling a reference object switches the shown group on
            // the next Update.
            switch (CheckActiveType())
            {
                case Type.none:
                    NoQTE();
                    break;
                case Type.mash:
                    DisableAllBut(mashGroup);
                    break;
                case Type.press:
                    DisableAllBut(pressGroup);
                    break;
                default:
                    break;
            }
        }

        private void OnValidate()
        {
            mainColor = mainColorEditor;
            backColor = backColorEditor;
        }

        private void NoQTE()
        {
            foreach (var qte in QTEGroups)
            {
                qte.SetActive(false);
            }
            isInQTE = false;
        }

        /// <summary>
        /// Mash references win when both lists have an active object. A null list or destroyed
        /// entry throws inside the loop; the catch logs a warning and abandons only that list, so
        /// the press list is still scanned.
        /// </summary>
        private Type CheckActiveType()
        {
            try
            {
                foreach (var obj in mashReference)
                {
                    if (obj.activeSelf)
                    {
                        return Type.mash;
                    }
                }
            }
            catch
            {
                Debug.LogWarning("No QTE reference objects found. Please set a reference object");
            }
            try
            {
                foreach (var obj in pressReference)
                {
                    if (obj.activeSelf)
                    {
                        return Type.press;
                    }
                }
            }
            catch
            {
                Debug.LogWarning("No QTE reference objects found. Please set a reference object");
            }
            
            return Type.none;
        }

        private void DisableAllBut(GameObject qte)
        {
            foreach (var group in QTEGroups)
            {
                if (group != qte)
                {
                    group.SetActive(false);
                }
            }

            // Called every frame the type holds, but QTESingle.OnEnable only reruns after the
            // group was inactive, so a QTE restarts only after a frame of another type or none.
            qte.SetActive(true);
            isInQTE = true;
        }
    }
}
