/*
 * Serializable setpiece scene settings: combat mode, root object name, how the root is positioned
 * and its Transform, an Animator, a start time in seconds, and whether the previous scene is kept.
 */
using UnityEngine;

namespace Rhythm
{
    [System.Serializable]
    public struct SetpieceScene
    {
        public SetpieceMode mode;
        public string rootSetpieceObjectName;
        public RootPositionType rootPositionType;
        public Transform rootPosition;
        public Animator animator;
        public float startTimeInSeconds;
        public bool keepPreviousScene;
    }
}
