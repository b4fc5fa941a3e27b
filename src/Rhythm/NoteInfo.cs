/*
 * One note of a chart, made from a hit object on a note lane and the side the notes come from at
 * its time. The lane gives the height (lane 2 Low, 3 Mid, 4 Top); the object's kind and whistle
 * and clap give the type; finish hides the note before it arrives and a new combo makes it spawn
 * at mid height. BeatmapParserEngine's header lists the whole mapping. Hold, double and spam
 * notes end at the hold's end time.
 */
using System;

namespace Rhythm {
    [Serializable]
    public class NoteInfo {
        /// <summary>
        /// Every note travels at the scroll speed the player picked.
        /// </summary>
        public enum NoteSpeed {
            Normal
        }

        public float time;
        public NoteType type;
        public Height height;
        public Side side;
        public bool spawnMid;
        public bool hiding;
        public NoteSpeed speed = NoteSpeed.Normal;

        float endTime;

        public Lane lane { get { return new Lane() { height = height, side = side }; } }

        /// <summary>
        /// Throws ArgumentException for a hit object that is not a note: one outside lanes 2 to 4,
        /// such as a flip (lane 0) or a command (lane 1).
        /// </summary>
        public NoteInfo(HitObjectInfo hitObject, Side side) {
            if (hitObject.laneNumber < 2 || hitObject.laneNumber > 4) {
                throw new ArgumentException(string.Format("Hit object at {0} on lane {1} is not a note", hitObject.time, hitObject.laneNumber));
            }

            time = hitObject.time;
            endTime = hitObject.time;
            height = (Height)(hitObject.laneNumber - 1);
            this.side = side;

            bool whistle = (hitObject.hitSound & HitObjectInfo.HitSound.Whistle) != 0;
            bool clap = (hitObject.hitSound & HitObjectInfo.HitSound.Clap) != 0;
            if (hitObject.IsHoldType()) {
                endTime = int.Parse(hitObject.objectParams[0]);
                type = clap ? NoteType.Spam : whistle ? NoteType.Double : NoteType.Hold;
            } else if (whistle && clap) {
                type = NoteType.Setpiece;
            } else {
                type = clap ? NoteType.Dodge : whistle ? NoteType.Freestyle : NoteType.Default;
            }

            hiding = (hitObject.hitSound & HitObjectInfo.HitSound.Finish) != 0;
            spawnMid = hitObject.IsNewCombo();
        }

        public float GetEndTime() {
            switch (type) {
                case NoteType.Hold:
                case NoteType.Double:
                case NoteType.Spam:
                    return endTime;
                default:
                    return time;
            }
        }
    }
}
