/*
 * One line of a chart's [HitObjects] section: its time, the lane its x falls in, the type bits,
 * the hit sounds and the object parameters. A mania hold keeps its end time as the first object
 * parameter ("endTime:hitSample" split at ':').
 */
using System;

namespace Rhythm {
    [Serializable]
    public class HitObjectInfo {
        [Flags]
        public enum HitSound {
            Normal = 0,
            Whistle = 2,
            Finish = 4,
            Clap = 8
        }

        public int time;
        public int laneNumber;
        /// <summary>
        /// The raw type bits: 1 a hit circle, 4 a new combo, 128 a mania hold.
        /// </summary>
        public int type;
        public HitSound hitSound;
        public string[] objectParams;

        public bool IsHoldType() {
            return (type & 128) != 0;
        }

        public bool IsNormalNote() {
            return (type & 1) != 0;
        }

        public bool IsNewCombo() {
            return (type & 4) != 0;
        }
    }
}
