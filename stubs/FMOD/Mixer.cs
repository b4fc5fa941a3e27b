// Stand-in for the FMOD runtime itself: the bank data (events, buses, global parameters and the
// audio table, read from Resources/FMOD/banks.txt), the handle table behind every FMOD struct, and
// the mixer that runs each frame on StandIn.Host.Updated: the DSP clock advances with the engine's
// unscaled time, and every started instance's timeline advances by that time times its pitch,
// firing beat and marker callbacks from the event's tempo and markers, and stops at its length.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using FMOD.Studio;
using UnityEngine;

namespace FMOD
{
    internal static class Mixer
    {
        public const int SampleRate = 44100;

        // ---- bank data ----

        public class EventEntry
        {
            public string Path;
            public double LengthMs;
            public float Tempo;
            public int BeatsPerBar = 4;
            public bool Loop;
            public string Programmer;
            public readonly List<(string name, int position)> Markers = new List<(string, int)>();
            public readonly List<string> Parameters = new List<string>();
        }

        public class SoundEntry
        {
            public string Key;
            public string File;
            public double LengthMs;
        }

        static Dictionary<string, EventEntry> events;
        static Dictionary<string, IntPtr> buses;
        static Dictionary<string, SoundEntry> soundKeys;
        public static Dictionary<string, float> GlobalParameters;
        static readonly HashSet<string> reportedMissing = new HashSet<string>();

        static void EnsureLoaded()
        {
            if (events != null) return;
            events = new Dictionary<string, EventEntry>();
            buses = new Dictionary<string, IntPtr>();
            soundKeys = new Dictionary<string, SoundEntry>();
            GlobalParameters = new Dictionary<string, float>();
            if (!hooked)
            {
                StandIn.Host.Updated += Update;
                StandIn.Host.Resetting += Reset;
                hooked = true;
            }
            studioSystem = Add(new SystemState());
            coreSystem = Add(new SystemState());

            var asset = Resources.Load<TextAsset>("FMOD/banks");
            if (asset == null)
            {
                Debug.LogError("[FMOD] Resources/FMOD/banks.txt not found: no events, buses or audio table");
                return;
            }
            foreach (var raw in asset.text.Split('\n'))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                var cols = line.Split('|');
                for (int i = 0; i < cols.Length; i++) cols[i] = cols[i].Trim();
                switch (cols[0])
                {
                    case "bus":
                        buses[cols[1]] = Add(new BusState { Group = Add(new GroupState()) });
                        break;
                    case "parameter":
                        GlobalParameters[cols[1]] = cols.Length > 2 ? Num(cols[2]) : 0f;
                        break;
                    case "sound":
                        soundKeys[cols[1]] = new SoundEntry { Key = cols[1], File = cols[2], LengthMs = Num(cols[3]) };
                        break;
                    case "event":
                        var e = new EventEntry { Path = cols[1] };
                        for (int i = 2; i < cols.Length; i++) ReadEventField(e, cols[i]);
                        events[e.Path] = e;
                        break;
                    default:
                        Debug.LogError("[FMOD] banks.txt: unknown line: " + line);
                        break;
                }
            }
        }

        static void ReadEventField(EventEntry e, string field)
        {
            int eq = field.IndexOf('=');
            string key = eq < 0 ? field : field.Substring(0, eq).Trim();
            string value = eq < 0 ? "" : field.Substring(eq + 1).Trim();
            switch (key)
            {
                case "length": e.LengthMs = Num(value); break;
                case "tempo": e.Tempo = Num(value); break;
                case "beats": e.BeatsPerBar = (int)Num(value); break;
                case "loop": e.Loop = true; break;
                case "programmer": e.Programmer = value; break;
                case "param": e.Parameters.Add(value); break;
                case "marker":
                    int at = value.LastIndexOf('@');
                    e.Markers.Add((value.Substring(0, at), (int)Num(value.Substring(at + 1))));
                    break;
                default: Debug.LogError("[FMOD] banks.txt: unknown field '" + field + "' of " + e.Path); break;
            }
        }

        static float Num(string s) => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

        public static EventEntry FindEvent(string path)
        {
            EnsureLoaded();
            if (path != null && events.TryGetValue(path, out var e)) return e;
            if (reportedMissing.Add(path ?? ""))
                Debug.LogWarning("[FMOD] Event not found: " + (string.IsNullOrEmpty(path) ? "(no event reference)" : path));
            return null;
        }

