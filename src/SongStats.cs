/*
 * Saved story progress of one song: whether it is unlocked and how often it was played.
 */
public struct SongStats
{
    public bool isUnlocked;
    public int playCount;
}
