/*
 * Invokes a UnityEvent in step with the music tracked by FMODEventController. OnEnable subscribes
 * Trigger to the controller event chosen by triggerOn and remembers it, so OnDisable removes the
 * same handler. Trigger applies the bar, marker and start-after checks before firing. The
 * timeline-position mode subscribes to nothing; FixedUpdate polls it instead, and it fires only
 * once.
 */
using UnityEngine;
using UnityEngine.Events;
using FMOD.Studio;

namespace Audio
{
    public class FMODEventTrigger : MonoBehaviour
    {
        [SerializeField]
        protected enum TriggerType { OnBeat, OnDownbeat, OnUpbeat, OnFirstbeat, OnMarker, OnBar, OnTimelinePositionReached }
        [SerializeField]
        protected TriggerType triggerOn;

        [SerializeField]
        protected string markerName;
        [SerializeField]
        protected int barNumber;
        /// <summary>
        /// Timeline position in milliseconds, the unit FMOD's getTimelinePosition reports.
        /// </summary>
        [SerializeField]
        protected float onTimelinePosition;

        /// <summary>
        /// Start condition for every mode except OnBar and OnTimelinePositionReached. Firing can
        /// begin at once, from bar startAfterBar onwards, or once the timeline passes
        /// startAfterTimelinePosition.
        /// </summary>
        [SerializeField]
        protected enum TriggerAfter { Start, Bar, TimelinePositionReached }
        [SerializeField]
        protected TriggerAfter triggerAfter;
        [SerializeField]
        protected int startAfterBar;
        [SerializeField]
        protected float startAfterTimelinePosition;

        [SerializeField, Space]
        protected UnityEvent unityEvent;

        /// <summary>
        /// triggerOn as it was at OnEnable, so OnDisable unsubscribes the handler that was actually
        /// added, even if triggerOn has changed since.
        /// </summary>
        private TriggerType subscribed;
        /// <summary>
        /// Set by every InvokeEvent, but read only by the timeline-position mode, which it limits
        /// to a single firing.
        /// </summary>
        private bool triggered;

        private void OnEnable()
        {
            switch (triggerOn)
            {
                case TriggerType.OnBeat:
                    FMODEventController.OnBeat += Trigger;
                    break;
                case TriggerType.OnDownbeat:
                    FMODEventController.OnDownbeat += Trigger;
                    break;
                case TriggerType.OnUpbeat:
                    FMODEventController.OnUpbeat += Trigger;
                    break;
                case TriggerType.OnFirstbeat:
                    FMODEventController.OnFirstbeat += Trigger;
                    break;
                case TriggerType.OnMarker:
                    FMODEventController.OnMarker += Trigger;
                    break;
                // A bar trigger listens on first beats, so it is checked once per bar against
                // barNumber.
                case TriggerType.OnBar:
                    FMODEventController.OnFirstbeat += Trigger;
                    break;
                default:
                    break;
            }
            subscribed = triggerOn;
        }

        private void OnDisable()
        {
            switch (subscribed)
            {
                case TriggerType.OnBeat:
                    FMODEventController.OnBeat -= Trigger;
                    break;
                case TriggerType.OnDownbeat:
                    FMODEventController.OnDownbeat -= Trigger;
                    break;
                case TriggerType.OnUpbeat:
                    FMODEventController.OnUpbeat -= Trigger;
                    break;
                case TriggerType.OnFirstbeat:
                    FMODEventController.OnFirstbeat -= Trigger;
                    break;
                case TriggerType.OnMarker:
                    FMODEventController.OnMarker -= Trigger;
                    break;
                case TriggerType.OnBar:
                    FMODEventController.OnFirstbeat -= Trigger;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Called by the subscribed controller event. OnBar skips the start-after checks and
        /// compares only the current bar.
        /// </summary>
        void Trigger()
        {
            switch (triggerOn)
            {
                case TriggerType.OnTimelinePositionReached:
                    return;
                case TriggerType.OnBar:
                    if (FMODEventController.currentBar == barNumber)
                        InvokeEvent();
                    return;
                default:
                    // For example, startAfterBar 4 ignores every beat in bars 1 to 3.
                    if (triggerAfter == TriggerAfter.Bar && FMODEventController.currentBar < startAfterBar)
                        return;
                    if(triggerAfter == TriggerAfter.TimelinePositionReached)
                    {
                        try
                        {
                            int pos;
                            // activeInstance is null when no valid event is playing, so Value
                            // throws and the catch logs a warning. The position check is then
                            // skipped and the event still fires.
                            FMODEventController.activeInstance.Value.getTimelinePosition(out pos);
                            if (pos < startAfterTimelinePosition)
                                return;
                        }
                        catch
                        {
                            Debug.LogWarning("Could not find an active FMODAudioEvent!");
                        }
                    }
                    switch (triggerOn)
                    {
                        case TriggerType.OnMarker:
                            // An empty markerName accepts any marker.
                            if (string.IsNullOrEmpty(markerName) || FMODEventController.lastMarker == markerName)
                                InvokeEvent();
                            return;
                        default:
                            InvokeEvent();
                            return;
                    }
            }
        }

        private void InvokeEvent()
        {
            unityEvent.Invoke();
            triggered = true;
        }

        /// <summary>
        /// Fires on the first physics step after the position passes onTimelinePosition. The
        /// comparison is strict, so a position exactly equal to it does not fire.
        /// </summary>
        private void FixedUpdate()
        {
            if (triggerOn == TriggerType.OnTimelinePositionReached)
            {
                try
                {
                    int pos;
                    FMODEventController.activeInstance.Value.getTimelinePosition(out pos);
                    if (pos > onTimelinePosition && !triggered)
                        InvokeEvent();
                }
                catch
                {
                    Debug.LogWarning("Could not find an active FMODAudioEvent!");
                }
            }
        }
    }
}
