/*
 * Defines a block as a span of rows holding one song, and the scrollable list of such blocks shown
 * by the song-picking menu, with its selected row, scroll position and layout margin.
 */
using System.Collections.Generic;
using UnityEngine;

public enum SetlistBlockType {
    Song,
    UnselectableSong,
}

public class SetlistBlock {
    public ushort row;
    public byte length;
    public SetlistBlockType type;

    public byte songIndex;
}

public class SetlistBlockSelection : MonoBehaviour {
    public readonly List<SetlistBlock> blocks = new List<SetlistBlock>();
    public ushort selectedRow;
    public ushort visibleTopRow;
    public bool shouldUIBeUpdated;

    public byte visibleRowCount = 5;
    public float blockMargin = 0.06f;
}
