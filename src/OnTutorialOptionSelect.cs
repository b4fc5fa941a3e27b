using UnityEngine;
using TMPro;

public class OnTutorialOptionSelect : MonoBehaviour
{
    public TextMeshPro text;
    float timer;
    string str;

    // Start is called before the first frame update
    void Start()
    {
        text.text = "";
    }

    // Update is called once per frame
    void Update()
    {
        bool selected = false;
        // Either the view or its bubble may be null; both cases count as not selected.
        if (QuaroRaController.mainDialogueView != null)
        {
            if (QuaroRaController.mainDialogueView.optionBubble != null)
            {
                selected = QuaroRaController.mainDialogueView.optionBubble.fullText.Contains("I got this.");
            }
        }

        if (selected)
        {
            // Each step lasts about one frame at 60 fps. A size tag holds until the next one, so
            // each word appears at 200%, then drops to 150% and then to normal size. At 0.04 s the
            // third string shows; after 0.1 s the plain text stays.
            timer += Time.deltaTime;
            if (timer < 0.0167f)
            {
                str = "<size=200%>HA";
            }
            else if (timer < 0.033f)
            {
                str = "<size=150%>HA<size=200%>RD";
            }
            else if (timer < 0.05f)
            {
                str = "HA<size=150%>RD<size=200%> MO";
            }
            else if (timer < 0.0667f)
            {
                str = "HARD<size=150%> MO<size=200%>DE";
            }
            else if (timer < 0.0833f)
            {
                str = "HARD MO<size=150%>DE";
            }
            else if (timer < 0.1f)
            {
                str = "HARD MODE";
            }
            else
            {
                str = "HARD MODE";
            }
        }
        else
        {
            // Resetting here restarts the animation the next time the option appears.
            timer = 0;
        }

        text.text = selected ? str : "";
    }
}
