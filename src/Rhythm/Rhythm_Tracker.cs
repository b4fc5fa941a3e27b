/*
 * Keeps a song position in milliseconds on top of an FMOD Studio event instance and answers beat
 * and measure queries from it. FixedUpdate advances the position, jumping to FMOD's timeline
 * whenever that value changes and otherwise extrapolating with frame time, so the position stays
 * smooth between FMOD's updates. Negative positions form a countdown before the song, during which
 * ticks play. Pause ramps pitch down to 0 over pauseLength ms, and Update pushes pitch and pause
 * to FMOD. Audio arrives as an FMOD programmer sound, loaded in native callbacks from an
 * audio-table key or file path carried in a PlayInfo that a GCHandle pins until the instance is
 * destroyed.
 */
using System;
using System.Runtime.InteropServices;
using FMOD;
using FMOD.Studio;
using UnityEngine;
using System.Collections.Generic;
using AOT;

namespace Rhythm
{
    /// <summary>
    /// Carried into the native callback through the instance's user data; source selects how key is
    /// used.
    /// </summary>
    public class PlayInfo
    {
        public PlaySource source;
        public string key;

        public PlayInfo(PlaySource source, string key)
        {
            this.source = source;
            this.key = key;
        }
    }

    public class CountdownInfo
    {
        public float length;
        public float end;
        public float beatLength;

        public CountdownInfo(float length, float end, float beatLength)
        {
            this.length = length;
            this.end = end;
            this.beatLength = beatLength;
        }
    }

    public class TimingInfo
    {
        public float start;
        public float beatLength;

        /// <summary>
        /// The length argument is stored as beatLength, in the same millisecond units as the
        /// position.
        /// </summary>
        public TimingInfo(float start, float length)
        {
            this.start = start;
            beatLength = length;
        }
    }

    public class RhythmTracker
    {
        private float pitch = 1f;
        /// <summary>
        /// A value of -1 means no pause is in progress; otherwise it holds the position at which
        /// Pause was called.
        /// </summary>
        private float pausePosition = -1f;
        /// <summary>
        /// Milliseconds over which pitch falls from 1 to 0 after Pause, and the furthest the
        /// position may advance past pausePosition.
        /// </summary>
        private float pauseLength = 125f;

        private EventInstance instance;
        private FMODUnity.EventReference tickEvent;
        /// <summary>
        /// Added only in Position; TimelinePosition and every beat query use the raw position.
        /// </summary>
        private float positionOffset;

        private CountdownInfo countdown;
        private TimingInfo timing;

        private int countdownBeat;

        private float currentPosition;
        /// <summary>
        /// Last timeline value read from FMOD; a reading that differs from it triggers a resync.
        /// </summary>
        private int queriedPosition;

        private bool ignoreTimeScale;

        public bool Started { get { return currentPosition >= 0; } }
        public bool Playing { get { return GetState() == PLAYBACK_STATE.PLAYING; } }

        /// <summary>
        /// Zero when the countdown begins and countdown.length when the position reaches
        /// countdown.end: with length 4000 and end 0, position -4000 gives 0 and position 0 gives
        /// 4000. Needs AddCountdown first.
        /// </summary>
        public float CountdownPosition { get { return currentPosition + countdown.length - countdown.end; } }

        public int CountdownBeat { get { return countdownBeat; } }
        public float TimelinePosition { get { return currentPosition; } }
        public float Position { get { return currentPosition + positionOffset; } }
        public float Pitch { get { return pitch; } }
        public float TimeScale
        {
            get
            {
                if (!ignoreTimeScale)
                {
                    return Time.timeScale;
                }
                else
                {
                    return 1f;
                }
            }
        }
        public float BeatLength { get { return timing == null ? 0f : timing.beatLength; } }
        /// <summary>
        /// Assumes four beats per measure.
        /// </summary>
        public float MeasureLength { get { return 4f * BeatLength; } }

        public RhythmTracker(FMODUnity.EventReference songEvent, FMODUnity.EventReference tickEvent, float positionOffset)
        {
            instance = FMODUnity.RuntimeManager.CreateInstance(songEvent);
            this.tickEvent = tickEvent;
            this.positionOffset = positionOffset;
        }

        public RhythmTracker(FMODUnity.EventReference songEvent)
        {
            instance = FMODUnity.RuntimeManager.CreateInstance(songEvent);
            positionOffset = 0f;
        }

