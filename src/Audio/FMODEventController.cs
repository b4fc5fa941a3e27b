/*
 * Keeps one FMOD Studio event instance in static state so any script can read its beat position
 * and timing. Play or AttachEvent holds a new FMODEventInfo in a GCHandle, passes that handle to
 * FMOD as user data, and registers BeatEventCallback for timeline beats and markers. The callback
 * fills in the info and raises the static beat events. This scene component's Update and
 * FixedUpdate give each beat to whichever loop runs first, and fade the music in whenever the
 * event is silent and not stopped. Stop and Pause fade out through the channel group's fade points,
 * and Stop also frees the handle.
 */
using FMOD.Studio;
using FMODUnity;
using System;
using UnityEngine;
using System.Runtime.InteropServices;
using AOT;

namespace Audio
{
    public class FMODEventController : MonoBehaviour
    {
        /// <summary>
        /// The one tracked instance. Every static query checks isValid on it first, so each returns
        /// -1 or null when nothing is attached.
        /// </summary>
        static EventInstance instance;
        static FMODEventInfo eventInfo;
        /// <summary>
        /// Handle to eventInfo whose pointer is the instance's user data. It must stay
        /// allocated while FMOD can still call back, which is why Stop clears the user data before
        /// freeing it.
        /// </summary>
        static GCHandle eventHandle;
        /// <summary>
        /// Held in a static field so the delegate passed to native FMOD is not garbage collected
        /// while the callback is registered.
        /// </summary>
        static EVENT_CALLBACK beatCallback;
        /// <summary>
        /// Last beat type set by the callback. It waits here until Update or FixedUpdate claims it
        /// and resets it to NONE.
        /// </summary>
        static BeatType beat = BeatType.NONE;
        static BeatType _updateBeat = BeatType.NONE;
        public static BeatType eventBeat { get { return beat; } }
        public static BeatType updateBeat { get { return _updateBeat; } }
        static BeatType _fixedUpdateBeat = BeatType.NONE;
        public static BeatType fixedUpdateBeat { get { return _fixedUpdateBeat; } }

        /// <summary>
        /// Passed to CalculateDownBeatLength on every beat. When automaticBeatScaling is on, the
        /// callback overwrites it from the track first.
        /// </summary>
        public static BeatTracking beatTracking = BeatTracking.EVERY_HALF_BAR;
        public static bool automaticBeatScaling = true;

        public static bool hasValidEvent { get { return instance.isValid(); } }
        public static EventInstance? activeInstance { get { return instance.isValid() ? instance : null; } }
        public static int currentBeat { get { return instance.isValid() ? eventInfo.currentBeat : -1; } }
        public static int currentBar { get { return instance.isValid() ? eventInfo.currentBar : -1; } }
        public static float secondsPerBeat { get { return instance.isValid() ? eventInfo.secondsPerBeat : -1; } }
        public static float secondsPerDownbeat { get { return instance.isValid() ? eventInfo.secondsPerDownbeat : -1; } }
        public static float secondsPerBar { get { return instance.isValid() ? eventInfo.secondsPerBar : -1; } }
        public static string lastMarker { get { return instance.isValid() ? eventInfo.lastMarker : null; } }
        public static float beatProgress { get { return instance.isValid() ? eventInfo.beatProgress : -1; } }
        public static float downbeatProgress { get { return instance.isValid() ? eventInfo.downbeatProgress : -1; } }
        public static float totalTimeElapsed { get { return instance.isValid() ? eventInfo.totalTimeElapsed : -1; } }
        /// <summary>
        /// Time on the elapsed clock at which the last beat fell. For example, 10.3 s elapsed with
        /// 0.1 s since the beat gives 10.2.
        /// </summary>
        public static float beatTimestamp { get { return instance.isValid() ? eventInfo.totalTimeElapsed - eventInfo.timeSinceLastBeat : -1f; } }
        public static float downbeatTimestamp { get { return instance.isValid() ? eventInfo.totalTimeElapsed - eventInfo.timeSinceLastDownbeat : -1f; } }

        /// <summary>
        /// These are raised from inside BeatEventCallback as FMOD reports timeline beats and
        /// markers, not from Unity's frame loop.
        /// </summary>
        public static event System.Action OnBeat;
        public static event System.Action OnDownbeat;
        public static event System.Action OnUpbeat;
        public static event System.Action OnFirstbeat;
        public static event System.Action OnMarker;

        /// <summary>
        /// Fades the tracked event out over 2 s and releases it when this component is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            Stop(2f);
        }