        public static IntPtr FindBus(string path)
        {
            EnsureLoaded();
            return path != null && buses.TryGetValue(path, out var b) ? b : IntPtr.Zero;
        }

        public static SoundEntry FindSoundKey(string key)
        {
            EnsureLoaded();
            return key != null && soundKeys.TryGetValue(key, out var s) ? s : null;
        }

        public static SoundEntry FindSoundFile(string file)
        {
            // Only files listed in the audio table are found, matched by exact string, whereas
            // FMOD's createSound opens any file that exists.
            EnsureLoaded();
            foreach (var s in soundKeys.Values)
                if (s.File == file) return s;
            return null;
        }

        // ---- handles ----

        static readonly Dictionary<IntPtr, object> handles = new Dictionary<IntPtr, object>();
        static long nextHandle = 0x1000;
        static IntPtr studioSystem, coreSystem;
        static bool hooked;

        public static IntPtr StudioSystem { get { EnsureLoaded(); return studioSystem; } }
        public static IntPtr CoreSystem { get { EnsureLoaded(); return coreSystem; } }
        public static bool IsStudioSystem(IntPtr h) => h == studioSystem && handles.ContainsKey(h);
        public static bool IsCoreSystem(IntPtr h) => h == coreSystem && handles.ContainsKey(h);

        public static IntPtr Add(object state)
        {
            var h = new IntPtr(nextHandle);
            nextHandle += 8;
            handles[h] = state;
            if (state is InstanceState i) { i.Handle = h; instances.Add(i); }
            return h;
        }

        public static T Get<T>(IntPtr h) where T : class
        {
            return h != IntPtr.Zero && handles.TryGetValue(h, out var o) ? o as T : null;
        }

        public static void Remove(IntPtr h)
        {
            if (handles.TryGetValue(h, out var o) && o is InstanceState i) instances.Remove(i);
            handles.Remove(h);
        }

        class SystemState { }

        public class SoundState
        {
            public string File;
            public double LengthMs;
            public MODE Mode;
        }

        public class BusState
        {
            public float Volume = 1f;
            public bool Paused;
            public IntPtr Group;
        }

        public class GroupState
        {
            public float Volume = 1f;
            public float Pitch = 1f;
            public readonly List<(ulong Clock, float Volume)> FadePoints = new List<(ulong, float)>();
            public ulong DelayStart, DelayEnd;
            public bool StopChannels = true;

            public void AddFadePoint(ulong clock, float volume)
            {
                FadePoints.RemoveAll(p => p.Clock == clock);
                FadePoints.Add((clock, volume));
                FadePoints.Sort((a, b) => a.Clock.CompareTo(b.Clock));
            }

            /// The fade at the clock: linear between points, the nearest point's value outside them.
            public float Fade
            {
                get
                {
                    if (FadePoints.Count == 0) return 1f;
                    ulong c = DspClock;
                    if (c <= FadePoints[0].Clock) return FadePoints[0].Volume;
                    for (int i = 1; i < FadePoints.Count; i++)
                    {
                        var a = FadePoints[i - 1]; var b = FadePoints[i];
                        if (c <= b.Clock)
                            return a.Volume + (b.Volume - a.Volume) * (float)(c - a.Clock) / (b.Clock - a.Clock);
                    }
                    return FadePoints[FadePoints.Count - 1].Volume;
                }
            }

            public float Audibility => Volume * Fade;

            /// Before a delayed start, or past a delayed end that pauses.
            public bool DelayPaused => (DelayStart != 0 && DspClock < DelayStart) || (!StopChannels && DelayEnd != 0 && DspClock >= DelayEnd);
            public bool DelayStopped => StopChannels && DelayEnd != 0 && DspClock >= DelayEnd;
        }

        // ---- instances ----

        static readonly List<InstanceState> instances = new List<InstanceState>();

        public static int CountInstances(string path) => instances.FindAll(i => i.Event.Path == path).Count;