        public void AddCountdown(float countdownLength, float countdownEnd, float beatLength)
        {
            countdown = new CountdownInfo(countdownLength, countdownEnd, beatLength);

            // Starts the position countdownLength before countdownEnd; while it is negative,
            // FixedUpdate advances it on frame time until it reaches 0.
            currentPosition = countdownEnd - countdownLength;
            countdownBeat = 8;
        }

        public void Preload(PlaySource source, string key)
        {
            PrepareInstance(instance, source, key);
            instance.start();
            // Starting and then pausing lets FMOD create the programmer sound ahead of time;
            // Resume unpauses it.
            instance.setPaused(true);
        }

        public void PreloadFromTable(string key)
        {
            Preload(PlaySource.FromTable, key);
        }

        public void PreloadFromFile(string key)
        {
            Preload(PlaySource.FromFile, key);
        }

        public void Play(PlaySource source, string key)
        {
            PrepareInstance(instance, source, key);
            instance.start();
        }

        public void Play()
        {
            // Starts with whatever user data and callback an earlier Preload or Play attached,
            // since none are set here.
            instance.start();
        }

        public void PlayFromTable(string key)
        {
            Play(PlaySource.FromTable, key);
        }

        public void Stop()
        {
            instance.stop(STOP_MODE.ALLOWFADEOUT);
        }

        public void StopAndRelease()
        {
            instance.stop(STOP_MODE.IMMEDIATE);
            instance.release();
        }

        public void Pause(PitchMode mode = PitchMode.Smooth)
        {
            // Only records where the pause began; FixedUpdate ramps pitch down from this point,
            // and Update pauses FMOD once pitch reaches 0.
            pausePosition = currentPosition;
        }

        public void Resume(PitchMode mode = PitchMode.Smooth)
        {
            instance.setPaused(false);
            // Clearing the marker lets the next FixedUpdate restore pitch to 1.
            pausePosition = -1f;
        }

        public void IgnoreTimeScale(bool value = true)
        {
            ignoreTimeScale = value;
        }

        public void SetBeatTiming(float start, float length)
        {
            timing = new TimingInfo(start, length);
        }

        public float GetBeatProgress()
        {
            if (timing != null)
            {
                // Milliseconds into the current beat, in the range 0 up to beatLength: start 500,
                // length 400 and position 1350 give 50.
                return Mathf.Repeat(currentPosition - timing.start, timing.beatLength);
            }
            return 0f;
        }

        /// <summary>
        /// Returns the time of beat beatIndex under the base timing, moved onto any timing point
        /// that beat falls after; when several points match, the last one in list order wins. With
        /// start 0 and length 500, beat 4 is at 2000; a point at 1000 with length 250 gives
        /// floor(1000 / 250) + 1 = 5 beats, so 1000 + 5 * 250 = 2250. With no matching point the
        /// result is start + beatIndex * length.
        /// </summary>
        public float GetBeatPosition(int beatIndex, List<TimingPointInfo> timingPoints)
        {
            if (timing != null)
            {
                var beatStart = timing.start;
                var beatLength = timing.beatLength;
                float extraBeats = beatIndex;

                foreach (var timingPoint in timingPoints)
                {
                    if (timing.start + beatIndex * timing.beatLength > timingPoint.time)
                    {
                        beatStart = timingPoint.time;
                        beatLength = timingPoint.beatLength;
                        extraBeats = Mathf.FloorToInt((timing.start + beatIndex * timing.beatLength - beatStart) / beatLength) + 1;
                    }
                }

                return beatStart + extraBeats * beatLength;
            }

            return 0f;
        }

        public float GetMeasureProgress()
        {
            if (timing != null)
            {
                // Beats into the current four-beat measure, from 0 up to 4: start 0, length 500
                // and position 1750 give 1750 / 500 = 3.5.
                return Mathf.Repeat(currentPosition - timing.start, timing.beatLength * 4f) / timing.beatLength;
            }
            return 0f;
        }

        public int GetBeatIndex()
        {
            if (timing != null)
            {
                // One-based, so the beat that begins at timing.start is 1: position 1750 with
                // start 0 and length 500 is beat 4. Positions before start give 0 or a negative
                // index.
                return Mathf.FloorToInt((currentPosition - timing.start) / timing.beatLength) + 1;
            }
            return 0;
        }

        public bool GetBeatIsEven()
        {
            return GetBeatIndex() % 2 == 0;
        }

