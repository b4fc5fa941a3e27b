/*
 * Pulses the scale of objects to a fixed tempo measured in unscaled time. Each frame, every pulse
 * eases toward its rest scale. On each beat, odd/even parity flips, and each pulse set for that
 * parity or for both beats jumps to its rest scale plus its per-axis amounts. A skip counter can
 * make a pulse jump only on every (skipAmount + 1)th matching beat.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rhythm
{
    public class SetlistIntermissionScalePulseController : MonoBehaviour
    {
        public ScalePulse[] pulses;
        public int beatsPerMinute = 100;

        /// <summary>
        /// Flips before the first pulse is checked, so the first beat counts as even.
        /// </summary>
        bool isOddBeat = true;

        float time;


        // Update is called once per frame
        void Update()
        {
            // Start pulse update.
            for (int n = 0; n < pulses.Length; n++)
            {
                pulses[n].transform.localScale =
                    Vector3.SmoothDamp(pulses[n].transform.localScale, pulses[n].scale,
                    ref pulses[n].scaleVel, 0.2f);
            }

            bool triggerPulse = false;

            time += Time.unscaledDeltaTime;

            // One beat lasts 60 / bpm seconds, for example 0.6 s at 100 bpm. A 1.3 s frame passes
            // two beats, so parity flips twice but the pulses fire once. A bpm of 0 gives an
            // infinite interval, so no beat ever fires.
            while (time >= 60.0f / beatsPerMinute)
            {
                time -= 60.0f / beatsPerMinute;
                isOddBeat = !isOddBeat;
                triggerPulse = true;
            }

            if (triggerPulse)
            {
                for (int n = 0; n < pulses.Length; n++)
                {
                    if (pulses[n].bothBeat || pulses[n].oddBeat == isOddBeat)
                    {
                        if (!pulses[n].skipOffset)
                        {
                            pulses[n].skipped += 1;

                            // With skipAmount 1, a pulse fires on every second matching beat. With
                            // 0, it fires on every one.
                            if (pulses[n].skipped > pulses[n].skipAmount)
                            {
                                pulses[n].transform.localScale =
                                    new Vector3(pulses[n].scale.x + pulses[n].scaleX, 
                                    pulses[n].scale.y + pulses[n].scaleY, pulses[n].scale.z + pulses[n].scaleZ);

                                pulses[n].skipped = 0;

                                // Zeroing the velocity makes the SmoothDamp ease back from the
                                // bumped scale without leftover motion.
                                pulses[n].scaleVel.Set(0, 0, 0);
                            }
                        } else
                        {
                            // skipOffset takes the place of a single matching beat and is then
                            // cleared, shifting the skip pattern by one beat.
                            pulses[n].skipOffset = false;
                        }
                        
                    }
                }
            }
        }
    }
}
