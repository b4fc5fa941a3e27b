/*
 * Runs the song-picking menu opened from the setlist timeline. Each time the Setlist enters
 * block-selection mode it rebuilds a list of song blocks, then each frame moves the highlight
 * between selectable blocks, scrolls the window and lays out a fixed pool of slots, one per
 * visible block. Back returns to timeline selection, while Interact inserts a copy of the chosen
 * block into the timeline at its selected row and packs overlapping blocks so they fit within
 * rowCount.
 */
using System.Collections.Generic;
using FMODUnity;
using Rewired;
using UnityEngine;

[DefaultExecutionOrder(20)]
public class SetlistBlockSelectionUINavigationController : MonoBehaviour {
    public Setlist setlist;
    public SetlistBlockSelection blockSelection;

    public SetlistUISelection selectionPrefab;
    public SetlistUISelection backSelection;

    /// <summary>
    /// True whenever the menu is closed, so the next frame in block-selection mode regenerates the
    /// list and resets scrolling.
    /// </summary>
    protected bool wasBlockSelectionClosed = true;
    protected List<SetlistUISelection> selections;

    [Header("Sound effects")]
    public EventReference menuAcceptEvent;
    public EventReference menuBackEvent;
    public EventReference menuSelectEvent;

    private void Start() {
        selections = new List<SetlistUISelection>();

        // Creates one slot per visible row, which bounds how many blocks can show at once; the
        // prefab is then hidden and kept only as a template.
        for(int row = 0; row < blockSelection.visibleRowCount; row++) {
            GameObject selectionObj = Instantiate(selectionPrefab.gameObject, transform, false);
            SetlistUISelection selection = selectionObj.GetComponent<SetlistUISelection>();

            selection.transform.localPosition = Vector3.zero;
            selection.transform.localScale = Vector3.one;
            selection.transform.localRotation = Quaternion.identity;

            selections.Add(selection);
        }

        selectionPrefab.gameObject.SetActive(false);
        backSelection.gameObject.SetActive(false);
        blockSelection.shouldUIBeUpdated = true;
        wasBlockSelectionClosed = true;
    }

