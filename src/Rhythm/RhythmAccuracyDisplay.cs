/*
 * Shows the score's accuracy as a percentage with two decimals. Whenever the shown text changes,
 * the text is stretched to 1.3 times its height and then eased back to normal scale.
 */
using TMPro;
using UnityEngine;

namespace Rhythm
{
    public class RhythmAccuracyDisplay : MonoBehaviour
    {
        private RhythmController rhythm;
        private TextMeshProUGUI display;
        private string prevText = "";

        Vector3 scaleVelocity;
        Vector3 scale
        {
            get { return display.transform.localScale; }
            set { display.transform.localScale = value; }
        }

        void Start()
        {
            rhythm = GameObject.FindObjectOfType<RhythmController>();
            display = GetComponent<TextMeshProUGUI>();
        }

        void FixedUpdate()
        {
            // An accuracyScore of 0.9876 is shown as "98.76%".
            display.text = string.Format("{0:0.00}%", 100f * rhythm.score.accuracyScore);

            // The scale eases before the change check, so a stretch set on this step is shown at
            // its full 1.3 until the next step.
            scale = Vector3.SmoothDamp(scale, Vector3.one, ref scaleVelocity, .05f);

            if (display.text != prevText)
            {
                prevText = display.text;
                scale = new Vector3(1, 1.3f, 1f);
            }
        }
    }
}
