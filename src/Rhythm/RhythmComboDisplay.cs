/*
 * Shows the current combo as a smaller "x" followed by the count. The text stretches vertically
 * whenever the count changes and eases back to normal scale each frame.
 */
using TMPro;
using UnityEngine;

namespace Rhythm
{
    public class RhythmComboDisplay : MonoBehaviour
    {
        RhythmController controller;
        TextMeshProUGUI display;

        string prevCombo = "";

        Vector3 scaleVel;

        void Start()
        {
            controller = GameObject.FindObjectOfType<RhythmController>();
            display = GetComponent<TextMeshProUGUI>();
        }

        void Update()
        {
            // A combo of 12 becomes "<size=70%>x</size>12", TextMeshPro rich text that shrinks the
            // x to 70 percent.
            display.text = string.Format("<size=70%>x</size>{0}", controller.song.combo);

            display.transform.localScale = Vector3.SmoothDamp(display.transform.localScale, Vector3.one, ref scaleVel, .05f);

            // Comparing the formatted text rather than the number still catches every change,
            // because equal combos give equal strings.
            if (display.text != prevCombo)
            {
                prevCombo = display.text;
                display.transform.localScale = new Vector3(1, 1.3f, 1f);
            }
        }
    }
}
