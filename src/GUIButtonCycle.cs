/*
 * Cycles a text prompt through four labels, advancing one step every delay seconds, and blanks the
 * prompt while isFinished is set.
 */
using UnityEngine;
using TMPro;

public class GUIButtonCycle : MonoBehaviour
{
    TMP_Text text;
    public float delay;
    /// <summary>
    /// True shows the tagged Top and Low labels, false shows the letters J, F, K and D.
    /// </summary>
    public bool useKeybindReplace = true;

    float timer;
    int usingButton;
    public bool isFinished;

    void Start()
    {
        text = GetComponent<TMP_Text>();
    }

    // Update is called once per frame
    void Update()
    {
        // The label is written before the timer advances, and the timer starts at zero, so the
        // first label shows for one frame only. With delay 0.5 the order is Top for one frame,
        // then Low, Top|2, Low|2 and Top again, each for about half a second.
        text.text = ButtonString();
        if (TimerFinish())
        {
            usingButton += 1;
        }
    }

    public void SetFinished(bool value)
    {
        isFinished = value;
    }

    string ButtonString()
    {
        // Modulo 4 wraps the ever-growing counter onto the four labels.
        int i = usingButton % 4;

        if (isFinished)
        {
            return " ";
        }

        if (useKeybindReplace)
        {
            switch (i)
            {
                case 0: return "<c>Top</c>";
                case 1: return "<c>Low</c>";
                case 2: return "<c>Top|2</c>";
                case 3: return "<c>Low|2</c>";
                default: return "?";
            }
        }
        else
        {
            switch (i)
            {
                case 0: return "J";
                case 1: return "F";
                case 2: return "K";
                case 3: return "D";
                default: return "?";
            }
        }
    }

    bool TimerFinish()
    {
        timer -= Time.deltaTime;
        if (timer <= 0)
        {
            timer = delay;
            return true;
        }
        return false;
    }
}
