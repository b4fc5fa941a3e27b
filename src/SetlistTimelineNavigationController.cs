/*
 * Reads player 0 input on the setlist timeline. Up and down move the row, and a second column (1)
 * is reachable only when the blocks' lengths cover all rows. In column 0 the selection snaps over
 * blocks, and Interact switches the setlist mode. Input is taken only when Rewired is ready, the
 * mode is TimelineSelection and no UI refresh is pending. Every change sets shouldUIBeUpdated,
 * which also blocks input until the UI clears it.
 */
using UnityEngine;
using Rewired;
using FMODUnity;

public class SetlistTimelineNavigationController : MonoBehaviour
{
    //Setup
    public Setlist setlist;

    [Header("Sound effects")]
    public EventReference menuAcceptEvent;
    public EventReference menuBackEvent;
    public EventReference menuSelectEvent;

    // Update is called once per frame
    void Update()
    {
        bool safe = ReInput.isReady && !setlist.shouldUIBeUpdated && setlist.mode == SetlistMode.TimelineSelection;
        if (safe)
        {
            Player player = ReInput.players.GetPlayer(0);
            // The move is worked out on copies so it can be compared with the current selection
            // afterwards.
            int theoreticalRow = setlist.rowSelected;
            int theoreticalColumn = setlist.columnSelected;

            // Negative Vertical moves to the next row and positive to the previous, keeping the
            // row within 0 to rowCount − 1.
            if (player.GetNegativeButtonDown("Vertical") && theoreticalRow + 1 < setlist.rowCount)
            {
                theoreticalRow++;
            }
            else if (player.GetButtonDown("Vertical") && theoreticalRow - 1 >= 0)
            {
                theoreticalRow--;
            }

            //End caps
            byte totalLengths = 0;
            for (int i = 0; i < setlist.blocks.Count; i++)
            {
                totalLengths += setlist.blocks[i].length;
            }
            // The column can change only when the lengths total at least rowCount and the row did
            // not move this frame; it is clamped to 0 or 1.
            if (totalLengths >= setlist.rowCount && theoreticalRow == setlist.rowSelected)
            {
                if (player.GetButtonDown("Horizontal"))
                {
                    theoreticalColumn++;
                }
                else if (player.GetNegativeButtonDown("Horizontal"))
                {
                    theoreticalColumn--;
                }
                theoreticalColumn = Mathf.Clamp(theoreticalColumn, 0, 1);
            }

            //Skip over Block Gaps when selecting.
            int indexOfSelectedBlock = -1;
            if (theoreticalColumn == 0)
            {
                // Finds the first block whose rows cover the target row.
                for (int i = 0; i < setlist.blocks.Count; i++)
                {
                    if (theoreticalRow >= setlist.blocks[i].row && theoreticalRow < setlist.blocks[i].row + setlist.blocks[i].length)
                    {
                        indexOfSelectedBlock = i;
                        break;
                    }
                }
                if (indexOfSelectedBlock >= 0)
                {
                    // Moving up into a block lands on its first row: a block at row 2 with length
                    // 3 covers rows 2–4, so moving up from 5 to 4 selects 2.
                    if (theoreticalRow < setlist.rowSelected)
                    {
                        theoreticalRow = setlist.blocks[indexOfSelectedBlock].row;
                    }
                    else if (theoreticalRow >= setlist.rowSelected && theoreticalRow > setlist.blocks[indexOfSelectedBlock].row)
                    {
                        if (setlist.blocks[indexOfSelectedBlock].row + setlist.blocks[indexOfSelectedBlock].length < setlist.rowCount)
                        {
                            theoreticalRow = setlist.blocks[indexOfSelectedBlock].row + setlist.blocks[indexOfSelectedBlock].length;
                        }
                        else
                        {
                            theoreticalRow = setlist.blocks[indexOfSelectedBlock].row;
                        }
                    }
                }
            }

            // A selection change is applied with a sound and the method returns, so Interact is
            // not handled in the same frame.
            if (setlist.rowSelected != theoreticalRow || setlist.columnSelected != theoreticalColumn)
            {
                setlist.shouldUIBeUpdated = true;
                setlist.rowSelected = (byte)theoreticalRow;
                setlist.columnSelected = (byte)theoreticalColumn;
                RuntimeManager.PlayOneShot(menuSelectEvent);
                return;
            }

            // In column 0, a row inside a block opens that block's options and records its index,
            // and an empty row opens block selection. Column 1 opens the start-show prompt.
            if (player.GetButtonDown("Interact"))
            {
                if (theoreticalColumn == 0)
                {
                    if (indexOfSelectedBlock >= 0)
                    {
                        setlist.mode = SetlistMode.BlockSelectedContextualOptions;
                        setlist.blockSelectedForUse = (sbyte)indexOfSelectedBlock;
                    }
                    else
                    {
                        setlist.mode = SetlistMode.BlockSelection;
                    }
                }
                else
                {
                    setlist.mode = SetlistMode.StartShowPrompt;
                }
                setlist.shouldUIBeUpdated = true;
                RuntimeManager.PlayOneShot(menuAcceptEvent);
            }
        }
    }
}
