/*
 * Shows a count on a TextMeshPro label, driven by the countdownPhase of the RhythmController's
 * song. Each time the phase changes, the label shows a new word and tilts a few more degrees.
 * Phase 0 shows "FOUR", stops all phase reading and starts a timer. When the timer ends, the label
 * is cleared.
 */
using UnityEngine;
using TMPro;

namespace Rhythm
{
    public class RhythmCountdown : MonoBehaviour
    {
        RhythmController controller;
        TextMeshProUGUI display;

        /// <summary>
        /// Holds the last phase handled, so the switch runs only when the phase changes.
        /// </summary>
        int prevPhase = 8;

        float deactivateTimer;
        bool deactivated;

        // Start is called before the first frame update
        void Start()
        {
            controller = FindObjectOfType<RhythmController>();
            display = GetComponent<TextMeshProUGUI>();
        }


        // Update is called once per frame
        void Update()
        {
            if (!deactivated && prevPhase != controller.song.countdownPhase)
            {
                prevPhase = controller.song.countdownPhase;

                switch (controller.song.countdownPhase)
                {
                    case 3:
                    case 7:
                        display.text = "ONE";
                        // The integer Random.Range leaves out its maximum, so this adds 0 to 3
                        // degrees. Rotate adds to the current tilt, so each word tilts further.
                        display.transform.Rotate(new Vector3(0, 0, Random.Range(0, 4)));
                        break;

                    case 2:
                    case 5:
                        display.text = "TWO";
                        display.transform.Rotate(new Vector3(0, 0, Random.Range(-4, 0)));
                        break;

                    case 1:
                        display.text = "THREE";
                        display.transform.Rotate(new Vector3(0, 0, Random.Range(0, 4)));
                        break;

                    case 0:
                        display.text = "FOUR";
                        display.transform.Rotate(new Vector3(0, 0, Random.Range(-4, 0)));
                        deactivated = true;
                        // The timer counts down in milliseconds. A countdownBeatLength of 500
                        // clears the text about half a second later.
                        deactivateTimer = controller.song.countdownBeatLength;
                        break;
                }
            }

            if (deactivateTimer > 0)
            {
                deactivateTimer -= Time.deltaTime * 1000;
                return;
            }

            if (deactivated)
            {
                display.text = "";
            }
        }
    }
}
