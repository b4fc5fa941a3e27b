/*
 * Shows controller.score.totalScore as a seven-digit counter that eases toward the real total in
 * FixedUpdate. Whenever the total changes it flashes a color and stretches vertically, and both
 * then decay back to black and unit scale.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Rhythm 
{

    public class RhythmScoreDisplay : MonoBehaviour 
    {
        public float lerpTime = 0.05f;

        private RhythmController controller;
        private string format = "0000000";

        private TextMeshProUGUI display;

        private float displayScore;
        private float dampVel;
        private Vector3 scaleVel;

        private float prevTotalScore;

        // Start is called before the first frame update
        void Start() 
        {
            controller = FindObjectOfType<RhythmController>();
            display = GetComponent<TextMeshProUGUI>();
        }

        void FixedUpdate() 
        { 
            // Eases toward the live total over lerpTime; the format rounds the eased float, so
            // 1234.6 shows as 0001235.
            displayScore = Mathf.SmoothDamp(displayScore, controller.score.totalScore, ref dampVel, lerpTime);
            display.text = $"<mspace=3.3>{displayScore:0000000}";
            display.color = Color.Lerp(display.color, Color.black, 10f * Time.fixedDeltaTime);
            display.transform.localScale = Vector3.SmoothDamp(display.transform.localScale, Vector3.one, ref scaleVel, 0.05f);

            if (controller.score.totalScore != prevTotalScore)
            {
                prevTotalScore = controller.score.totalScore;

                // Set after the decay lines, so a change shows the full flash and stretch for this
                // step before they fade.
                display.color = new Color32(254, 76, 113, 255);
                display.transform.localScale = new Vector3(1f, 1.5f, 1f);
            }
        }
    }

}