        /// <summary>
        /// Returns the nearest time on the elapsed clock, not in the past, at which something
        /// lasting `seconds` would start and end on a beat. Example: with 0.5 s per beat and
        /// seconds 1.2, 1.2 % 0.5 is 0.2, so the gap is 0.3. The result is last beat + 0.3, and
        /// result + 1.2 lands exactly on a beat. With no valid instance it returns -1.
        /// </summary>
        public static float GetSyncOffset(float seconds, bool downbeatOnly = false)
        {
            if (instance.isValid())
            {
                float timeToNextBeat;
                if (downbeatOnly)
                    timeToNextBeat = secondsPerDownbeat - (seconds % secondsPerDownbeat);
                else
                    timeToNextBeat = secondsPerBeat - (seconds % secondsPerBeat);
                float result = downbeatOnly ? downbeatTimestamp + timeToNextBeat : beatTimestamp + timeToNextBeat;
                // Steps forward by whole beats until the result is no earlier than now, so it
                // never names a time that has already passed.
                while(totalTimeElapsed > result)
                {
                    if (downbeatOnly)
                        result += secondsPerDownbeat;
                    else
                        result += secondsPerBeat;
                }
                return result;
            }
            return -1f;
        }

        /// <summary>
        /// Rounds a length to the nearest whole number of beats, never fewer than one. With 0.5 s
        /// beats, 1.3 s becomes 3 beats, or 1.5 s, and 0.1 s is raised from 0 to 1 beat, or 0.5 s.
        /// With no event the length comes back unchanged.
        /// </summary>
        public static float SyncLengthToBeat(float seconds, bool downbeatOnly = false)
        {
            if (instance.isValid())
            {
                if (downbeatOnly)
                    return Mathf.Clamp(Mathf.RoundToInt(seconds / secondsPerDownbeat), 1, int.MaxValue) * secondsPerDownbeat;
                else
                    return Mathf.Clamp(Mathf.RoundToInt(seconds / secondsPerBeat), 1, int.MaxValue) * secondsPerBeat;
            }
            else
                return seconds;
        }

        /// <summary>
        /// True within a window of `leniency` seconds centred on a downbeat. Example: 2 s per
        /// downbeat, leniency 0.4 and progress 0.95 give 1.9 s passed, which is above 1.8, so the
        /// result is true. With no event it returns _default.
        /// </summary>
        public static bool GetDownbeatLeniency(float leniency, bool _default = true)
        {
            if (instance.isValid())
            {
                float half = leniency / 2;
                float dbPassed = secondsPerDownbeat * downbeatProgress;
                return (dbPassed > secondsPerDownbeat - half || dbPassed < half);
            }
            else
                return _default;
        }

        /// <summary>
        /// Same window as GetDownbeatLeniency, but leniency is a fraction of the downbeat, compared
        /// directly with downbeatProgress from 0 to 1.
        /// </summary>
        public static bool GetDownbeatLeniencyNormalized(float leniency, bool _default = true)
        {
            if (instance.isValid())
            {
                float half = leniency / 2;
                return (downbeatProgress > 1f - half || downbeatProgress < half);
            }
            else
                return _default;
        }

        /// <summary>
        /// Takes over an instance the caller created and wires up the beat callback, but does not
        /// start it. Starting is left to the caller.
        /// </summary>
        public static void AttachEvent(EventInstance _instance)
        {
            if (hasValidEvent)
                Stop(2f);
            instance = _instance;
            eventInfo = new FMODEventInfo();
            eventHandle = GCHandle.Alloc(eventInfo, GCHandleType.Normal);
            beatCallback = new EVENT_CALLBACK(BeatEventCallback);
            instance.setUserData(GCHandle.ToIntPtr(eventHandle));
            instance.setCallback(beatCallback, EVENT_CALLBACK_TYPE.TIMELINE_BEAT | EVENT_CALLBACK_TYPE.TIMELINE_MARKER);
        }

        /// <summary>
        /// Creates, wires and starts a new instance from the reference. The fade-in is not applied
        /// here: Update applies it once it finds the instance silent.
        /// </summary>
        public static void Play(EventReference reference, float fadeIn = 2f)
        {
            // The old event fades out over the same length as the new one's fade-in.
            if (hasValidEvent)
                Stop(fadeIn);
            fadeInLength = fadeIn;
            instance = RuntimeManager.CreateInstance(reference);
            eventInfo = new FMODEventInfo();
            eventHandle = GCHandle.Alloc(eventInfo, GCHandleType.Normal);
            beatCallback = new EVENT_CALLBACK(BeatEventCallback);
            instance.setUserData(GCHandle.ToIntPtr(eventHandle));
            instance.setCallback(beatCallback, EVENT_CALLBACK_TYPE.TIMELINE_BEAT | EVENT_CALLBACK_TYPE.TIMELINE_MARKER);
            instance.start();
        }

