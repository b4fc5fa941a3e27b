/*
 * Lays out and animates a setlist menu from the state held in a Setlist. Start builds the
 * background quads from backgroundProperties, a pool of block visuals and a continue block. It
 * also parents the three attachment UIs under chosen backgrounds. LateUpdate slides the menu up
 * while the setlist is active and down while it is inactive. It also eases each attachment UI's
 * background toward its target pose according to the mode. Only when setlist.shouldUIBeUpdated is
 * set does it rebuild the block, empty-row and continue visuals, then clear the flag. Setlist
 * supplies mode, selection, blocks and row count, and this class only reads them apart from
 * resetting that flag.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Order 25 runs this component after scripts with lower order values, such as SetlistUISelection
/// at 21, within each update phase.
/// </summary>
[DefaultExecutionOrder(25)]
public class SetlistUIController : MonoBehaviour
{
    /// <summary>
    /// Must be assigned before Start, which reads rowCount and sets shouldUIBeUpdated on it.
    /// LateUpdate reads its mode, selection and blocks every frame.
    /// </summary>
    public Setlist setlist;

    //==========================================================================
    // Settings
    //==========================================================================
    [Header("Settings")]
    public Material material;

    public TMP_FontAsset font;
    public float fontSize;

    public Color textColor;
    public Color selectedTextColor;

    public Color blockBackgroundColor;
    public Color selectedBlockBackgroundColor;

    /// <summary>
    /// One entry per background. Start creates a parent transform and a quad for each entry, and
    /// LateUpdate re-applies offset, angle, scale and colour every frame, so changes to these
    /// values take effect at runtime.
    /// </summary>
    public UIQuadProperties[] backgroundProperties;

    /// <summary>
    /// Indexed like backgroundProperties. The quad itself carries the scale and colour, while its
    /// parent in the next array carries offset and angle. The attachment UIs reach these parents
    /// through their parentIndex.
    /// </summary>
    private UIQuadMesh[] backgroundMeshes;
    private Transform[] backgroundMeshParentTransforms;

    /// <summary>
    /// Pool of rowCount + 1 visuals reused on every rebuild. Song blocks take the front of the
    /// pool, placeholders for empty rows follow, and any leftovers are hidden.
    /// </summary>
    private SetlistBlockUI[] blockUIs;
    private SetlistBlockUI continueBlockUI;

    /// <summary>
    /// Compared with setlist.columnSelected: column 0 is the column of timeline rows and column 1
    /// is the continue button.
    /// </summary>
    private const byte TimelineColumn = 0;
    const byte ContinueColumn = 1;

    /// <summary>
    /// Runs from 0 when the menu is fully hidden to 1 when it is fully shown. LateUpdate turns it
    /// into the menu's vertical position.
    /// </summary>
    private float menuOpenTime = 0;

    //==========================================================================
    // Contextual UI Objects
    //==========================================================================
    public SetlistAttachmentUI contextUI;

    public SetlistAttachmentUI confirmUI;

    public SetlistAttachmentUI blockSelectionUI;
    /// <summary>
    /// Set during a rebuild to the question for the current prompt mode; it is left unchanged in
    /// other modes.
    /// </summary>
    public TextMeshPro confirmQuestionText;

    //==========================================================================

    private void Start()
    {
        //----------------------------------------------------------------------
        // UIQuadMeshes
        //----------------------------------------------------------------------
        backgroundMeshes = new UIQuadMesh[backgroundProperties.Length];
        // Each background gets its own empty parent under this object. The attachment animation
        // can then move and rotate the parent without touching the quad's scale.
        backgroundMeshParentTransforms = new Transform[backgroundProperties.Length];

        for (int i = 0; i < backgroundMeshes.Length; i++)
        {
            backgroundMeshParentTransforms[i] = new GameObject("Background").transform;
            backgroundMeshParentTransforms[i].SetParent(transform);

            backgroundMeshParentTransforms[i].transform.localPosition = backgroundProperties[i].offset;
            backgroundMeshParentTransforms[i].transform.localEulerAngles = new Vector3(0, 0, backgroundProperties[i].angle);
            backgroundMeshParentTransforms[i].transform.localScale = new Vector3(1, 1, 1);

            // The quad is reset to zero local position and rotation under its parent, so only the
            // parent places it. It keeps just the configured scale.
            backgroundMeshes[i] = new UIQuadMesh(backgroundMeshParentTransforms[i], backgroundProperties[i].color, material);
            backgroundMeshes[i].transform.localPosition = Vector3.zero;
            backgroundMeshes[i].transform.localEulerAngles = Vector3.zero;
            backgroundMeshes[i].transform.localScale = backgroundProperties[i].scale;
        }
        //----------------------------------------------------------------------
        // Blocks
        //----------------------------------------------------------------------
        blockUIs = new SetlistBlockUI[setlist.rowCount + 1];

        for (int i = 0; i < blockUIs.Length; i++)
        {
            // Every block visual is parented straight to this object, so the positions set in
            // LateUpdate are relative to the sliding menu root.
            blockUIs[i] = new SetlistBlockUI(transform, blockBackgroundColor, selectedBlockBackgroundColor, material);

            blockUIs[i].backgroundMesh.transform.localRotation = Quaternion.identity;
            blockUIs[i].selectedMesh.transform.localRotation = Quaternion.identity;

            blockUIs[i].titleTextMeshTransform.localRotation = Quaternion.identity;
            blockUIs[i].titleTextMeshTransform.localScale = new Vector3(1, 1, 1);

            blockUIs[i].descriptionTextMeshTransform.localRotation = Quaternion.identity;
            blockUIs[i].descriptionTextMeshTransform.localScale = new Vector3(1, 1, 1);
        }
        //----------------------------------------------------------------------
        // Continue
        //----------------------------------------------------------------------
        continueBlockUI = new SetlistBlockUI(transform, blockBackgroundColor, selectedBlockBackgroundColor, material);

        continueBlockUI.backgroundMesh.transform.localRotation = Quaternion.identity;
        continueBlockUI.selectedMesh.transform.localRotation = Quaternion.identity;

        continueBlockUI.titleTextMeshTransform.localRotation = Quaternion.identity;
        continueBlockUI.titleTextMeshTransform.localScale = new Vector3(1, 1, 1);

        continueBlockUI.descriptionTextMeshTransform.localRotation = Quaternion.identity;
        continueBlockUI.descriptionTextMeshTransform.localScale = new Vector3(1, 1, 1);

        // Forces the first LateUpdate to run a full layout, because the blocks were just created
        // with no position, text or visibility set.
        setlist.shouldUIBeUpdated = true;

        //----------------------------------------------------------------------
        // Attachment UIs setup
        //----------------------------------------------------------------------
        ObjectAttachment.AttachToObjectAndResetTransform(contextUI.transform, backgroundMeshParentTransforms[contextUI.parentIndex].transform);
        contextUI.transform.gameObject.SetActive(false);

        ObjectAttachment.AttachToObjectAndResetTransform(confirmUI.transform, backgroundMeshParentTransforms[confirmUI.parentIndex].transform);
        confirmUI.transform.gameObject.SetActive(false);

        ObjectAttachment.AttachToObjectAndResetTransform(blockSelectionUI.transform, backgroundMeshParentTransforms[blockSelectionUI.parentIndex].transform);
        blockSelectionUI.transform.gameObject.SetActive(false);
    }

    private void LateUpdate()
    {
        //----------------------------------------------------------------------
        // Check if open or closed
        //----------------------------------------------------------------------
        if (setlist.mode == SetlistMode.Inactive)
        {
            // Closing decays exponentially, with each second of unscaled time multiplying the
            // value by 0.05. At 60 fps each frame scales it by about 0.951, so starting from 1 it
            // falls below 0.05 after about one second and then snaps to 0.
            menuOpenTime *= Mathf.Pow(0.05f, Time.unscaledDeltaTime);

            if (menuOpenTime < 0.05f)
            {
                menuOpenTime = 0;
            }
        }
        else
        {
            // Opening is linear and reaches fully open after one second of unscaled time. Because
            // it uses unscaled time, both directions keep animating even when Time.timeScale is 0.
            menuOpenTime += Time.unscaledDeltaTime;

            if (menuOpenTime >= 1)
            {
                menuOpenTime = 1;
            }
        }

        // The menu sits at y = -96 when closed and y = 0 when open. For example, menuOpenTime 0.5
        // puts it at y = -48.
        transform.localPosition = new Vector3(0, -96 + menuOpenTime * 96, 0);

        //----------------------------------------------------------------------
        // Update Backgrounds
        //----------------------------------------------------------------------
        for (int i = 0; i < backgroundMeshes.Length; i++)
        {
            // Every background parent returns to its base pose here first. The attachment updates
            // below then override that pose while they animate, so this loop must stay before
            // them.
            backgroundMeshParentTransforms[i].transform.localPosition = backgroundProperties[i].offset;
            backgroundMeshParentTransforms[i].transform.localEulerAngles = new Vector3(0, 0, backgroundProperties[i].angle);
            backgroundMeshes[i].transform.localScale = backgroundProperties[i].scale;
            backgroundMeshes[i].SetColor(backgroundProperties[i].color);
        }

        //----------------------------------------------------------------------
        // Check the Contextual UI
        //----------------------------------------------------------------------
        bool updateContextUI = setlist.mode == SetlistMode.BlockSelectedContextualOptions;
        bool updateConfirmUI = setlist.mode == SetlistMode.StartShowPrompt || setlist.mode == SetlistMode.BlockRemovalPrompt;
        bool updateBlockSelectionUI = setlist.mode == SetlistMode.BlockSelection;

        // Animation continues while time is above 0 even after the mode ends, so the background
        // eases back to its base pose. time moves by speed per second and is clamped to 0..1, so a
        // speed of 4 completes in 0.25 seconds.
        if (updateContextUI || contextUI.time > 0)
        {
            contextUI.time += (updateContextUI ? contextUI.speed : -contextUI.speed) * Time.unscaledDeltaTime;
            contextUI.time = Mathf.Clamp(contextUI.time, 0, 1);

            UpdateBackgroundAndAttachmentUITransforms(contextUI);
        }

        if (updateConfirmUI || confirmUI.time > 0)
        {
            confirmUI.time += (updateConfirmUI ? confirmUI.speed : -confirmUI.speed) * Time.unscaledDeltaTime;
            confirmUI.time = Mathf.Clamp(confirmUI.time, 0, 1);

            UpdateBackgroundAndAttachmentUITransforms(confirmUI);
        }

        if (updateBlockSelectionUI || blockSelectionUI.time > 0)
        {
            blockSelectionUI.time += (updateBlockSelectionUI ? blockSelectionUI.speed : -blockSelectionUI.speed) * Time.unscaledDeltaTime;
            blockSelectionUI.time = Mathf.Clamp(blockSelectionUI.time, 0, 1);

            UpdateBackgroundAndAttachmentUITransforms(blockSelectionUI);
        }

        // Visibility follows the mode at once rather than the animation, so the UI object hides as
        // soon as its mode ends while its background is still easing back.
        if (contextUI.transform.gameObject.activeSelf != updateContextUI)
        {
            contextUI.transform.gameObject.SetActive(updateContextUI);
        }

        if (confirmUI.transform.gameObject.activeSelf != updateConfirmUI)
        {
            confirmUI.transform.gameObject.SetActive(updateConfirmUI);
        }

        if (blockSelectionUI.transform.gameObject.activeSelf != updateBlockSelectionUI)
        {
            blockSelectionUI.transform.gameObject.SetActive(updateBlockSelectionUI);
        }

        //----------------------------------------------------------------------
        // Update the UI
        //----------------------------------------------------------------------
        if (setlist.shouldUIBeUpdated)
        {
            //------------------------------------------------------------------
            // Do song block ones first
            //------------------------------------------------------------------
            SongDefinition[] songs = setlist.currentSongList.definitions;
            int blockCount = setlist.blocks.Count;
            int j = 0;

            Debug.Log(blockCount);

            // Block j is drawn with blockUIs[j], so song blocks fill the front of the pool in list
            // order. This needs blocks.Count to be at most rowCount + 1.
            for (j = 0; j < blockCount; j++)
            {
                ushort blockRow = setlist.blocks[j].row;
                byte blockLength = setlist.blocks[j].length;

                //--------------------------------------------------------------
                // Position
                //--------------------------------------------------------------
                float rowSize = 0.56f;
                float rowSpacing = 0.06f;

                float height = rowSize * blockLength + rowSpacing * (blockLength - 1);
                // middle is the half column height minus the distance from the top to the block's
                // bottom edge, plus half the block's height. For row 1 and length 2: height =
                // 1.18, the bottom edge is 0.56*3 + 0.06*2 = 1.8 down, and middle = 1.52 - (1.8 -
                // 0.59) = 0.31.
                float middle = (rowSize * 5 + rowSpacing * 4) * 0.5f - (rowSize * (blockRow + blockLength) + rowSpacing * (blockRow + blockLength - 1) - height * 0.5f);

                // In reposition mode, the block whose first row is selected shifts z by -0.125 and
                // every other block by +0.075. The selected block then sits in front of the others
                // on that axis.
                float repositionOffset = setlist.mode == SetlistMode.BlockReposition ? (setlist.rowSelected != blockRow ? 0.075f : -0.125f) : 0;

                blockUIs[j].backgroundMesh.transform.localPosition = new Vector3(-1.25f, middle, -0.025f + repositionOffset);
                blockUIs[j].backgroundMesh.transform.localScale = new Vector3(2.5f, height, 1);

                // The normal and highlighted quads overlap exactly, and the selection test picks
                // which one renders. A multi-row block counts as selected only when rowSelected
                // equals its first row.
                blockUIs[j].backgroundMesh.renderer.enabled = !(setlist.rowSelected == blockRow && setlist.columnSelected == TimelineColumn);

                blockUIs[j].selectedMesh.transform.localPosition = new Vector3(-1.25f, middle, -0.025f + repositionOffset);
                blockUIs[j].selectedMesh.transform.localScale = new Vector3(2.5f, height, 1);

                blockUIs[j].selectedMesh.renderer.enabled = setlist.rowSelected == blockRow && setlist.columnSelected == TimelineColumn;

                //--------------------------------------------------------------
                // Text
                //--------------------------------------------------------------
                blockUIs[j].titleTextMeshTransform.anchoredPosition3D = new Vector3(-1.25f, middle + 0.0625f, -0.125f + repositionOffset);
                blockUIs[j].titleTextMeshTransform.sizeDelta = new Vector3(2, 0.25f, 1);
                blockUIs[j].titleTextMesh.alignment = TextAlignmentOptions.MidlineLeft;
                // The song definition supplies the title. Text, font, size and colour are written
                // on every rebuild because the same pool entry may have held a placeholder or
                // another song before.
                blockUIs[j].titleTextMesh.text = songs[setlist.blocks[j].songIndex].title;
                blockUIs[j].titleTextMesh.font = font;
                blockUIs[j].titleTextMesh.fontSize = fontSize;
                blockUIs[j].titleTextMesh.color = (setlist.rowSelected == blockRow && setlist.columnSelected == TimelineColumn) ? selectedTextColor : textColor;

                blockUIs[j].descriptionTextMeshTransform.anchoredPosition3D = new Vector3(-1.25f, middle - 0.1625f, -0.095f + repositionOffset);
                blockUIs[j].descriptionTextMeshTransform.sizeDelta = new Vector3(2, 0.25f, 1);
                blockUIs[j].descriptionTextMesh.alignment = TextAlignmentOptions.TopLeft;
                // The rich-text size tag renders the description at half of fontSize.
                blockUIs[j].descriptionTextMesh.text = "<size=50%>" + songs[setlist.blocks[j].songIndex].description + "</size>";
                blockUIs[j].descriptionTextMesh.font = font;
                blockUIs[j].descriptionTextMesh.fontSize = fontSize;
                blockUIs[j].descriptionTextMesh.color = (setlist.rowSelected == blockRow && setlist.columnSelected == TimelineColumn) ? selectedTextColor : textColor;
            }
            //------------------------------------------------------------------
            // Do empty ones
            //------------------------------------------------------------------
            j = blockCount;

            // A row gets a "+" placeholder only when no block's range [row, row + length) contains
            // it. For example, a block at row 1 with length 2 covers rows 1 and 2, leaving rows 0,
            // 3 and 4 empty when rowCount is 5.
            for (int i = 0; i < setlist.rowCount; i++)
            {
                bool shouldCreateAnElementForThis = true;

                for (int k = 0; k < setlist.blocks.Count; k++)
                {
                    if (i >= setlist.blocks[k].row && i < setlist.blocks[k].row + setlist.blocks[k].length)
                    {
                        shouldCreateAnElementForThis = false;
                        break;
                    }
                }

                if (shouldCreateAnElementForThis)
                {
                    //----------------------------------------------------------
                    // Position
                    //----------------------------------------------------------
                    float rowSize = 0.56f;
                    float rowSpacing = 0.06f;

                    float height = rowSize;
                    // This is the block formula with length 1 at row i. For i = 0: middle = 1.52 -
                    // (0.56 - 0.28) = 1.24.
                    float middle = (rowSize * 5 + rowSpacing * 4) * 0.5f - (rowSize * (i + 1) + rowSpacing * (i) - height * 0.5f);

                    float repositionOffset = setlist.mode == SetlistMode.BlockReposition ? (setlist.rowSelected != i ? 0.075f : -0.125f) : 0;

                    blockUIs[j].backgroundMesh.transform.localPosition = new Vector3(-1.25f, middle, -0.025f + repositionOffset);
                    blockUIs[j].backgroundMesh.transform.localScale = new Vector3(2.5f, height, 1);

                    blockUIs[j].backgroundMesh.renderer.enabled = !(setlist.rowSelected == i && setlist.columnSelected == TimelineColumn);

                    blockUIs[j].selectedMesh.transform.localPosition = new Vector3(-1.25f, middle, -0.025f + repositionOffset);
                    blockUIs[j].selectedMesh.transform.localScale = new Vector3(2.5f, height, 1);

                    blockUIs[j].selectedMesh.renderer.enabled = setlist.rowSelected == i && setlist.columnSelected == TimelineColumn;

                    //----------------------------------------------------------
                    // Text
                    //----------------------------------------------------------
                    blockUIs[j].titleTextMeshTransform.anchoredPosition3D = new Vector3(-1.25f, middle, -0.125f + repositionOffset);
                    blockUIs[j].titleTextMeshTransform.sizeDelta = new Vector3(2, 0.25f, 1);
                    blockUIs[j].titleTextMesh.alignment = TextAlignmentOptions.Midline;
                    blockUIs[j].titleTextMesh.text = "+";
                    blockUIs[j].titleTextMesh.font = font;
                    blockUIs[j].titleTextMesh.fontSize = fontSize;
                    blockUIs[j].titleTextMesh.color = (setlist.rowSelected == i && setlist.columnSelected == TimelineColumn) ? selectedTextColor : textColor;

                    // The description is cleared so text left from a song block that previously
                    // used this pool entry does not show under the "+".
                    blockUIs[j].descriptionTextMesh.text = "";
                    j++;
                }
            }
            //------------------------------------------------------------------
            // Disable all unused ones
            //------------------------------------------------------------------
            while (j < blockUIs.Length)
            {
                blockUIs[j].selectedMesh.renderer.enabled = false;
                blockUIs[j].backgroundMesh.renderer.enabled = false;
                blockUIs[j].titleTextMesh.text = "";
                blockUIs[j].descriptionTextMesh.text = "";
                j++;
            }
            //------------------------------------------------------------------
            // Continue Button
            //------------------------------------------------------------------
            byte totalLength = 0;

            for (int i = 0; i < setlist.blocks.Count; i++)
            {
                totalLength += setlist.blocks[i].length;
            }

            // The continue button uses taller 0.84 rows and is centred on row floor(rowCount / 2).
            // With rowCount 5 that row is 2, and middle = 2.22 - (2.52 + 0.12 - 0.42) = 0, the
            // vertical centre of the menu.
            int secondRow = Mathf.FloorToInt(setlist.rowCount / 2f);

            float _rowSize = 0.84f;
            float _rowSpacing = 0.06f;

            float _height = _rowSize;
            float _middle = (_rowSize * 5 + _rowSpacing * 4) * 0.5f - (_rowSize * (secondRow + 1) + _rowSpacing * (secondRow) - _height * 0.5f);

            continueBlockUI.backgroundMesh.transform.localPosition = new Vector3(1.5f, _middle, -0.025f);
            continueBlockUI.backgroundMesh.transform.localScale = new Vector3(2.25f, _height, 1);

            // Until the blocks cover at least rowCount rows, both quads stay off and the title is
            // empty, so the button is invisible. Once they do, selecting column 1 swaps the normal
            // quad for the highlighted one.
            continueBlockUI.backgroundMesh.renderer.enabled = !(setlist.columnSelected == ContinueColumn || totalLength < setlist.rowCount);

            continueBlockUI.selectedMesh.transform.localPosition = new Vector3(1.5f, _middle, -0.025f);
            continueBlockUI.selectedMesh.transform.localScale = new Vector3(2.25f, _height, 1);

            continueBlockUI.selectedMesh.renderer.enabled = setlist.columnSelected == ContinueColumn && (totalLength < setlist.rowCount ? false : true);

            continueBlockUI.titleTextMeshTransform.anchoredPosition3D = new Vector3(1.5f, _middle, -0.125f);
            continueBlockUI.titleTextMeshTransform.sizeDelta = new Vector3(1.75f, 0.25f, 1);
            continueBlockUI.titleTextMesh.alignment = TextAlignmentOptions.Midline;
            continueBlockUI.titleTextMesh.text = totalLength >= setlist.rowCount ? "Start <size=80%>the</size> show" : "";
            continueBlockUI.titleTextMesh.font = font;
            continueBlockUI.titleTextMesh.fontSize = fontSize;
            continueBlockUI.titleTextMesh.color = (setlist.columnSelected == ContinueColumn && totalLength >= setlist.rowCount) ? selectedTextColor : textColor;

            continueBlockUI.descriptionTextMesh.text = "";

            //------------------------------------------------------------------
            // Confirm
            //------------------------------------------------------------------
            if (setlist.mode == SetlistMode.BlockRemovalPrompt)
            {
                confirmQuestionText.text = "Remove?";
            }
            else if (setlist.mode == SetlistMode.StartShowPrompt)
            {
                confirmQuestionText.text = "Start?";
            }

            setlist.shouldUIBeUpdated = false;
        }
    }

    /// <summary>
    /// Interpolates the chosen background parent from its configured offset and angle toward the
    /// attachment's target pose by AttachmentUI.time. At time 0.5 the parent sits halfway. The
    /// attachment itself only gets its fixed local offset under that parent and is not otherwise
    /// animated.
    /// </summary>
    private void UpdateBackgroundAndAttachmentUITransforms(SetlistAttachmentUI AttachmentUI)
    {
        Vector3 backgroundOffset = Vector3.Lerp(backgroundProperties[AttachmentUI.parentIndex].offset, AttachmentUI.parentNewOffset, AttachmentUI.time);
        Vector3 backgroundAngle = new Vector3(0, 0, Mathf.Lerp(backgroundProperties[AttachmentUI.parentIndex].angle, AttachmentUI.parentNewAngle, AttachmentUI.time));

        backgroundMeshParentTransforms[AttachmentUI.parentIndex].transform.localPosition = backgroundOffset;
        backgroundMeshParentTransforms[AttachmentUI.parentIndex].transform.localEulerAngles = backgroundAngle;

        AttachmentUI.transform.localPosition = AttachmentUI.offset;
    }
}
