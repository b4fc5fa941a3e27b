// Stand-in for the FMOD Studio API (namespace FMOD.Studio): the studio system (audio table,
// global parameters), event instances whose timeline runs in the stand-in's mixer (Mixer.cs),
// event descriptions, buses, callbacks and their marshalled property structs. Calls on an
// invalid handle return an error result and never throw.
using System;
using System.Runtime.InteropServices;

namespace FMOD.Studio
{
    public enum PLAYBACK_STATE
    {
        PLAYING,
        SUSTAINING,
        STOPPED,
        STARTING,
        STOPPING,
    }

    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE,
    }

    /// <summary>
    /// Only a few of FMOD's callback types are declared here.
    /// </summary>
    [Flags]
    public enum EVENT_CALLBACK_TYPE : uint
    {
        DESTROYED = 0x00000002,
        CREATE_PROGRAMMER_SOUND = 0x00000080,
        DESTROY_PROGRAMMER_SOUND = 0x00000100,
        TIMELINE_MARKER = 0x00000800,
        TIMELINE_BEAT = 0x00001000,
        ALL = 0xFFFFFFFF,
    }

    public delegate RESULT EVENT_CALLBACK(EVENT_CALLBACK_TYPE type, IntPtr _event, IntPtr parameters);

    [StructLayout(LayoutKind.Sequential)]
    public struct TIMELINE_BEAT_PROPERTIES
    {
        public int bar;
        public int beat;
        public int position;
        public float tempo;
        public int timesignatureupper;
        public int timesignaturelower;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TIMELINE_MARKER_PROPERTIES
    {
        public StringWrapper name;
        public int position;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PROGRAMMER_SOUND_PROPERTIES
    {
        public StringWrapper name;
        public IntPtr sound;
        public int subsoundIndex;
    }

    /// What the audio table holds for a key: the file to create the sound from.
    public struct SOUND_INFO
    {
        public string name_or_data;
        public MODE mode;
        public CREATESOUNDEXINFO exinfo;
        public int subsoundindex;
    }

    /// The studio system: the audio table and global parameters.
    public struct System
    {
        public IntPtr handle;

        public System(IntPtr ptr) { handle = ptr; }

        public bool isValid() => handle != IntPtr.Zero && Mixer.IsStudioSystem(handle);

        public RESULT getSoundInfo(string key, out SOUND_INFO info)
        {
            info = default;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            var entry = Mixer.FindSoundKey(key);
            if (entry == null) return RESULT.ERR_EVENT_NOTFOUND;
            info.name_or_data = entry.File;
            info.mode = MODE.DEFAULT;
            info.subsoundindex = -1;
            return RESULT.OK;
        }

        /// <summary>
        /// ignoreseekspeed is ignored here; in FMOD, true sets the value at once instead of moving
        /// toward it at the parameter's seek speed.
        /// </summary>
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            if (!Mixer.GlobalParameters.ContainsKey(name ?? "")) return RESULT.ERR_EVENT_NOTFOUND;
            Mixer.GlobalParameters[name] = value;
            return RESULT.OK;
        }

        public RESULT getParameterByName(string name, out float value)
        {
            value = 0f;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            if (!Mixer.GlobalParameters.TryGetValue(name ?? "", out value)) return RESULT.ERR_EVENT_NOTFOUND;
            return RESULT.OK;
        }
    }

    /// A playing (or playable) copy of an event from the table.
    public struct EventInstance
    {
        public IntPtr handle;

        public EventInstance(IntPtr ptr) { handle = ptr; }

        Mixer.InstanceState State => Mixer.Get<Mixer.InstanceState>(handle);

        public bool isValid() => State != null;

        public RESULT start()
        {
            var s = State; if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.Start(); return RESULT.OK;
        }

        /// <summary>
        /// mode is ignored here; in FMOD, ALLOWFADEOUT lets the event fade out while IMMEDIATE cuts
        /// it off at once.
        /// </summary>
        public RESULT stop(STOP_MODE mode)
        {
            var s = State; if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.Stop(); return RESULT.OK;
        }

        /// The instance is destroyed once it has stopped (at once if it is not playing).
        public RESULT release()
        {
            var s = State; if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.Released = true; return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            var s = State; state = s?.State ?? PLAYBACK_STATE.STOPPED;
            return s == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setPaused(bool paused)
        {
            var s = State; if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.Paused = paused; return RESULT.OK;
        }

        public RESULT setPitch(float pitch)
        {
            var s = State; if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.Pitch = pitch; return RESULT.OK;
        }

        public RESULT getPitch(out float pitch)
        {
            var s = State; pitch = s?.Pitch ?? 0f;
            return s == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setVolume(float volume)
        {
            var s = State; if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.Volume = volume; return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            var s = State; volume = s?.Volume ?? 0f;
            return s == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        /// Milliseconds from the start of the timeline.
        public RESULT getTimelinePosition(out int position)
        {
            var s = State; position = s == null ? 0 : (int)s.Position;
            return s == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setCallback(EVENT_CALLBACK callback, EVENT_CALLBACK_TYPE callbackmask = EVENT_CALLBACK_TYPE.ALL)
        {
            var s = State; if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.Callback = callback; s.CallbackMask = callback == null ? 0 : callbackmask;
            return RESULT.OK;
        }

        public RESULT setUserData(IntPtr userdata)
        {
            var s = State; if (s == null) return RESULT.ERR_INVALID_HANDLE;
            s.UserData = userdata; return RESULT.OK;
        }

        public RESULT getUserData(out IntPtr userdata)
        {
            var s = State; userdata = s?.UserData ?? IntPtr.Zero;
            return s == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        /// Only parameters the event declares in the table.
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            var s = State; if (s == null) return RESULT.ERR_INVALID_HANDLE;
            if (!s.Parameters.ContainsKey(name ?? "")) return RESULT.ERR_EVENT_NOTFOUND;
            s.Parameters[name] = value; return RESULT.OK;
        }

        /// The instance's channel group exists once it has started.
        public RESULT getChannelGroup(out ChannelGroup group)
        {
            var s = State; group = default;
            if (s == null) return RESULT.ERR_INVALID_HANDLE;
            if (s.Group == IntPtr.Zero) return RESULT.ERR_STUDIO_NOT_LOADED;
            group = new ChannelGroup(s.Group); return RESULT.OK;
        }
    }

    /// An event of the table: how many of its instances exist (a one-shot until it stops).
    public struct EventDescription
    {
        public string path;

        public EventDescription(string eventPath) { path = eventPath; }

        /// <summary>
        /// This always returns OK, whatever the path; FMOD returns an error for an invalid
        /// description.
        /// </summary>
        public RESULT getInstanceCount(out int count)
        {
            count = Mixer.CountInstances(path); return RESULT.OK;
        }
    }

    /// A mixer bus from the table: volume, pause and its channel group.
    public struct Bus
    {
        public IntPtr handle;

        public Bus(IntPtr ptr) { handle = ptr; }

        Mixer.BusState State => Mixer.Get<Mixer.BusState>(handle);

        public bool isValid() => State != null;

        public RESULT setVolume(float volume)
        {
            var b = State; if (b == null) return RESULT.ERR_INVALID_HANDLE;
            b.Volume = volume; return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            var b = State; volume = b?.Volume ?? 0f;
            return b == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setPaused(bool paused)
        {
            var b = State; if (b == null) return RESULT.ERR_INVALID_HANDLE;
            b.Paused = paused; return RESULT.OK;
        }

        public RESULT getChannelGroup(out ChannelGroup group)
        {
            var b = State; group = b == null ? default : new ChannelGroup(b.Group);
            return b == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }
}
