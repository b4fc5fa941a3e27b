// Stand-in for the FMOD for Unity integration (namespace FMODUnity): event references by path,
// the RuntimeManager (instances, one-shots, event descriptions, buses, the studio and core systems)
// and the StudioEventEmitter component. Events and buses come from Resources/FMOD/banks.txt; an unknown
// path gives an invalid instance or bus (and one warning), as FMOD finds no such event.
using System;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    [Serializable]
    public struct EventReference
    {
        public string Path;

        /// <summary>
        /// This stub tests the path; the FMOD for Unity EventReference tests its Guid instead.
        /// </summary>
        public bool IsNull => string.IsNullOrEmpty(Path);

        public override string ToString() => Path ?? "";
    }

    public static class RuntimeManager
    {
        public static FMOD.Studio.System StudioSystem => new FMOD.Studio.System(Mixer.StudioSystem);
        public static FMOD.System CoreSystem => new FMOD.System(Mixer.CoreSystem);

        public static EventInstance CreateInstance(EventReference eventReference)
        {
            // An unknown path gives a default, invalid instance here, where FMOD for Unity throws
            // EventNotFoundException.
            var e = Mixer.FindEvent(eventReference.Path);
            return e == null ? default : new EventInstance(Mixer.CreateInstance(e));
        }

        public static void PlayOneShot(EventReference eventReference, Vector3 position = default)
        {
            var instance = CreateInstance(eventReference);
            if (!instance.isValid()) return;
            Mixer.Get<Mixer.InstanceState>(instance.handle).Position3D = position;
            instance.start();
            instance.release();
        }

        /// A one-shot played at the given pitch.
        public static void PlayOneShot(EventReference eventReference, float pitch)
        {
            var instance = CreateInstance(eventReference);
            if (!instance.isValid()) return;
            instance.setPitch(pitch);
            instance.start();
            instance.release();
        }

        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform)
        {
            var state = Mixer.Get<Mixer.InstanceState>(instance.handle);
            if (state != null) state.AttachedTo = transform;
        }

        /// <summary>
        /// No lookup is made here, so an unknown path never throws, unlike FMOD for Unity, which
        /// throws EventNotFoundException.
        /// </summary>
        public static EventDescription GetEventDescription(EventReference eventReference) => new EventDescription(eventReference.Path);

        public static Bus GetBus(string path)
        {
            var bus = Mixer.FindBus(path);
            // For an unknown path FMOD for Unity throws BusNotFoundException; this stub only warns
            // and returns an invalid bus.
            if (bus == IntPtr.Zero) Debug.LogWarning("[FMOD] Bus not found: " + path);
            return new Bus(bus);
        }
    }

    public enum EmitterGameEvent
    {
        None,
        ObjectStart,
        ObjectDestroy,
        ObjectEnable,
        ObjectDisable,
    }

    /// Plays its event when the PlayEvent message arrives and stops it on StopEvent (and when destroyed).
    public class StudioEventEmitter : MonoBehaviour
    {
        public EventReference EventReference;
        public EmitterGameEvent PlayEvent = EmitterGameEvent.None;
        public EmitterGameEvent StopEvent = EmitterGameEvent.None;
        public bool AllowFadeout = true;

        EventInstance instance;
        public EventInstance EventInstance => instance;

        void Start() => HandleGameEvent(EmitterGameEvent.ObjectStart);
        void OnEnable() => HandleGameEvent(EmitterGameEvent.ObjectEnable);
        void OnDisable() => HandleGameEvent(EmitterGameEvent.ObjectDisable);

        void OnDestroy()
        {
            HandleGameEvent(EmitterGameEvent.ObjectDestroy);
            if (instance.isValid())
            {
                instance.stop(STOP_MODE.IMMEDIATE);
                instance.release();
            }
        }

        void HandleGameEvent(EmitterGameEvent gameEvent)
        {
            if (PlayEvent == gameEvent) Play();
            if (StopEvent == gameEvent) Stop();
        }

        public void Play()
        {
            if (!instance.isValid())
            {
                instance = RuntimeManager.CreateInstance(EventReference);
                RuntimeManager.AttachInstanceToGameObject(instance, transform);
            }
            instance.start();
        }

        public void Stop()
        {
            instance.stop(AllowFadeout ? STOP_MODE.ALLOWFADEOUT : STOP_MODE.IMMEDIATE);
        }

        public bool IsPlaying()
        {
            if (!instance.isValid()) return false;
            instance.getPlaybackState(out PLAYBACK_STATE state);
            return state != PLAYBACK_STATE.STOPPED;
        }
    }
}
