/*
 * Holds state shared by the setpiece controllers: the scene list with the current scene index set
 * by SetpieceController, and the QTE timer, mode, index and press flags that SetpieceQTEController
 * writes and the UI and gameplay scripts read. Triggers are found by their index field matching
 * qteIndex, not by array position.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace Rhythm
{
    public class Setpiece : MonoBehaviour
    {
        [SerializeField]
        public SetpieceScene[] scenes;
        [HideInInspector]
        public int sceneIndex;

        [Space()]
        public float qteTime;
        public SetpieceQTEInputMode qteInputMode;
        public bool wasQteSuccessfullyHit;
        public bool isInQteAndInputIsPressed;
        public int qteIndex;
        public SetpieceQTETriggers[] qteTriggers;
        
        [Space()]
        public Transform combatRootTransform;
    }

    [Serializable]
    public class SetpieceQTETriggers
    {
        public int index;
        public SetpieceQTEEvent onStart;
        public SetpieceQTEEvent onSuccess;
        public SetpieceQTEEvent onFail;
        [HideInInspector]
        public bool wasCalled;
    }

    [Serializable]
    public class SetpieceQTEEvent : UnityEvent { }
}