        public bool GetBeatIsOdd()
        {
            // C# % keeps the sign, so a negative odd index gives -1 here and counts as neither odd
            // nor even.
            return GetBeatIndex() % 2 == 1;
        }

        public FMOD.Studio.PLAYBACK_STATE GetState()
        {
            FMOD.Studio.PLAYBACK_STATE playbackState;
            instance.getPlaybackState(out playbackState);
            return playbackState;
        }

        public void FixedUpdate()
        {
            if (pausePosition != -1)
            {
                // Linear ramp: 50 ms after Pause, pitch is 1 - 50 / 125 = 0.6, and from 125 ms on
                // it stays 0.
                pitch = 1f - Mathf.Min(1f, (currentPosition - pausePosition) / pauseLength);
            }
            else
            {
                pitch = 1f;
            }

            if (currentPosition >= 0)
            {
                int timelinePosition;
                instance.getTimelinePosition(out timelinePosition);

                // FMOD's timeline position, in milliseconds, changes in steps, so between changes
                // the position is extrapolated from frame time scaled by pitch, and each new
                // reading replaces the estimate.
                if (timelinePosition == queriedPosition)
                {
                    currentPosition += 1000f * Time.deltaTime * pitch;
                }
                else
                {
                    currentPosition = timelinePosition;
                    queriedPosition = timelinePosition;
                }
            }
            else
            {
                // Countdown time before the song advances on frame time alone, without pitch or
                // FMOD.
                currentPosition += 1000f * Time.deltaTime;
            }

            if (pausePosition != -1f)
            {
                // Caps the position where pitch reaches 0, so a paused tracker stops moving.
                currentPosition = Mathf.Min(currentPosition, pausePosition + pauseLength);
            }

            if (countdown != null)
            {
                // The ceiling is the number of countdown beats left; each time it equals
                // countdownBeat, the count drops by one, at most once per call. The tick sounds
                // when the new value is 7, 5, 3, 2, 1 or 0, skipping 6 and 4. With length 4000 and
                // beatLength 500, 4000 / 500 = 8 matches the starting 8, so the first tick comes
                // at the start of the countdown.
                if (countdownBeat >= 0 && Mathf.CeilToInt((countdown.length - CountdownPosition) / countdown.beatLength) == countdownBeat)
                {
                    countdownBeat--;

                    switch (countdownBeat)
                    {
                        case 7:
                            FMODUnity.RuntimeManager.PlayOneShot(tickEvent);
                            break;
                        case 5:
                            FMODUnity.RuntimeManager.PlayOneShot(tickEvent);
                            break;
                        case 3:
                            FMODUnity.RuntimeManager.PlayOneShot(tickEvent);
                            break;
                        case 2:
                            FMODUnity.RuntimeManager.PlayOneShot(tickEvent);
                            break;
                        case 1:
                            FMODUnity.RuntimeManager.PlayOneShot(tickEvent);
                            break;
                        case 0:
                            FMODUnity.RuntimeManager.PlayOneShot(tickEvent);
                            break;
                    }
                }
            }
        }

        public void Update()
        {
            // A time scale of 0 silences and pauses the instance, including during the countdown,
            // when the next block does not run.
            if (TimeScale == 0f)
            {
                instance.setPitch(0);
                instance.setPaused(true);
            }

            if (currentPosition >= 0)
            {
                // Once the song has started, FMOD pitch follows time scale times the pause ramp,
                // and the instance stays paused while that ramp is at 0.
                instance.setPitch(TimeScale * pitch);
                instance.setPaused(pitch == 0f);
            }
        }

        public static void PrepareInstance(FMOD.Studio.EventInstance instance, PlaySource source, string key)
        {
            // A Normal handle keeps the PlayInfo alive while only native code holds its pointer;
            // HandleDestroyed frees it.
            var handle = GCHandle.Alloc(new PlayInfo(source, key), GCHandleType.Normal);
            instance.setUserData(GCHandle.ToIntPtr(handle));

            callback ??= new EVENT_CALLBACK(MusicEventCallback);
            // Registered for every callback type; MusicEventCallback acts on three types and
            // returns OK for the rest.
            instance.setCallback(callback, FMOD.Studio.EVENT_CALLBACK_TYPE.ALL);
        }

        // One for every instance, kept here: native code calls it for as long as an instance lives.
        private static EVENT_CALLBACK callback;

