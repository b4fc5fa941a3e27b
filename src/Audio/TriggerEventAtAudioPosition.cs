/*
 * Polls an emitter's playing event every frame and invokes unityEvent the first time its timeline
 * position reaches timelinePos milliseconds while canTriggerEvent is set. eventTriggered never
 * resets, so it fires at most once per component.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;

namespace Audio
{
    public class TriggerEventAtAudioPosition : MonoBehaviour
    {
        public UnityEvent unityEvent;
        public StudioEventEmitter emitter;
        public bool canTriggerEvent;
        public float timelinePos;
        bool eventTriggered;

        void Update()
        {
            if (emitter.IsPlaying())
            {
                int pos;
                emitter.EventInstance.getTimelinePosition(out pos);
                if (pos >= timelinePos && !eventTriggered && canTriggerEvent)
                {
                    eventTriggered = true;
                    unityEvent.Invoke();
                }
            }
        }

        public void SetCanTriggerEvent(bool trigger)
        {
            canTriggerEvent = trigger;
        }
    }
}
