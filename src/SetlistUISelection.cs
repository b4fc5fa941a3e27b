/*
 * Drives a selectable menu item built on UISelectionBase. Start adds a background quad as the
 * item's first child. Each Update eases that quad's offset, scale and rotation with SmoothDamp
 * toward the selected pose, or toward the normal or unselectable pose. Colours change only on
 * transitions: Selected switches text and background to the selected colours, and Update switches
 * them back once selected turns false, with wasSelected making that happen once. ToggleFourByThree
 * plays an Animator state each time its useFourByThree flag changes.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Order 21 runs this before SetlistUIController, which uses order 25.
/// </summary>
[DefaultExecutionOrder(21)]
public class SetlistUISelection : UISelectionBase
{
    //==========================================================================
    // Serialized Objects
    //==========================================================================
    public TextMeshPro text;
    public TextMeshPro descriptionText;

    public Material backgroundMaterial;

    public UIQuadProperties backgroundProperties;

    public UIQuadProperties selectedBackgroundProperties;

    public UIQuadProperties unselectableBackgroundProperties;

    public Color textColor;

    public Color selectedTextColor;

    public Color unselectableTextColor;

    //==========================================================================
    // Main Variables
    //==========================================================================
    public bool isSelectable = true;

    /// <summary>
    /// Starts true so the first Update after Start applies the resting colours once when the item
    /// is not selected.
    /// </summary>
    protected bool wasSelected = true;

    //==========================================================================
    // Rendering & Animation
    //==========================================================================
    protected UIQuadMesh backgroundMesh;

    /// <summary>
    /// SmoothDamp velocities carried from frame to frame, one for each animated channel of the
    /// background.
    /// </summary>
    protected Vector3 backgroundOffsetVelocity;

    protected Vector3 backgroundScaleVelocity;

    protected float backgroundRotationVelocity;

    //==========================================================================
    // Methods
    //==========================================================================
    protected override void Start()
    {
        base.Start();

        backgroundMesh = new UIQuadMesh(transform, backgroundProperties.color, backgroundMaterial);
        // Reparenting with worldPositionStays false makes the local pose set next relative to this
        // item.
        backgroundMesh.transform.SetParent(transform, false);
        backgroundMesh.transform.localPosition = backgroundProperties.offset;
        backgroundMesh.transform.localScale = backgroundProperties.scale;
        backgroundMesh.transform.localEulerAngles = new Vector3(0, 0, backgroundProperties.angle);

        // Moves the background ahead of the item's other children in hierarchy order.
        backgroundMesh.transform.SetAsFirstSibling();
    }

    protected override void Update()
    {
        // An unselectable item rests with its own pose and colour, but it still eases to the
        // selected pose whenever selected is true.
        UIQuadProperties properties = isSelectable ? backgroundProperties : unselectableBackgroundProperties;

        // Runs only on the frame after deselection and clears wasSelected, so colours are not
        // rewritten every frame. descriptionText is optional.
        if (!selected && wasSelected)
        {
            text.color = textColor;

            if (descriptionText)
            {
                descriptionText.color = textColor;
            }

            backgroundMesh.SetColor(properties.color);
            wasSelected = false;
        }

        // selectSpeed is used as SmoothDamp's smooth time, roughly the seconds taken to reach the
        // target.
        backgroundMesh.transform.localPosition = Vector3.SmoothDamp(backgroundMesh.transform.localPosition, selected ? selectedBackgroundProperties.offset : properties.offset, ref backgroundOffsetVelocity, selectSpeed);

        backgroundMesh.transform.localScale = Vector3.SmoothDamp(backgroundMesh.transform.localScale, selected ? selectedBackgroundProperties.scale : properties.scale, ref backgroundScaleVelocity, selectSpeed);

        // SmoothDampAngle takes the shorter way round, so a move from 350 to 10 degrees turns 20
        // degrees, not 340.
        backgroundMesh.transform.localEulerAngles = new Vector3(0, 0, Mathf.SmoothDampAngle(backgroundMesh.transform.localEulerAngles.z, selected ? selectedBackgroundProperties.angle : properties.angle, ref backgroundRotationVelocity, selectSpeed));

        //------------------------------------------------------------------
        // Base
        //------------------------------------------------------------------
        base.Update();
    }

    public override void Selected()
    {
        // Unselectable items ignore selection completely: colours stay the same and base.Selected
        // is not called.
        if (!isSelectable)
        {
            return;
        }

        wasSelected = true;

        // Colours switch only when the item is not already selected, and that is checked before
        // base.Selected runs.
        if (!selected)
        {
            text.color = selectedTextColor;

            if (descriptionText)
            {
                descriptionText.color = selectedTextColor;
            }

            backgroundMesh.SetColor(selectedBackgroundProperties.color);
        }

        base.Selected();
    }

    /// <summary>
    /// Jumps straight to the resting pose and colours without animating, and restores this object's
    /// scale to defaultSize. The SmoothDamp velocities are left as they are.
    /// </summary>
    public void ResetTransformAndColors()
    {
        UIQuadProperties properties = isSelectable ? backgroundProperties : unselectableBackgroundProperties;

        transform.localScale = defaultSize;

        backgroundMesh.transform.localPosition = properties.offset;
        backgroundMesh.transform.localScale = properties.scale;
        backgroundMesh.transform.localRotation = Quaternion.identity;

        text.color = textColor;

        if (descriptionText)
        {
            descriptionText.color = textColor;
        }

        backgroundMesh.SetColor(properties.color);
    }
}

public class ToggleFourByThree : MonoBehaviour
{
    public bool useFourByThree = true;

    private bool usingFourByThree = true;

    private Animator animator;

    private void Start()
    {
        // The Animator must sit on the same GameObject.
        animator = GetComponent<Animator>();

        // When the flag starts off, the "4x3NotUse" state plays at once. usingFourByThree is still
        // true, so the first Update also plays "4x3TransitionOut".
        if (!useFourByThree)
        {
            animator.Play("4x3NotUse");
        }
    }

    /// <summary>
    /// Compares the requested flag with the last state played and plays a transition only when they
    /// differ, so each animation starts once per change.
    /// </summary>
    private void Update()
    {
        if (useFourByThree)
        {
            if (!usingFourByThree)
            {
                usingFourByThree = true;
                animator.Play("4x3TransitionIn");
            }
        }
        else
        {
            if (usingFourByThree)
            {
                usingFourByThree = false;
                animator.Play("4x3TransitionOut");
            }
        }
    }
}
