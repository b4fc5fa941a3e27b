/*
 * Beat state of the event FMODEventController tracks. The controller's beat callback writes the
 * beat, bar, tempo and time signature FMOD reports, then calls CalculateBeatTracking (when scaling
 * automatically), CalculateDownBeatLength and UpdateTracking(true), which restarts the beat timer
 * and names the beat. Every frame the controller calls UpdateTracking(false), which advances the
 * timers, the progress through the current beat and downbeat (0 to 1) and the total time elapsed.
 * Times are in seconds of unscaled time, as the music plays on while the game is slowed.
 */
using UnityEngine;

namespace Audio
{
    public class FMODEventInfo
    {
        public int currentBeat;
        public int currentBar;
        public int beatsPerBar;
        public float tempo;
        public float secondsPerBeat;
        public float secondsPerDownbeat;
        public float secondsPerBar;
        public float beatProgress;
        public float downbeatProgress;
        public float totalTimeElapsed;
        public float timeSinceLastBeat;
        public float timeSinceLastDownbeat;
        public string lastMarker;

        /// <summary>
        /// Beats from one downbeat to the next, set by CalculateDownBeatLength.
        /// </summary>
        int beatsPerDownbeat = 1;

        /// <summary>
        /// Keeps a downbeat near a second long: a slow track (80 BPM or less) counts every beat, a
        /// very fast one (200 BPM or more) or a bar that cannot be halved on a beat (odd beats per
        /// bar) counts whole bars, and anything else counts half bars.
        /// </summary>
        public BeatTracking CalculateBeatTracking()
        {
            if (tempo <= 80)
                return BeatTracking.EVERY_BEAT;
            if (tempo >= 200 || beatsPerBar % 2 != 0)
                return BeatTracking.EVERY_BAR;
            return BeatTracking.EVERY_HALF_BAR;
        }

        /// <summary>
        /// Works out the beat, bar and downbeat lengths from the tempo and time signature. Half a
        /// bar is rounded down to whole beats, never fewer than one.
        /// </summary>
        public void CalculateDownBeatLength(BeatTracking tracking)
        {
            secondsPerBeat = tempo > 0 ? 60f / tempo : 0;
            secondsPerBar = secondsPerBeat * beatsPerBar;
            switch (tracking)
            {
                case BeatTracking.EVERY_BEAT:
                    beatsPerDownbeat = 1;
                    break;
                case BeatTracking.EVERY_HALF_BAR:
                    beatsPerDownbeat = Mathf.Max(1, beatsPerBar / 2);
                    break;
                case BeatTracking.EVERY_BAR:
                    beatsPerDownbeat = Mathf.Max(1, beatsPerBar);
                    break;
            }
            secondsPerDownbeat = secondsPerBeat * beatsPerDownbeat;
        }

        /// <summary>
        /// From the beat callback: restarts the beat timer (and the downbeat timer on a downbeat)
        /// and returns the kind of beat currentBeat is (FMOD counts beats in a bar from 1). From a
        /// frame: advances the timers by the frame's unscaled time and returns NONE.
        /// </summary>
        public BeatType UpdateTracking(bool fromCallback)
        {
            BeatType type = BeatType.NONE;
            if (fromCallback)
            {
                timeSinceLastBeat = 0;
                if (currentBeat == 1)
                    type = BeatType.FIRSTBEAT;
                else if ((currentBeat - 1) % beatsPerDownbeat == 0)
                    type = BeatType.DOWNBEAT;
                else
                    type = BeatType.UPBEAT;
                if (type != BeatType.UPBEAT)
                    timeSinceLastDownbeat = 0;
            }
            else
            {
                float delta = Time.unscaledDeltaTime;
                totalTimeElapsed += delta;
                timeSinceLastBeat += delta;
                timeSinceLastDownbeat += delta;
            }

            beatProgress = secondsPerBeat > 0 ? Mathf.Clamp01(timeSinceLastBeat / secondsPerBeat) : 0;
            downbeatProgress = secondsPerDownbeat > 0 ? Mathf.Clamp01(timeSinceLastDownbeat / secondsPerDownbeat) : 0;
            return type;
        }
    }
}
