/*
 * Moves the picked timeline block up or down one row per press while the setlist is in reposition
 * mode. If the move reaches the neighbouring block, the two trade places in rows and in list
 * position, keeping the list ordered by row; otherwise the block just shifts. Each move updates
 * the shared Setlist, requests a redraw and plays a sound; Interact returns to timeline selection
 * and clears the pick.
 */
using FMODUnity;
using Rewired;
using UnityEngine;

public class SetlistBlockRepositionController : MonoBehaviour {
    public Setlist setlist;

    [Header("Sound effects")]
    public EventReference menuAcceptEvent;
    public EventReference menuSelectEvent;

    private void Start() { }

    private void Update() {
        // Input waits while a redraw is pending.
        if(!ReInput.isReady || setlist.shouldUIBeUpdated || setlist.mode != SetlistMode.BlockReposition)
            return;

        Player player = ReInput.players.GetPlayer(0);
        int rowSelected = setlist.rowSelected;

        // Down raises the row only while the block's bottom stays inside rowCount: with rowCount
        // 5, a length 2 block at row 2 may move to row 3. Expects blockSelectedForUse to index a
        // block whose row equals rowSelected.
        if(player.GetNegativeButtonDown("Vertical") && rowSelected + setlist.blocks[setlist.blockSelectedForUse].length < setlist.rowCount)
            rowSelected++;
        else if(player.GetButtonDown("Vertical") && rowSelected - 1 >= 0)
            rowSelected--;

        if(rowSelected != setlist.rowSelected) {
            int blockIndexToTakeTheSelectedBlockRow = -1;

            if(rowSelected > setlist.rowSelected && setlist.blockSelectedForUse + 1 < setlist.blocks.Count) {
                int nextBlockIndex = setlist.blockSelectedForUse + 1;

                // The next block is reached when it starts at or before the selected block's
                // bottom.
                if(setlist.blocks[nextBlockIndex].row <= setlist.blocks[setlist.blockSelectedForUse].row + setlist.blocks[setlist.blockSelectedForUse].length)
                    blockIndexToTakeTheSelectedBlockRow = nextBlockIndex;
            } else if(rowSelected < setlist.rowSelected && setlist.blockSelectedForUse - 1 >= 0) {
                int previousBlockIndex = setlist.blockSelectedForUse - 1;

                if(setlist.blocks[setlist.blockSelectedForUse].row <= setlist.blocks[previousBlockIndex].row + setlist.blocks[previousBlockIndex].length)
                    blockIndexToTakeTheSelectedBlockRow = previousBlockIndex;
            }

            if(blockIndexToTakeTheSelectedBlockRow == -1) {
                SetlistBlock block = setlist.blocks[setlist.blockSelectedForUse];
                block.row = (byte)rowSelected;
                setlist.blocks[setlist.blockSelectedForUse] = block;
                setlist.rowSelected = (byte)rowSelected;
            } else {
                SetlistBlock selectedBlock = setlist.blocks[setlist.blockSelectedForUse];
                SetlistBlock otherBlock = setlist.blocks[blockIndexToTakeTheSelectedBlockRow];

                // Example moving down: selected at row 1 length 2 and next at row 3 length 1 give
                // the next block row 1 and the selected row 2; the list entries then swap and the
                // pick follows the block to its new index.
                if(selectedBlock.row < otherBlock.row) {
                    otherBlock.row = setlist.blocks[setlist.blockSelectedForUse].row;
                    selectedBlock.row = (ushort)(otherBlock.row + otherBlock.length);
                } else {
                    selectedBlock.row = setlist.blocks[blockIndexToTakeTheSelectedBlockRow].row;
                    otherBlock.row = (ushort)(selectedBlock.row + selectedBlock.length);
                }

                setlist.blocks[setlist.blockSelectedForUse] = otherBlock;
                setlist.blocks[blockIndexToTakeTheSelectedBlockRow] = selectedBlock;
                setlist.rowSelected = (byte)setlist.blocks[blockIndexToTakeTheSelectedBlockRow].row;
                setlist.blockSelectedForUse = (sbyte)blockIndexToTakeTheSelectedBlockRow;
            }

            setlist.shouldUIBeUpdated = true;
            RuntimeManager.PlayOneShot(menuSelectEvent);
        } else if(player.GetButtonDown("Interact")) {
            setlist.mode = SetlistMode.TimelineSelection;
            setlist.shouldUIBeUpdated = true;
            setlist.blockSelectedForUse = -1;
            RuntimeManager.PlayOneShot(menuAcceptEvent);
        }
    }
}