        static bool paused = false;

        /// <summary>
        /// Fades the tracked instance out, stops it at the end of the fade, and frees the held
        /// info.
        /// </summary>
        public static void Stop(float fadeOut = 2f)
        {
            fadeOutLength = fadeOut;
            // Cleared first so any callback that arrives during the fade-out finds no user data
            // and never touches the freed handle.
            instance.setUserData(IntPtr.Zero);
            CreateFadeOut(instance, fadeOutLength, true);
            // Releasing lets FMOD destroy the instance once it has stopped, so the scheduled fade
            // can still finish.
            instance.release();
            if (eventHandle.IsAllocated)
                eventHandle.Free();
            // The next event starts unpaused.
            paused = false;
        }

        /// <summary>
        /// Fades out and pauses the channel group at the end of the fade. A second Pause before
        /// Unpause only updates fadeOutLength.
        /// </summary>
        public static void Pause(float fadeOut = 2f)
        {
            fadeOutLength = fadeOut;
            if (!paused)
            {
                CreateFadeOut(instance, fadeOutLength, false);
                paused = true;
            }
        }

        /// <summary>
        /// Only clears the flag. Update then sees the group silent and fades it back in over fadeInLength.
        /// </summary>
        public static void Unpause(float fadeIn = 2f)
        {
            fadeInLength = fadeIn;
            paused = false;
        }

        static float fadeOutLength = 2f, fadeInLength = 2f;

        /// <summary>
        /// Lays a linear volume ramp from 0 to 1 that starts at the parent's current DSP clock.
        /// </summary>
        static void CreateFadeIn(EventInstance _instance, float length)
        {
            // Converts seconds to samples at 44100 per second, so 2 s gives 88200.
            ulong fadeInSamples = (ulong)(length * 44100);
            FMOD.ChannelGroup channelGroup;
            _instance.getChannelGroup(out channelGroup);
            ulong dspClock, parentDspClock;
            channelGroup.getDSPClock(out dspClock, out parentDspClock);
            // Existing fade points are removed so a fade-out still in progress cannot conflict
            // with the new ramp.
            channelGroup.removeFadePoints(0, ulong.MaxValue);
            channelGroup.addFadePoint(parentDspClock, 0);
            channelGroup.addFadePoint(parentDspClock + fadeInSamples, 1);
            // Clears any delayed stop or pause that CreateFadeOut left on the group, so playback
            // carries on.
            channelGroup.setDelay(0, 0, false);
        }

        /// <summary>
        /// Lays a ramp from 1 to 0 over `length` seconds, using the same sample conversion as
        /// CreateFadeIn.
        /// </summary>
        static void CreateFadeOut(EventInstance _instance, float length, bool stopChannels)
        {
            ulong fadeOutSamples = (ulong)(length * 44100);
            FMOD.ChannelGroup channelGroup;
            _instance.getChannelGroup(out channelGroup);
            ulong dspClock, parentDspClock;
            channelGroup.getDSPClock(out dspClock, out parentDspClock);
            channelGroup.removeFadePoints(0, ulong.MaxValue);
            channelGroup.addFadePoint(parentDspClock, 1);
            channelGroup.addFadePoint(parentDspClock + fadeOutSamples, 0);
            // Ends the group at the end of the ramp. stopChannels true stops it; false pauses it
            // so Unpause can resume it.
            channelGroup.setDelay(parentDspClock, parentDspClock + fadeOutSamples, stopChannels);
        }

