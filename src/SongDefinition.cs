/*
 * One song of a song list: the title and the smaller description shown under it, the index of its
 * song in the BeatmapIndex, and its length, where length + 1 is the number of the setlist's five
 * rows the song takes.
 */
[System.Serializable]
public class SongDefinition
{
    public string title;
    public string description;
    public int beatmapIndex;
    public int length;
}
