// Stand-in for the FMOD core API (namespace FMOD): result codes, sound modes, the core system that
// creates sounds from the audio table, sounds, and channel groups with a DSP clock, fade points and
// delays. Handles are ids into the stand-in's mixer (Mixer.cs); calls on an invalid handle return
// ERR_INVALID_HANDLE.
using System;
using System.Runtime.InteropServices;

namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_FILE_NOTFOUND,
        ERR_INVALID_HANDLE,
        ERR_INVALID_PARAM,
        ERR_EVENT_NOTFOUND,
        ERR_STUDIO_NOT_LOADED,
    }

    [Flags]
    public enum MODE : uint
    {
        DEFAULT = 0x00000000,
        LOOP_OFF = 0x00000001,
        LOOP_NORMAL = 0x00000002,
        CREATECOMPRESSEDSAMPLE = 0x00000200,
        NONBLOCKING = 0x00010000,
    }

    /// A pointer to a UTF-8 string held by the mixer; reads as a string.
    [StructLayout(LayoutKind.Sequential)]
    public struct StringWrapper
    {
        IntPtr nativeUtf8Ptr;

        public StringWrapper(IntPtr ptr) { nativeUtf8Ptr = ptr; }

        public static implicit operator string(StringWrapper fstring)
        {
            return fstring.nativeUtf8Ptr == IntPtr.Zero ? null : Marshal.PtrToStringUTF8(fstring.nativeUtf8Ptr);
        }

        public override string ToString() => this;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CREATESOUNDEXINFO
    {
        public int cbsize;
        public uint length;
    }

    /// The core system: creates sounds from the files the audio table names.
    public struct System
    {
        public IntPtr handle;

        public System(IntPtr ptr) { handle = ptr; }

        public bool isValid() => handle != IntPtr.Zero && Mixer.IsCoreSystem(handle);

        public RESULT createSound(string name, MODE mode, ref CREATESOUNDEXINFO exinfo, out Sound sound)
        {
            return createSound(name, mode, out sound);
        }

        public RESULT createSound(string name, MODE mode, out Sound sound)
        {
            sound = default;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            if (string.IsNullOrEmpty(name)) return RESULT.ERR_INVALID_PARAM;
            var entry = Mixer.FindSoundFile(name);
            if (entry == null) return RESULT.ERR_FILE_NOTFOUND;
            sound = new Sound(Mixer.Add(new Mixer.SoundState { File = entry.File, LengthMs = entry.LengthMs, Mode = mode }));
            return RESULT.OK;
        }
    }

    public struct Sound
    {
        public IntPtr handle;

        public Sound(IntPtr ptr) { handle = ptr; }

        public RESULT release()
        {
            if (Mixer.Get<Mixer.SoundState>(handle) == null) return RESULT.ERR_INVALID_HANDLE;
            Mixer.Remove(handle);
            handle = IntPtr.Zero;
            return RESULT.OK;
        }
    }

    /// A mixer group: volume, pitch, fade points on the DSP clock and a delayed start/end that
    /// stops or pauses what plays through it.
    public struct ChannelGroup
    {
        public IntPtr handle;

        public ChannelGroup(IntPtr ptr) { handle = ptr; }

        Mixer.GroupState State => Mixer.Get<Mixer.GroupState>(handle);

        public RESULT setPitch(float pitch)
        {
            var g = State; if (g == null) return RESULT.ERR_INVALID_HANDLE;
            g.Pitch = pitch; return RESULT.OK;
        }

        /// The group's clock and its parent's: both the mixer's clock, in samples.
        public RESULT getDSPClock(out ulong dspclock, out ulong parentclock)
        {
            var g = State;
            dspclock = parentclock = g == null ? 0 : Mixer.DspClock;
            return g == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT addFadePoint(ulong dspclock, float volume)
        {
            var g = State; if (g == null) return RESULT.ERR_INVALID_HANDLE;
            g.AddFadePoint(dspclock, volume); return RESULT.OK;
        }

        public RESULT removeFadePoints(ulong dspclock_start, ulong dspclock_end)
        {
            var g = State; if (g == null) return RESULT.ERR_INVALID_HANDLE;
            g.FadePoints.RemoveAll(p => p.Clock >= dspclock_start && p.Clock <= dspclock_end);
            return RESULT.OK;
        }

        /// From dspclock_start the group sounds; at dspclock_end it stops (stopchannels) or pauses.
        /// Zero for either end clears it.
        public RESULT setDelay(ulong dspclock_start, ulong dspclock_end, bool stopchannels = true)
        {
            var g = State; if (g == null) return RESULT.ERR_INVALID_HANDLE;
            g.DelayStart = dspclock_start; g.DelayEnd = dspclock_end; g.StopChannels = stopchannels;
            return RESULT.OK;
        }

        /// The group's volume times its fade at the current clock.
        public RESULT getAudibility(out float audibility)
        {
            var g = State; audibility = g?.Audibility ?? 0f;
            return g == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }
}
