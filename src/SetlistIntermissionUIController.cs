/*
 * Shows the intermission's event options as cards on a fanned arc. Start creates one card per
 * intermission column. LateUpdate does work only while the intermission's shouldUIBeUpdated flag
 * is set. It lays out and colours the cards, marks the selected one, and slides them in or out. It
 * keeps the flag set until the slide settles. Cards beyond the number of offered events are
 * hidden. SetlistIntermissionEventOptionUI builds the objects of one card.
 */
using UnityEngine;
using TMPro;

public class SetlistIntermissionUIController : MonoBehaviour
{
    //Setup
    public SetlistIntermission intermission;

    [Header("Settings")]
    public Material material;
    public TMP_FontAsset font;
    public float fontSize;
    public Color textColor;
    public Color selectedTextColor;
    public Color blockBackgroundColor;
    public Color selectedBlockBackgroundColor;
    /// <summary>
    /// Indexed by the integer value of each event option, so it needs an entry for every value that
    /// can be offered.
    /// </summary>
    public TitleAndDescription[] eventTypeStrings;

    //Functionality
    private float animationTime = 0.25f;
    private SetlistIntermissionEventOptionUI[] eventOptionUIs;

    // Start is called before the first frame update
    void Start()
    {
        // Cards are created once; their count follows columnCount at start and is never changed.
        eventOptionUIs = new SetlistIntermissionEventOptionUI[intermission.columnCount];
        for (int i = 0; i < eventOptionUIs.Length; i++)
        {
            eventOptionUIs[i] = new SetlistIntermissionEventOptionUI(transform, blockBackgroundColor, selectedBlockBackgroundColor, material);
            // Both quads share one position and scale; LateUpdate shows exactly one of them per
            // displayed card.
            eventOptionUIs[i].backgroundMesh.transform.localPosition = new Vector3(0f, 0f, 0.4f);
            eventOptionUIs[i].backgroundMesh.transform.localScale = new Vector3(3.75f, 1.12f, 1f);
            eventOptionUIs[i].selectedMesh.transform.localPosition = new Vector3(0f, 0f, 0.4f);
            eventOptionUIs[i].selectedMesh.transform.localScale = new Vector3(3.75f, 1.12f, 1f);
            eventOptionUIs[i].titleTextMeshTransform.localPosition = new Vector3(0f, 0f, -0.05f);
            eventOptionUIs[i].titleTextMeshTransform.localRotation = Quaternion.identity;
            eventOptionUIs[i].titleTextMeshTransform.localScale = new Vector3(1f, 1f, 1f);
            eventOptionUIs[i].titleTextMeshTransform.sizeDelta = new Vector3(3f, 0.5f);
            eventOptionUIs[i].titleTextMesh.font = font;
            eventOptionUIs[i].titleTextMesh.fontSize = fontSize;
            eventOptionUIs[i].descriptionTextMeshTransform.localPosition = new Vector3(0f, -0.45f, 0f);
            eventOptionUIs[i].descriptionTextMeshTransform.localRotation = Quaternion.identity;
            eventOptionUIs[i].descriptionTextMeshTransform.localScale = new Vector3(1f, 1f, 1f);
            eventOptionUIs[i].descriptionTextMeshTransform.sizeDelta = new Vector3(3f, 0.5f);
            eventOptionUIs[i].descriptionTextMesh.font = font;
            eventOptionUIs[i].descriptionTextMesh.fontSize = fontSize;
        }

        //Ask class to refresh next late update
        intermission.shouldUIBeUpdated = true;
    }

