/*
 * Runs the setlist hype meter and the crowd's jump timing. Hype lives on the current
 * SetlistProgression and is clamped to 0..100. Hits outside hype mode raise it, and reaching 100
 * switches the shared SetlistAudience into hype mode, where hype drains each second and on misses
 * until it reaches zero. While hype mode is on, hit damage scale is zero. FixedUpdate starts jump
 * timers on each beat, and SetlistAudienceController turns them into vertical motion.
 */
using UnityEngine;

namespace Rhythm
{
    public class SetlistHypeController : MonoBehaviour
    {
        public SetlistAudience audience;
        public RhythmController rhythmController;
        /// <summary>
        /// Taken from QuaroRaController.rhythmProgression with as. Every method dereferences it, so
        /// this controller relies on the active progression being a SetlistProgression.
        /// </summary>
        Rhythm.SetlistProgression progression;

        void Start()
        {
            progression = QuaroRaController.rhythmProgression as Rhythm.SetlistProgression;
        }

        void Update()
        {
            // With the defaults, a drain of 2 per second empties a full meter in 50 seconds unless
            // perfect hits or misses change it. At zero, hype mode ends and hype is pinned to 0.
            if (audience.isInHypeMode)
            {
                progression.hype -= Time.deltaTime * audience.hypeDrainedPerSecondInHypeMode;

                if (progression.hype <= 0)
                {
                    audience.isInHypeMode = false;
                    progression.hype = 0;
                }
            }
            else if (progression.hype >= 100 && !audience.isInHypeMode)
            {
                audience.isInHypeMode = true;
            }

            // Through the RhythmController's onHitDamageScale, hits deal no damage while hyped and
            // normal damage otherwise.
            rhythmController.onHitDamageScale = audience.isInHypeMode
                ? 0f
                : 1f;
        }

        /// <summary>
        /// Each attendee jumps in two steps. On a beat, an idle attendee (no pending start and not
        /// mid-jump) gets a random delay of 0.025 to 0.15 seconds, so the crowd does not move in
        /// unison. When that delay runs out, jumpTime is set to a random 0.25 to 0.5.
        /// </summary>
        void FixedUpdate()
        {
            for (int i = 0; i < audience.attendees.Length; i++)
            {
                if (rhythmController.song.isBeat && audience.jumpStartTime[i] <= 0 && audience.jumpTime[i] <= 0)
                {
                    audience.jumpStartTime[i] = Random.Range(0.025f, 0.15f);
                }

                if (audience.jumpStartTime[i] > 0)
                {
                    audience.jumpStartTime[i] -= Time.fixedDeltaTime;

                    if (audience.jumpStartTime[i] <= 0)
                    {
                        audience.jumpTime[i] = Random.Range(0.25f, 0.5f);
                    }
                }
            }
        }

        /// <summary>
        /// Outside hype mode, mash notes add hypeGainedFromSingleMashHit, and other hits with
        /// accuracy tier 3 or above add hypeGainedFromAccurateHit. In hype mode, every hit adds an
        /// audience point and tier 5 or above restores a little hype. The result is clamped to
        /// 0..100.
        /// </summary>
        public void OnHit(AttackInfo AttackInfo)
        {
            if (!audience.isInHypeMode)
            {
                if (AttackInfo.info.type == NoteType.Spam)
                {
                    progression.hype += audience.hypeGainedFromSingleMashHit;
                }
                else if (AttackInfo.GetAccuracyTier(rhythmController.score) >= 3)
                {
                    // if good or better, gain some hype
                    progression.hype += audience.hypeGainedFromAccurateHit;
                }
            }
            else
            {
                // anything will count during hype mode
                progression.audiencePoints++;

                if (AttackInfo.GetAccuracyTier(rhythmController.score) >= 5)
                {
                    // if we got a perfect, we gain back some hype
                    progression.hype += audience.hypeRegainedFromPerfectHitInHypeMode;
                }
            }

            progression.hype =
                Mathf.Clamp(progression.hype, 0f, 100f);
        }

        /// <summary>
        /// Misses cost hype only in hype mode, by hypeLostFromMissInHypeMode (10 by default).
        /// </summary>
        public void OnMiss(AttackInfo AttackInfo)
        {
            if (audience.isInHypeMode)
            {
                progression.hype -= audience.hypeLostFromMissInHypeMode;

                progression.hype =
                    Mathf.Clamp(progression.hype, 0f, 100f);
            }
        }
    }
}