        /// <summary>
        /// MonoPInvokeCallback lets native code call this static method under AOT compilation such
        /// as IL2CPP.
        /// </summary>
        [MonoPInvokeCallback(typeof(EVENT_CALLBACK))]
        private static FMOD.RESULT MusicEventCallback(FMOD.Studio.EVENT_CALLBACK_TYPE type, System.IntPtr instancePtr, System.IntPtr parameterPtr)
        {
            switch (type)
            {
                case FMOD.Studio.EVENT_CALLBACK_TYPE.CREATE_PROGRAMMER_SOUND:
                    {
                        return HandleCreateProgrammerSound(new FMOD.Studio.EventInstance(instancePtr), parameterPtr);
                    }
                case FMOD.Studio.EVENT_CALLBACK_TYPE.DESTROY_PROGRAMMER_SOUND:
                    {
                        return HandleDestroyProgrammerSound(parameterPtr);
                    }
                case FMOD.Studio.EVENT_CALLBACK_TYPE.DESTROYED:
                    {
                        return HandleDestroyed(new FMOD.Studio.EventInstance(instancePtr));
                    }
            }

            return FMOD.RESULT.OK;
        }

        private static FMOD.RESULT HandleCreateProgrammerSound(FMOD.Studio.EventInstance instance, System.IntPtr parameterPtr)
        {
            instance.getUserData(out System.IntPtr userdata);
            var handle = GCHandle.FromIntPtr(userdata);
            PlayInfo songInfo = handle.Target as PlayInfo;
            // The sound loops, stays compressed in memory and loads without blocking.
            var mode = FMOD.MODE.LOOP_NORMAL | FMOD.MODE.CREATECOMPRESSEDSAMPLE | FMOD.MODE.NONBLOCKING;
            var soundProperties = GetProgrammerSoundProperties(parameterPtr);

            switch (songInfo.source)
            {
                case PlaySource.FromTable:
                    {
                        // Looks up the key in the loaded banks' audio tables; the entry's mode and
                        // extra info feed into creating the sound.
                        var resultInfo = FMODUnity.RuntimeManager.StudioSystem.getSoundInfo(songInfo.key, out FMOD.Studio.SOUND_INFO info);
                        if (resultInfo != FMOD.RESULT.OK) return resultInfo;

                        var resultCreate = FMODUnity.RuntimeManager.CoreSystem.createSound(info.name_or_data, mode | info.mode, ref info.exinfo, out Sound sound);
                        if (resultCreate == FMOD.RESULT.OK)
                        {
                            soundProperties.sound = sound.handle;
                            soundProperties.subsoundIndex = info.subsoundindex;
                            // The properties struct is a copy, so it must be written back for FMOD
                            // to see the new sound.
                            Marshal.StructureToPtr(soundProperties, parameterPtr, false);
                        }
                        else
                        {
                            return resultCreate;
                        }
                    }
                    break;
                case PlaySource.FromFile:
                    {
                        var result = FMODUnity.RuntimeManager.CoreSystem.createSound(songInfo.key, mode, out Sound sound);
                        if (result == FMOD.RESULT.OK)
                        {
                            soundProperties.sound = sound.handle;
                            // A value of -1 plays the whole sound rather than a subsound.
                            soundProperties.subsoundIndex = -1;
                            Marshal.StructureToPtr(soundProperties, parameterPtr, false);
                        }
                        else
                        {
                            return result;
                        }
                    }
                    break;
            }

            return FMOD.RESULT.OK;
        }

        private static FMOD.RESULT HandleDestroyProgrammerSound(System.IntPtr parameterPtr)
        {
            var soundProperties = GetProgrammerSoundProperties(parameterPtr);
            Sound sound = new Sound(soundProperties.sound);
            // Releases the sound created in HandleCreateProgrammerSound once FMOD is done with it.
            sound.release();

            return FMOD.RESULT.OK;
        }

        private static FMOD.RESULT HandleDestroyed(FMOD.Studio.EventInstance instance)
        {
            instance.getUserData(out System.IntPtr ptr);
            var handle = GCHandle.FromIntPtr(ptr);
            // After this the instance's user data points at a freed handle and must not be read
            // again.
            handle.Free();
            return FMOD.RESULT.OK;
        }

        private static FMOD.Studio.PROGRAMMER_SOUND_PROPERTIES GetProgrammerSoundProperties(System.IntPtr ptr)
        {
            return Marshal.PtrToStructure<FMOD.Studio.PROGRAMMER_SOUND_PROPERTIES>(ptr);
        }
    }
}