    void LateUpdate()
    {
        // Nothing is laid out unless the intermission has asked for a refresh.
        if (!intermission.shouldUIBeUpdated)
            return;

        // Only as many events as there are cards can be shown.
        int displayedEvents = Mathf.Min(intermission.eventOptions.Count, eventOptionUIs.Length);

        bool shouldUIBeUpdated = false;

        if (intermission.isPlayingEvent)
        {
            // While an event plays, cards slide out at 2.5 per unscaled second, taking 0.4 s from
            // fully shown. At 0 none are displayed, so the second loop hides them all and
            // refreshing stops.
            animationTime -= Time.unscaledDeltaTime * 2.5f;
            if (animationTime <= 0f)
            {
                animationTime = 0f;

                displayedEvents = 0;
            }
            else
            {
                shouldUIBeUpdated = true;
            }
        }
        else
        {
            // Otherwise cards slide in, clamping at 1; refreshes are requested only until then.
            animationTime += Time.unscaledDeltaTime * 2.5f;
            if (animationTime >= 1f)
            {
                animationTime = 1f;
            }
            else
            {
                shouldUIBeUpdated = true;
            }
        }

        // The index is shared by both loops, so hiding starts right after the last displayed card.
        int i = 0;
        //For displayed event options
        float centerPosition = (displayedEvents - 1) / 2f;
        // With centerPosition, 3 cards get v = −1, 0, 1 and 4 cards get v = −1.5, −0.5, 0.5, 1.5.
        for (; i < displayedEvents; i++)
        {
            eventOptionUIs[i].backgroundMesh.renderer.enabled = intermission.columnSelected != i;
            eventOptionUIs[i].selectedMesh.renderer.enabled = intermission.columnSelected == i;

            int eventNumber = (int)intermission.eventOptions[i];
            Color textColor = intermission.columnSelected == i ? selectedTextColor : this.textColor;

            eventOptionUIs[i].titleTextMesh.color = textColor;
            eventOptionUIs[i].titleTextMesh.text = eventTypeStrings[eventNumber].title;
            eventOptionUIs[i].descriptionTextMesh.color = textColor;
            eventOptionUIs[i].descriptionTextMesh.text = string.Format("<size=50%>{0}</size>", eventTypeStrings[eventNumber].description);

            // Each step from the centre is 8 degrees on a circle of radius 0.5. For v = −1, x =
            // −8° and pos ≈ (−0.070, 0.495, 0).
            float v = i - centerPosition;

            float x = v * 8f;
            float radians = x * Mathf.Deg2Rad;
            Vector3 pos = new Vector3(Mathf.Sin(radians), Mathf.Cos(radians), 0f) * 0.5f;

            // The quads get small arc offsets inside the card, with the selected quad offset twice
            // as far sideways.
            eventOptionUIs[i].backgroundMesh.transform.localPosition = new Vector3(pos.x * 1f, pos.y * 0.025f, 0.4f);
            eventOptionUIs[i].selectedMesh.transform.localPosition = new Vector3(pos.x * 2f, pos.y * 0.125f, 0.4f);


            // Only |v| up to 0.49 counts as centre. With an even card count every v is ±0.5 or
            // more, so there is no centre card.
            float sidestep = 0.49f;
            if (v < -sidestep)
            {
                //Left of the center >>>

                eventOptionUIs[i].titleTextMesh.alignment = TextAlignmentOptions.MidlineLeft;
                eventOptionUIs[i].descriptionTextMesh.alignment = TextAlignmentOptions.TopLeft;

                // Side cards are pushed 2.75 outward plus v, with half the spread when selected.
                // They are lowered and their z is reduced by |v|, and the selected card's z is
                // lowered a further 1.025.
                pos.x += v * (intermission.columnSelected == i ? 0.5f : 1f) - 2.75f;
                pos.y += Mathf.Abs(v) * -1f + 0.5f;
                pos.z += Mathf.Abs(v) * -0.5f;

                pos.z += intermission.columnSelected == i ? -1.025f : 0f;
            }
            else if (v > sidestep)
            {
                //Right of the center <<<

                eventOptionUIs[i].titleTextMesh.alignment = TextAlignmentOptions.MidlineRight;
                eventOptionUIs[i].descriptionTextMesh.alignment = TextAlignmentOptions.TopRight;

                pos.x += v * (intermission.columnSelected == i ? 0.5f : 1f) + 2.75f;
                pos.y += Mathf.Abs(v) * -1f + 0.5f;
                pos.z += Mathf.Abs(v) * -0.5f;

                pos.z += intermission.columnSelected == i ? -1.025f : 0f;
            }
            else
            {
                //Center

                eventOptionUIs[i].titleTextMesh.alignment = TextAlignmentOptions.Midline;
                eventOptionUIs[i].descriptionTextMesh.alignment = TextAlignmentOptions.Top;

                // The centre card spreads by 4 per unit of v (2.5 when selected) and is raised
                // 1.125. Its z is −0.5 when selected, otherwise 2.5 − 0.5|v|.
                pos.x += v * (intermission.columnSelected == i ? 2.5f : 4f);
                pos.y += 1.125f;
                pos.z += intermission.columnSelected == i ? -0.5f : 2.5f + Mathf.Abs(v) * -0.5f;
            }

            // Cubic easing of the slide: at animationTime 1 there is no drop, and at 0 a card
            // drops 7.95 − |v|. At 0.5 the centre card drops 0.875 × 7.95 ≈ 6.96.
            pos.y -= (1f - animationTime * animationTime * animationTime) * (7.95f - Mathf.Abs(v));

            eventOptionUIs[i].transform.localPosition = pos;
            // Tilt follows the arc angle at 0.4 scale; v = −1 gives x = −8 and a +3.2° roll.
            eventOptionUIs[i].transform.localRotation = Quaternion.Euler(0f, 0f, -x * 0.4f);
        }

        //For remaining event option UIs
        for (; i < eventOptionUIs.Length; i++)
        {
            // Unused cards are hidden by disabling both quads and clearing their text.
            eventOptionUIs[i].backgroundMesh.renderer.enabled = false;
            eventOptionUIs[i].selectedMesh.renderer.enabled = false;
            eventOptionUIs[i].titleTextMesh.text = "";
            eventOptionUIs[i].descriptionTextMesh.text = "";
        }

        // Keeping the flag set while sliding makes the next LateUpdate run again; it drops to
        // false once the slide settles.
        intermission.shouldUIBeUpdated = shouldUIBeUpdated;
    }
}

