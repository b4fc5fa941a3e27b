/*
 * Flattens a parsed hit object into a command with start and end times, lane, side and three
 * hit-sound flags.
 */
using System;

namespace Rhythm {
    [Serializable]
    public class CommandInfo {
        public int start;
        public bool hold;
        public int end;
        public int lane;
        public bool whistle;
        public bool finish;
        public bool clap;
        public Side side;

        public CommandInfo(HitObjectInfo hitObject, Side side) {
            start = hitObject.time;
            // A hold takes its end time from the first object parameter, and int.Parse throws if
            // that is not an integer. Other notes set end to start, so their length is zero.
            if (hitObject.IsHoldType()) {
                end = int.Parse(hitObject.objectParams[0]);
                hold = true;
            } else {
                end = start;
                hold = false;
            }
            lane = hitObject.laneNumber;

            // Each flag is tested with a bitwise AND, so one hit sound can set several flags at
            // once.
            whistle = (hitObject.hitSound & HitObjectInfo.HitSound.Whistle) != 0;
            finish = (hitObject.hitSound & HitObjectInfo.HitSound.Finish) != 0;
            clap = (hitObject.hitSound & HitObjectInfo.HitSound.Clap) != 0;
            this.side = side;
        }
    }
}
