/*
 * How often a downbeat falls: on every beat, on the first beat of each half bar, or only on the
 * first beat of each bar. FMODEventInfo.CalculateBeatTracking picks one from the track's tempo and
 * time signature when FMODEventController.automaticBeatScaling is on.
 */
namespace Audio
{
    public enum BeatTracking { EVERY_BEAT, EVERY_HALF_BAR, EVERY_BAR }
}