        /// <summary>
        /// Marks the static method so AOT platforms can call it from native FMOD code.
        /// </summary>
        [MonoPInvokeCallback(typeof(EVENT_CALLBACK))]
        static FMOD.RESULT BeatEventCallback(EVENT_CALLBACK_TYPE type, IntPtr _instancePtr, IntPtr parameterPtr)
        {
            // Reads the user data from the instance FMOD passes in. If Stop has already cleared
            // that data, the pointer is zero and the callback does nothing.
            EventInstance instance = new EventInstance(_instancePtr);
            IntPtr eventPointer;
            FMOD.RESULT result = instance.getUserData(out eventPointer);
            if (result != FMOD.RESULT.OK)
            {
                Debug.LogError("Timeline Callback error: " + result);
            }
            else if (eventPointer != IntPtr.Zero)
            {
                GCHandle eventHandle = GCHandle.FromIntPtr(eventPointer);
                FMODEventInfo eventInfo = (FMODEventInfo)eventHandle.Target;

                switch (type)
                {
                    case EVENT_CALLBACK_TYPE.TIMELINE_MARKER:
                        {
                            TIMELINE_MARKER_PROPERTIES parameter = (TIMELINE_MARKER_PROPERTIES)Marshal.PtrToStructure(parameterPtr, typeof(TIMELINE_MARKER_PROPERTIES));
                            eventInfo.lastMarker = parameter.name;
                            OnMarker?.Invoke();
                        }
                        break;
                    case EVENT_CALLBACK_TYPE.TIMELINE_BEAT:
                        {
                            TIMELINE_BEAT_PROPERTIES parameter = (TIMELINE_BEAT_PROPERTIES)Marshal.PtrToStructure(parameterPtr, typeof(TIMELINE_BEAT_PROPERTIES));
                            eventInfo.currentBeat = parameter.beat;
                            eventInfo.currentBar = parameter.bar;
                            eventInfo.tempo = parameter.tempo;
                            eventInfo.beatsPerBar = parameter.timesignatureupper;

                            // Order matters here. The tracking mode is settled first, then the
                            // downbeat length is derived from it, and only then does
                            // UpdateTracking classify this beat.
                            if(automaticBeatScaling)
                                beatTracking = eventInfo.CalculateBeatTracking();
                            eventInfo.CalculateDownBeatLength(beatTracking);
                            beat = eventInfo.UpdateTracking(true);
                            OnBeat?.Invoke();
                            // FIRSTBEAT also counts as a downbeat, so on the first beat OnDownbeat
                            // fires before OnFirstbeat.
                            if (beat == BeatType.DOWNBEAT || beat == BeatType.FIRSTBEAT)
                            {
                                OnDownbeat?.Invoke();
                                if (beat == BeatType.FIRSTBEAT)
                                    OnFirstbeat?.Invoke();
                            }
                            else if (beat == BeatType.UPBEAT)
                                OnUpbeat?.Invoke();
                        }
                        break;
                }
            }
            // Always reports OK to FMOD, even after logging a failed user-data read.
            return FMOD.RESULT.OK;
        }

        /// <summary>
        /// Statics outlive scenes, so the scene's controller resets the shared info, the pause flag
        /// and the fade lengths when it starts, unless an event attached before then still holds them.
        /// </summary>
        void Start()
        {
            if (eventHandle.IsAllocated)
                return;
            eventInfo = new FMODEventInfo();
            paused = false;
            fadeOutLength = 2f;
            fadeInLength = 2f;
        }

        private void Update()
        {
            if (instance.isValid())
            {
                // Cleared every frame, so updateBeat holds a beat for one frame only.
                _updateBeat = BeatType.NONE;
                if (paused)
                    return;

                // Called with false every frame. Its returned beat type is ignored here, unlike
                // the callback's call with true.
                eventInfo.UpdateTracking(false);

                FMOD.ChannelGroup channelGroup;
                instance.getChannelGroup(out channelGroup);
                float audibility;
                channelGroup.getAudibility(out audibility);
                // Any frame with zero audibility lays a fresh 0-to-1 ramp over fadeInLength seconds. This is
                // how both a newly started event and an unpaused one fade in. A stopped event, whose
                // handle Stop has freed, is left to its fade-out.
                if (audibility == 0f && eventHandle.IsAllocated)
                {
                    CreateFadeIn(instance, fadeInLength);
                }
                // Whichever of Update and FixedUpdate runs first after a beat takes it and resets
                // beat. A given beat therefore appears in only one of updateBeat and
                // fixedUpdateBeat.
                if (beat != BeatType.NONE)
                {
                    _updateBeat = beat;
                    beat = BeatType.NONE;
                }
            }
        }

        private void FixedUpdate()
        {
            // Unlike Update, this clears and claims the beat even when there is no valid instance.
            _fixedUpdateBeat = BeatType.NONE;
            if (paused)
                return;
            if (beat != BeatType.NONE)
            {
                _fixedUpdateBeat = beat;
                beat = BeatType.NONE;
            }
        }

        private void OnGUI()
        {

        }
    }
}
