/*
 * Makes each listed transform pulse on the song's beats. FixedUpdate snaps a pulse's scale up by
 * its per-axis offsets on matching beats, and Update eases it back to its rest scale. Execution
 * order 100 runs these after default-order scripts.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Rhythm
{
    [DefaultExecutionOrder(100)]
    public class ScalePulseController : MonoBehaviour
    {
        public RhythmController rhythmController;
        public ScalePulse[] pulses;
        
        void Update()
        {
            for (int i = 0; i < pulses.Length; i++)
            {
                // The velocity is stored on the pulse so SmoothDamp carries it between frames; 0.2
                // s is roughly the time to settle back.
                pulses[i].transform.localScale = Vector3.SmoothDamp(
                    pulses[i].transform.localScale,
                    pulses[i].scale,
                    ref pulses[i].scaleVel,
                    0.2f
                );
            }
        }

        void FixedUpdate()
        {
            if (rhythmController.song.over) return;
            if (rhythmController.song.isBeat)
            {
                bool oddBeat = rhythmController.song.oddBeat;
                for (int i = 0; i < pulses.Length; i++)
                {
                    if (pulses[i].bothBeat || pulses[i].oddBeat == oddBeat)
                    {
                        // skipOffset swallows one matching beat and then clears, shifting the
                        // pulse pattern by one beat.
                        if (!pulses[i].skipOffset)
                        {
                            pulses[i].skipped += 1;
                            // With skipAmount 1 the counter goes to 1, then to 2 and fires, so the
                            // pulse lands on every second matching beat; skipAmount 0 fires on
                            // each.
                            if (pulses[i].skipped > pulses[i].skipAmount)
                            {
                                pulses[i].transform.localScale = new Vector3(
                                    pulses[i].scale.x + pulses[i].scaleX,
                                    pulses[i].scale.y + pulses[i].scaleY,
                                    pulses[i].scale.z + pulses[i].scaleZ
                                );
                                pulses[i].skipped = 0;
                                // Zeroing the velocity makes the ease-back start from rest at the
                                // snapped scale.
                                pulses[i].scaleVel.Set(0.0f, 0.0f, 0.0f);
                            }
                        }
                        else
                        {
                            pulses[i].skipOffset = false;
                        }
                    }
                }
            }
        }
    }
}
