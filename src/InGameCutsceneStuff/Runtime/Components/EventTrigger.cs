/*
 * Cutscene component holding a UnityEvent that is configurable in the Unity Inspector.
 */
using Platformer.Components;
using UnityEngine;
using UnityEngine.Events;

namespace InGameCutsceneStuff.Runtime.Components {
    public class EventTrigger : CutsceneComponentBase {
        public UnityEvent eventToTrigger;
    }
}
