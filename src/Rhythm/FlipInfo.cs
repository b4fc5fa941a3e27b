/*
 * A flip from lane 0 of a chart. A plain flip turns the player to face the other side, and the
 * notes after it come from there; with toggleCenter it instead centres or un-centres the camera.
 * nextNote is the first note at or after the flip, twinNote the note sharing nextNote's time
 * (null if none); the up-next indicator is placed by them. swapMode says whether the camera zooms
 * out ahead of this swap when the player's option leaves it to the chart.
 */
using System;

namespace Rhythm {
    [Serializable]
    public class FlipInfo {
        public float time;
        public bool toggleCenter;
        public CameraSwapMode swapMode;
        public NoteInfo nextNote;
        public NoteInfo twinNote;
    }
}
