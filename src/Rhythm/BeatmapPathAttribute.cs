/*
 * Marker attribute placed on string fields such as beatmapPath; it carries no data.
 */
using UnityEngine;

namespace Rhythm {
    public class BeatmapPathAttribute : PropertyAttribute {
    }
}