        public class InstanceState
        {
            public IntPtr Handle;
            public EventEntry Event;
            public PLAYBACK_STATE State = PLAYBACK_STATE.STOPPED;
            public bool StartPending, Paused, Released;
            public float Pitch = 1f, Volume = 1f;
            public double Position;
            public double LengthMs;
            public EVENT_CALLBACK Callback;
            public EVENT_CALLBACK_TYPE CallbackMask;
            public IntPtr UserData;
            public IntPtr Group;
            public IntPtr ProgrammerSound;
            public Transform AttachedTo;
            public Vector3 Position3D;
            public readonly Dictionary<string, float> Parameters = new Dictionary<string, float>();

            public void Start()
            {
                if (State == PLAYBACK_STATE.PLAYING) Stop();
                State = PLAYBACK_STATE.STARTING;
                StartPending = true;
            }

            public void Stop()
            {
                StartPending = false;
                if (State == PLAYBACK_STATE.STOPPED) return;
                State = PLAYBACK_STATE.STOPPED;
                if (ProgrammerSound != IntPtr.Zero)
                {
                    var sound = ProgrammerSound;
                    ProgrammerSound = IntPtr.Zero;
                    WithProgrammerProperties(sound, ptr => Fire(EVENT_CALLBACK_TYPE.DESTROY_PROGRAMMER_SOUND, ptr));
                }
            }

            void WithProgrammerProperties(IntPtr sound, Action<IntPtr> call)
            {
                IntPtr name = Marshal.StringToCoTaskMemUTF8(Event.Programmer ?? "");
                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf<PROGRAMMER_SOUND_PROPERTIES>());
                try
                {
                    Marshal.StructureToPtr(new PROGRAMMER_SOUND_PROPERTIES { name = new StringWrapper(name), sound = sound, subsoundIndex = -1 }, ptr, false);
                    call(ptr);
                    ProgrammerSoundResult = Marshal.PtrToStructure<PROGRAMMER_SOUND_PROPERTIES>(ptr).sound;
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                    Marshal.FreeCoTaskMem(name);
                }
            }

            IntPtr ProgrammerSoundResult;

            /// The pending start takes effect on the mixer's update: the timeline begins at 0,
            /// a programmer instrument asks for its sound, and what lies at 0 fires.
            public void BeginPlaying()
            {
                StartPending = false;
                State = PLAYBACK_STATE.PLAYING;
                Position = 0;
                if (Group == IntPtr.Zero) Group = Add(new GroupState());
                LengthMs = Event.LengthMs;
                // The programmer sound is requested once, when playback begins at position 0,
                // rather than when FMOD's timeline reaches the programmer instrument.
                if (Event.Programmer != null)
                {
                    ProgrammerSoundResult = IntPtr.Zero;
                    WithProgrammerProperties(IntPtr.Zero, ptr => Fire(EVENT_CALLBACK_TYPE.CREATE_PROGRAMMER_SOUND, ptr));
                    var sound = Get<SoundState>(ProgrammerSoundResult);
                    if (sound != null)
                    {
                        ProgrammerSound = ProgrammerSoundResult;
                        LengthMs = Math.Max(LengthMs, sound.LengthMs);
                    }
                }
                FireTimeline(-1, 0);
            }

            public void Advance(double ms)
            {
                if (ms <= 0) return;
                double from = Position, to = Position + ms;
                while (to >= LengthMs && State == PLAYBACK_STATE.PLAYING)
                {
                    FireTimeline(from, Math.BitDecrement(LengthMs));
                    // Looping repeats the whole length from 0, while FMOD repeats the event's loop
                    // region.
                    if (!Event.Loop || LengthMs <= 0)
                    {
                        Position = LengthMs;
                        Stop();
                        return;
                    }
                    to -= LengthMs;
                    from = -1;
                }
                if (State != PLAYBACK_STATE.PLAYING) return;
                Position = to;
                FireTimeline(from, to);
            }

            /// Fires the beats and markers in (from, to]; from below 0 takes in position 0.
            void FireTimeline(double from, double to)
            {
                var points = new List<(double at, bool marker, int index)>();
                foreach (var (m, i) in Indexed(Event.Markers))
                    if (m.position > from && m.position <= to) points.Add((m.position, true, i));
                if (Event.Tempo > 0)
                {
                    double beatLength = 60000.0 / Event.Tempo;
                    long first = from < 0 ? 0 : (long)Math.Floor(from / beatLength) + 1;
                    long last = (long)Math.Floor(to / beatLength);
                    for (long k = first; k <= last; k++) points.Add((k * beatLength, false, (int)k));
                }
                points.Sort((a, b) => a.at != b.at ? a.at.CompareTo(b.at) : b.marker.CompareTo(a.marker));
                foreach (var p in points)
                {
                    if (State != PLAYBACK_STATE.PLAYING || Get<InstanceState>(Handle) == null) return;
                    if (p.marker) FireMarker(Event.Markers[p.index]);
                    else FireBeat(p.index);
                }
            }

