/*
 * Displays the setlist hype meter. Each frame, the bar's x scale follows hype divided by 100, and
 * the bar, background, pulse and label switch between normal and hype-mode looks. Entering or
 * leaving hype mode is detected by comparing the flag with the previous frame's value, so each
 * stage transition animation starts once.
 */
using Rhythm;
using TMPro;
using UnityEngine.UI;
using UnityEngine;

namespace Rhythm
{
    /// <summary>
    /// Order 101 runs this Update after default-order scripts and after SetlistAudienceController
    /// at 100, so it reads hype values already updated this frame.
    /// </summary>
    [DefaultExecutionOrder(101)]
    public class SetlistHypeUIController : MonoBehaviour
    {
        public SetlistAudience audience;

        public Image bar;
        public Image backgroundBar;
        public TextMeshPro text;

        public Animator bg;

        public ScalePulse scalePulse;

        [Space]
        public Color hypeBarColor;
        public Color hypeBackgroundBarColor;

        Color barColor;
        Color backgroundBarColor;

        SetlistProgression progression;
        bool wasInHypeMode;

        void Start()
        {
            progression =
                QuaroRaController.rhythmProgression
                as SetlistProgression;

            // A hype of 45 gives a bar scale of 0.45; Clamp01 keeps the scale within 0..1.
            bar.transform.localScale =
                new Vector3(
                    Mathf.Clamp01
                    (progression.hype * 0.01f),
                    1, 1
                );

            // The inspector-set colors are remembered here so they can be restored when hype mode
            // ends.
            barColor =
                bar.color;

            backgroundBarColor =
                backgroundBar.color;
        }

        void Update()
        {
            bar.transform.localScale =
                new Vector3(
                    Mathf.Clamp01
                    (progression.hype * 0.01f),
                    1, 1
                );

            if (audience.isInHypeMode)
            {
                if (!wasInHypeMode)
                {
                    // Restarts from time 0 only on the frame hype mode begins.
                    bg.Play("StageTransition", -1, 0);
                }

                backgroundBar.color =
                    hypeBackgroundBarColor;

                bar.color =
                    hypeBarColor;

                scalePulse.scaleX
                    = 0.125f;

                scalePulse.bothBeat
                    = true;

                text.text
                    = "HYPED UP";
            }
            else
            {
                if (wasInHypeMode)
                {
                    bg.Play("StageTransitionAway", -1, 0);
                }

                backgroundBar.color =
                    backgroundBarColor;

                bar.color =
                    barColor;

                scalePulse.scaleX
                    = 0f;

                scalePulse.bothBeat
                    = false;

                text.text
                    = "";
            }

            wasInHypeMode =
                audience.isInHypeMode;
        }
    }
}
