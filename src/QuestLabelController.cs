/*
 * Shows one quest as a selectable label: Init sets the text, keeps the quest and records its world
 * position, and Select either turns it white and slides it 8 units left or restores gray at the
 * start position.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class QuestLabelController : MonoBehaviour
{
    public Image background;
    public TMPro.TextMeshProUGUI titleText;

    private Quest quest;
    private Vector3 startPosition;

    /// <summary>
    /// This and ReadQuestText return the quest's title, not the text passed to Init.
    /// </summary>
    public string title => quest.title;

    public void Init(string title, Quest quest)
    {
        titleText.text = title;
        this.quest = quest;

        startPosition = transform.position;
        Select(false);

    }

    public void Select(bool value)
    {
        if (value)
        {
            background.color = Color.white;
            transform.position = startPosition + 8f * Vector3.left;
        }
        else
        {
            background.color = Color.gray;
            transform.position = startPosition;
        }
    }

    public string ReadQuestText()
    {
        return quest.title;
    }

}
