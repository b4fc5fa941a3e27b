/*
 * Holds the shared setlist state that the navigation controllers read and write each frame: the
 * placed timeline blocks, the selected row and picked block (-1 for none), the current menu mode,
 * the scenes of the concert, and a flag asking the UI to redraw.
 */
using System.Collections.Generic;
using UnityEngine;

public enum SetlistMode : byte {
    Inactive,
    TimelineSelection,
    BlockSelection,
    BlockReposition,
    BlockSelectedContextualOptions,
    BlockRemovalPrompt,
    StartShowPrompt,
    StartingShow,
}

public class Setlist : MonoBehaviour {
    public readonly List<SetlistBlock> blocks = new List<SetlistBlock>();
    public sbyte blockSelectedForUse = -1;
    public byte rowCount = 5;
    public byte rowSelected;
    public byte columnSelected;
    public SetlistMode mode = SetlistMode.TimelineSelection;

    [Header("Concert")]
    public string venueSceneName;
    public string intermissionSceneName;
    public string endScoreSceneName;

    [Space]
    public bool shouldUIBeUpdated;

    [Space]
    public SongDefinitions currentSongList;

    public void ActivateSetlist() {
        mode = SetlistMode.TimelineSelection;
    }
}
