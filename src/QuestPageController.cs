/*
 * Holds one journal page's title, textboxes and sprites so the journal can dim them during page
 * turns and toggle named doodads. Awake records each element's starting color, which the Shade
 * setter scales, and the doodad methods find a child by name and forward to its
 * QuestJournalDoodad.
 */
using UnityEngine;

public class QuestPageController : MonoBehaviour
{
    public TMPro.TextMeshPro titleText;
    public TMPro.TextMeshPro[] contentText;
    public SpriteRenderer[] sprites;

    private Color[] imageColors;
    private Color titleColor;
    private Color[] textColors;

    /// <summary>
    /// Scales the RGB of every element by 1 - value from the colors captured in Awake, keeping
    /// alpha; 0 restores the originals. For example, value 0.3 turns (1, 0.8, 0.6) into (0.7, 0.56,
    /// 0.42). Awake must have run first.
    /// </summary>
    public float Shade
    {
        set
        {
            for (int i = 0; i < sprites.Length; i++)
            {
                Color shaded = imageColors[i] * (1 - value);
                sprites[i].color = new Color(shaded.r, shaded.g, shaded.b, imageColors[i].a);
            }

            if (titleText != null)
            {
                Color shaded = titleColor * (1 - value);
                titleText.color = new Color(shaded.r, shaded.g, shaded.b, titleColor.a);
            }

            for (int i = 0; i < contentText.Length; i++)
            {
                Color shaded = textColors[i] * (1 - value);
                contentText[i].color = new Color(shaded.r, shaded.g, shaded.b, textColors[i].a);
            }
        }
    }

    private void Awake()
    {
        imageColors = new Color[sprites.Length];
        textColors = new Color[contentText.Length];

        for (int i = 0; i < sprites.Length; i++)
        {
            imageColors[i] = sprites[i].color;
        }

        // A page with no title stores black, and the setter skips the title.
        titleColor = titleText?.color ?? Color.black;

        for (int i = 0; i < contentText.Length; i++)
        {
            textColors[i] = contentText[i].color;
        }
    }

    public bool RevealDoodad(string doodadName)
    {
        // Transform.Find looks among direct children by name, or by a slash path, so the doodad
        // must sit there; warns and returns false when it is absent or lacks the component.
        Transform doodadTransform = transform.Find(doodadName);
        if (doodadTransform != null)
        {
            QuestJournalDoodad doodad = doodadTransform.GetComponent<QuestJournalDoodad>();
            if (doodad != null)
            {
                doodad.Reveal();
                return true;
            }
        }

        Debug.LogWarning("Failed to reveal doodad " + doodadName);
        return false;
    }

    public bool HideDoodad(string doodadName)
    {
        Transform doodadTransform = transform.Find(doodadName);
        if (doodadTransform != null)
        {
            QuestJournalDoodad doodad = doodadTransform.GetComponent<QuestJournalDoodad>();
            if (doodad != null)
            {
                doodad.Hide();
                return true;
            }
        }

        Debug.LogWarning("Failed to hide doodad " + doodadName);
        return false;
    }

    public void HideAllDoddads()
    {
        foreach (QuestJournalDoodad doodad in GetComponentsInChildren<QuestJournalDoodad>())
        {
            doodad.Hide();
        }
    }

    public void ResetAllDoodads()
    {
        foreach (QuestJournalDoodad doodad in GetComponentsInChildren<QuestJournalDoodad>())
        {
            doodad.Reset();
        }
    }

    /// <summary>
    /// Only content textboxes are emptied; the title keeps its text.
    /// </summary>
    public void ClearContents()
    {
        foreach (TMPro.TextMeshPro text in contentText)
        {
            text.text = "";
        }
    }
}