            static IEnumerable<((string name, int position), int)> Indexed(List<(string name, int position)> list)
            {
                for (int i = 0; i < list.Count; i++) yield return (list[i], i);
            }

            void FireBeat(int k)
            {
                if ((CallbackMask & EVENT_CALLBACK_TYPE.TIMELINE_BEAT) == 0) return;
                int bpb = Math.Max(1, Event.BeatsPerBar);
                // One tempo from the bank covers the whole event and the lower time signature is
                // fixed at 4, whereas FMOD reports each tempo marker's own tempo and signature.
                var props = new TIMELINE_BEAT_PROPERTIES
                {
                    bar = k / bpb + 1,
                    beat = k % bpb + 1,
                    position = (int)Math.Round(k * 60000.0 / Event.Tempo),
                    tempo = Event.Tempo,
                    timesignatureupper = bpb,
                    timesignaturelower = 4,
                };
                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf<TIMELINE_BEAT_PROPERTIES>());
                try
                {
                    Marshal.StructureToPtr(props, ptr, false);
                    Fire(EVENT_CALLBACK_TYPE.TIMELINE_BEAT, ptr);
                }
                finally { Marshal.FreeHGlobal(ptr); }
            }

            void FireMarker((string name, int position) marker)
            {
                if ((CallbackMask & EVENT_CALLBACK_TYPE.TIMELINE_MARKER) == 0) return;
                IntPtr name = Marshal.StringToCoTaskMemUTF8(marker.name);
                IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf<TIMELINE_MARKER_PROPERTIES>());
                try
                {
                    Marshal.StructureToPtr(new TIMELINE_MARKER_PROPERTIES { name = new StringWrapper(name), position = marker.position }, ptr, false);
                    Fire(EVENT_CALLBACK_TYPE.TIMELINE_MARKER, ptr);
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                    Marshal.FreeCoTaskMem(name);
                }
            }

            public void Fire(EVENT_CALLBACK_TYPE type, IntPtr parameters)
            {
                if (Callback == null || (CallbackMask & type) == 0) return;
                try { Callback(type, Handle, parameters); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
        }

        public static IntPtr CreateInstance(EventEntry e)
        {
            var state = new InstanceState { Event = e };
            // Every parameter starts at 0 here, whereas FMOD starts each one at its default value.
            foreach (var p in e.Parameters) state.Parameters[p] = 0f;
            return Add(state);
        }

        // ---- the frame ----

        public static ulong DspClock { get; private set; }

        static void Update()
        {
            if (events == null) return;
            float dt = Time.unscaledDeltaTime;
            // The clock follows frame time at a fixed 44100 samples per second rather than the
            // audio output, so it moves in frame-sized steps.
            DspClock += (ulong)Math.Round(dt * SampleRate);
            // Timelines and all callbacks run here, on the Unity main thread once per frame,
            // whereas FMOD runs them on its Studio update thread.
            foreach (var i in instances.ToArray())
            {
                if (Get<InstanceState>(i.Handle) == null) continue;
                if (i.StartPending) i.BeginPlaying();
                else if (i.State == PLAYBACK_STATE.PLAYING)
                {
                    var g = Get<GroupState>(i.Group);
                    if (g != null && g.DelayStopped) i.Stop();
                    else if (!i.Paused && (g == null || !g.DelayPaused)) i.Advance(1000.0 * dt * i.Pitch);
                }
                if (i.Released && i.State == PLAYBACK_STATE.STOPPED && !i.StartPending)
                {
                    i.Fire(EVENT_CALLBACK_TYPE.DESTROYED, IntPtr.Zero);
                    Remove(i.Group);
                    Remove(i.Handle);
                }
            }
        }

        static void Reset()
        {
            handles.Clear();
            instances.Clear();
            reportedMissing.Clear();
            events = null;
            DspClock = 0;
        }
    }
}