    private void LateUpdate() {
        if(!ReInput.isReady || setlist.mode != SetlistMode.BlockSelection)
            return;

        if(wasBlockSelectionClosed) {
            // Lists unlocked songs not yet in the timeline, keeping songs too long for the free
            // rows but marking them unselectable.
            GenerateSongListBlocks(GetBlockSpaceFreeInTimeline(), false, true, false);

            blockSelection.shouldUIBeUpdated = true;
            blockSelection.selectedRow = 0;
            blockSelection.visibleTopRow = 0;

            for(int selection = 0; selection < selections.Count; selection++)
                selections[selection].ResetTransformAndColors();

            wasBlockSelectionClosed = false;
            backSelection.gameObject.SetActive(true);
        }

        // With an empty list nothing further runs, including the back and Interact handling.
        if(blockSelection.blocks.Count == 0)
            return;

        // The highlight is taken before this frame's input is read, so a move appears on the next
        // frame.
        int selectionIndex = GetSelectionIndexFromRow(blockSelection.selectedRow, blockSelection.visibleTopRow);
        selections[selectionIndex].Selected();

        Player player = ReInput.players.GetPlayer(0);
        bool updateBlocks = false;
        int blockIndex = GetBlockIndexFromRow(blockSelection.selectedRow);

        // Down walks forward past unselectable blocks to the next selectable one, scrolling so
        // each walked block's bottom fits: with 5 visible rows, top row 0 and a block at row 4 of
        // length 2, the top becomes 6 - 5 = 1. Reaching the end with no selectable block changes
        // nothing.
        if(player.GetNegativeButtonDown("Vertical") && blockIndex < blockSelection.blocks.Count - 1) {
            int newBlockIndex = blockIndex;
            ushort newRow = blockSelection.selectedRow;
            ushort newVisibleTopRow = blockSelection.visibleTopRow;

            newBlockIndex++;

            for(; newBlockIndex < blockSelection.blocks.Count; newBlockIndex++) {
                bool isSelectable = blockSelection.blocks[newBlockIndex].type != SetlistBlockType.UnselectableSong;
                newRow = blockSelection.blocks[newBlockIndex].row;
                byte blockLength = blockSelection.blocks[newBlockIndex].length;

                if(newRow + blockLength > newVisibleTopRow + blockSelection.visibleRowCount)
                    newVisibleTopRow = (byte)(newRow + blockLength - blockSelection.visibleRowCount);

                if(isSelectable)
                    break;
            }

            if(newBlockIndex != blockSelection.blocks.Count) {
                blockSelection.selectedRow = newRow;
                blockSelection.visibleTopRow = newVisibleTopRow;
                updateBlocks = true;
            }
        } else if(player.GetButtonDown("Vertical") && blockIndex > 0) {
            int newBlockIndex = blockIndex;
            ushort newRow = blockSelection.selectedRow;
            ushort newVisibleTopRow = blockSelection.visibleTopRow;

            newBlockIndex--;

            for(; newBlockIndex >= 0; newBlockIndex--) {
                bool isRowSelectable = blockSelection.blocks[newBlockIndex].type != SetlistBlockType.UnselectableSong;
                newRow = blockSelection.blocks[newBlockIndex].row;

                if(newRow < newVisibleTopRow)
                    newVisibleTopRow = newRow;

                if(isRowSelectable)
                    break;
            }

            if(newBlockIndex >= 0) {
                blockSelection.selectedRow = newRow;
                blockSelection.visibleTopRow = newVisibleTopRow;
                updateBlocks = true;
            }
        }

        if(updateBlocks || blockSelection.shouldUIBeUpdated) {
            if(updateBlocks)
                RuntimeManager.PlayOneShot(menuSelectEvent);

            // Slot 0 takes the first block whose bottom lies below the top visible row, that is,
            // the first block at least partly in view; later slots take the following blocks in
            // order.
            int firstBlockToDisplayIndex = 0;

            for(; firstBlockToDisplayIndex < blockSelection.blocks.Count; firstBlockToDisplayIndex++) {
                SetlistBlock block = blockSelection.blocks[firstBlockToDisplayIndex];

                if(block.row + block.length > blockSelection.visibleTopRow)
                    break;
            }

            SongDefinition[] definitions = setlist.currentSongList.definitions;

            for(int selection = 0; selection < blockSelection.visibleRowCount; selection++) {
                if(firstBlockToDisplayIndex + selection >= blockSelection.blocks.Count) {
                    selections[selection].gameObject.SetActive(false);
                    continue;
                }

                int blockRow = blockSelection.blocks[firstBlockToDisplayIndex + selection].row - blockSelection.visibleTopRow;
                byte blockLength = blockSelection.blocks[firstBlockToDisplayIndex + selection].length;

                float blockUnitSize = 0.56f;
                float blockMargin = blockSelection.blockMargin;

                int visibleRow = Mathf.Max(0, blockRow);
                // Rows of the block in view: cut at the bottom when it runs past the window,
                // otherwise cut by rows above the top. At relative row -1 with length 3 it shows 3
                // - 1 = 2 rows; at relative row 4 with length 2 in a 5-row window it shows 1.
                int visibleScale = blockRow + blockLength > blockSelection.visibleRowCount ?
                    blockLength - (blockRow + blockLength - blockSelection.visibleRowCount) : blockLength - (visibleRow - blockRow);

                // Margins count only between rows, so the height is 0.56 per row plus blockMargin
                // between them.
                float visibleBlockHeight = blockUnitSize * visibleScale + blockMargin * (visibleScale - 1);
                // Y of the slot's centre with a five-row column centred on zero: half the column
                // height minus the distance from the top to the block's centre. With margin 0.06,
                // a one-row block at row 0 gives 1.52 - (0.56 - 0.28) = 1.24.
                float visibleBlockY =
                    (blockUnitSize * 5 + blockMargin * 4) * 0.5f -
                    (blockUnitSize * (visibleRow + visibleScale) + blockMargin * (visibleRow + visibleScale - 1) -
                    visibleBlockHeight * 0.5f);

                // Blocks starting at or below the bottom of the window get no slot.
                if(blockRow >= blockSelection.visibleRowCount) {
                    selections[selection].gameObject.SetActive(false);
                    continue;
                }

                selections[selection].backgroundProperties.scale = new Vector3(2.5f, visibleBlockHeight, 1);
                selections[selection].selectedBackgroundProperties.scale = new Vector3(2.5f, visibleBlockHeight, 1);
                selections[selection].unselectableBackgroundProperties.scale = new Vector3(2.5f, visibleBlockHeight, 1);
                selections[selection].isSelectable = blockSelection.blocks[firstBlockToDisplayIndex + selection].type != SetlistBlockType.UnselectableSong;
                selections[selection].ResetTransformAndColors();
                selections[selection].gameObject.transform.localPosition = new Vector3(0, visibleBlockY, 0);
                // songIndex indexes the current song list, so titles and descriptions follow that
                // list's order.
                selections[selection].text.text = definitions[blockSelection.blocks[firstBlockToDisplayIndex + selection].songIndex].title;
                selections[selection].descriptionText.text = "<size=50%>" + definitions[blockSelection.blocks[firstBlockToDisplayIndex + selection].songIndex].description + "</size>";
                selections[selection].gameObject.SetActive(true);
            }

            blockSelection.shouldUIBeUpdated = false;
        } else if(player.GetNegativeButtonDown("Horizontal") || player.GetButtonDown("Interact Left")) {
            setlist.shouldUIBeUpdated = true;
            setlist.mode = SetlistMode.TimelineSelection;
            wasBlockSelectionClosed = true;

            for(int selection = 0; selection < blockSelection.visibleRowCount; selection++)
                selections[selection].gameObject.SetActive(false);
        } else if(player.GetButtonDown("Interact")) {
            SetlistBlock block = blockSelection.blocks[blockIndex];

            if(block.type == SetlistBlockType.UnselectableSong)
                return;

            // Inserts a copy of the chosen block at the timeline's selected row and re-sorts the
            // timeline by row, so it may now overlap the blocks after it.
            SetlistBlock newBlock = new SetlistBlock();
            newBlock.row = setlist.rowSelected;
            newBlock.length = block.length;
            newBlock.type = SetlistBlockType.Song;
            newBlock.songIndex = block.songIndex;
            setlist.blocks.Add(newBlock);
            setlist.blocks.Sort((SetlistBlock A, SetlistBlock B) => A.row.CompareTo(B.row));

            int newBlockIndex = -1;
            int referenceIndex = -1;
            int referenceRow = newBlock.row;
            int overlappingBlockCount = 0;
            int overlappingBlockLength = 0;

            // Finds the run of blocks to pack: the block starting at the insertion row becomes the
            // reference, and each later block starting inside the length gathered so far joins it.
            for(int index = 0; index < setlist.blocks.Count; index++) {
                SetlistBlock settledBlock = setlist.blocks[index];

                if(settledBlock.row + settledBlock.length > referenceRow) {
                    if(settledBlock.row == referenceRow) {
                        referenceIndex = newBlockIndex = index;
                        overlappingBlockCount++;
                        overlappingBlockLength += settledBlock.length;
                    } else if(referenceRow + overlappingBlockLength > settledBlock.row) {
                        overlappingBlockCount++;
                        overlappingBlockLength += settledBlock.length;
                    }
                }
            }

            // While the run passes rowCount, its start moves up by the overflow and earlier blocks
            // now reaching past it join. With rowCount 5, block A at row 1 length 2 and a new
            // length 3 block at row 3: overflow 1 gives start 2, A joins, total 5 overflows by 2,
            // start becomes 0.
            while(referenceRow + overlappingBlockLength > setlist.rowCount) {
                referenceRow -= referenceRow + overlappingBlockLength - setlist.rowCount;

                for(int index = referenceIndex - 1; index >= 0; index--) {
                    SetlistBlock settledBlock = setlist.blocks[index];

                    if(settledBlock.row + settledBlock.length > referenceRow) {
                        referenceIndex = index;
                        overlappingBlockCount++;
                        overlappingBlockLength += settledBlock.length;
                    }
                }
            }

            // Places the first block of the run at the final start row and packs the rest end to
            // end; in the example A takes rows 0-1 and the new block rows 2-4.
            SetlistBlock block0 = setlist.blocks[referenceIndex];
            block0.row = (ushort)referenceRow;
            setlist.blocks[referenceIndex] = block0;

            for(int index = referenceIndex + 1; index < referenceIndex + overlappingBlockCount; index++) {
                SetlistBlock settledBlock = setlist.blocks[index];
                SetlistBlock previousBlock = setlist.blocks[index - 1];

                settledBlock.row = (ushort)(previousBlock.row + previousBlock.length);
                setlist.blocks[index] = settledBlock;
            }

            setlist.shouldUIBeUpdated = true;
            setlist.mode = SetlistMode.TimelineSelection;
            // Moves the timeline cursor to the packed row of the block found at the insertion row.
            setlist.rowSelected = (byte)setlist.blocks[newBlockIndex].row;
            wasBlockSelectionClosed = true;

            for(int selection = 0; selection < blockSelection.visibleRowCount; selection++)
                selections[selection].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Rebuilds the menu list in song-list order, giving each song length + 1 rows and stacking
    /// blocks without gaps from row 0. Songs already in the timeline or still locked can be left
    /// out; a song too long for the free rows is dropped or kept as unselectable. With 3 free rows,
    /// a length 2 song takes 3 rows and fits, a length 3 song takes 4 and does not.
    /// </summary>
    public void GenerateSongListBlocks(int BlockSpaceFreeInTimeline, bool ShouldIncludeSongsAlreadyInTimeline, bool ShouldOnlyIncludeStoryUnlockedSongs, bool ShouldOnlyIncludeSongsThatFitTimeline) {
        SongDefinition[] songList = setlist.currentSongList.definitions;

        blockSelection.blocks.Clear();

        byte row = 0;

        for(byte songIndex = 0; songIndex < songList.Length; songIndex++) {
            if(!ShouldIncludeSongsAlreadyInTimeline) {
                bool isSongAlreadyInSetlist = false;

                for(int timelineSong = 0; timelineSong < setlist.blocks.Count; timelineSong++)
                    if(songIndex == setlist.blocks[timelineSong].songIndex) {
                        isSongAlreadyInSetlist = true;
                        break;
                    }

                if(isSongAlreadyInSetlist)
                    continue;
            }

            // Unlock state is looked up in the saved song stats by the same index as the song
            // list.
            if(ShouldOnlyIncludeStoryUnlockedSongs && !FileStorage.progress.songStats[songIndex].isUnlocked)
                continue;

            byte songLength = (byte)(songList[songIndex].length + 1);

            if(ShouldOnlyIncludeSongsThatFitTimeline) {
                if(songLength <= BlockSpaceFreeInTimeline) {
                    blockSelection.blocks.Add(new SetlistBlock {
                        type = SetlistBlockType.Song,
                        row = row,
                        length = songLength,
                        songIndex = songIndex,
                    });

                    row += songLength;
                }
            } else {
                bool doesFit = songLength <= BlockSpaceFreeInTimeline;

                blockSelection.blocks.Add(new SetlistBlock {
                    type = doesFit ? SetlistBlockType.Song : SetlistBlockType.UnselectableSong,
                    row = row,
                    length = songLength,
                    songIndex = songIndex,
                });

                row += songLength;
            }
        }
    }

    /// <summary>
    /// Free rows are rowCount minus the summed lengths of the blocks already in the timeline.
    /// </summary>
    private int GetBlockSpaceFreeInTimeline() {
        int spaceTakenByTimeline = 0;

        for(int block = 0; block < setlist.blocks.Count; block++)
            spaceTakenByTimeline += setlist.blocks[block].length;

        return setlist.rowCount - spaceTakenByTimeline;
    }

    /// <summary>
    /// Returns the first block whose row span contains the row, or 0 when none does.
    /// </summary>
    private int GetBlockIndexFromRow(ushort Row) {
        for(int block = 0; block < blockSelection.blocks.Count; block++) {
            if(Row >= blockSelection.blocks[block].row && Row < blockSelection.blocks[block].row + blockSelection.blocks[block].length)
                return block;
        }

        return 0;
    }

    /// <summary>
    /// Slots hold consecutive blocks starting from the block at the top visible row, so a row's
    /// slot is its block's offset from that start; the scan stops at the first hidden slot and
    /// falls back to 0.
    /// </summary>
    private int GetSelectionIndexFromRow(ushort Row, ushort VisibleTopRow) {
        int blockIndex = GetBlockIndexFromRow(VisibleTopRow);

        for(int selection = 0; selection < selections.Count; selection++) {
            if(!selections[selection].gameObject.activeSelf)
                break;

            int index = selection + blockIndex;

            if(Row >= blockSelection.blocks[index].row && Row < blockSelection.blocks[index].row + blockSelection.blocks[index].length)
                return selection;
        }

        return 0;
    }
}