/// <summary>
/// Holds the parts of one option card: an "Event Option" parent under the given transform, two
/// quads and two text meshes. The caller sets their layout.
/// </summary>
public class SetlistIntermissionEventOptionUI
{
    public Transform transform;

    public UIQuadMesh backgroundMesh;
    public UIQuadMesh selectedMesh;

    public RectTransform titleTextMeshTransform;
    public RectTransform descriptionTextMeshTransform;

    public TextMeshPro titleTextMesh;
    public TextMeshPro descriptionTextMesh;

    /// <summary>
    /// The children are created without positions; SetlistIntermissionUIController.Start places
    /// them after construction.
    /// </summary>
    public SetlistIntermissionEventOptionUI(Transform ParentTransform, Color32 BackgroundColor, Color32 SelectedColor, Material Material)
    {
        this.transform = new GameObject("Event Option").transform;
        this.transform.SetParent(ParentTransform);

        this.backgroundMesh = new UIQuadMesh(this.transform, BackgroundColor, Material);
        this.selectedMesh = new UIQuadMesh(this.transform, SelectedColor, Material);

        GameObject Title = new GameObject("Title Text Mesh");
        titleTextMesh = Title.AddComponent<TextMeshPro>();
        titleTextMeshTransform = titleTextMesh.rectTransform;
        titleTextMeshTransform.SetParent(this.transform);

        GameObject Desc = new GameObject("Description Text Mesh");
        descriptionTextMesh = Desc.AddComponent<TextMeshPro>();
        descriptionTextMeshTransform = descriptionTextMesh.rectTransform;
        descriptionTextMeshTransform.SetParent(this.transform);
    }
}
