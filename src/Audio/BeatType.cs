/*
 * What kind of beat FMODEventInfo.UpdateTracking found. FIRSTBEAT is the first beat of a bar (it
 * also counts as a downbeat), DOWNBEAT another beat that starts a downbeat span (see
 * BeatTracking), UPBEAT any other beat, NONE no beat.
 */
namespace Audio
{
    public enum BeatType { NONE, UPBEAT, DOWNBEAT, FIRSTBEAT }
}
