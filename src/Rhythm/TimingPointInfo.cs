/*
 * Serializable record of one timing point: start time, beat length, meter, sample settings,
 * volume, inherited flag and effect bits.
 */
using System;

namespace Rhythm {
    [Serializable]
    public class TimingPointInfo {
        public int time;
        public float beatLength;
        public int meter;
        public int sampleSet;
        public int sampleIndex;
        public int volume;
        public bool uninherited;
        public int effects;
    }
}
