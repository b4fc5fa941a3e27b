/*
 * Grades one attempt at a note from the gap between the target position and the actual hitTime.
 * The gap feeds a linear scale. The tier, base score and bonus are all derived from that scale,
 * and each can be forced by an override field. Text helpers turn the tier, the signed offset and
 * named tiers from a Score into display strings. Worst picks the attempt with the lowest base
 * score.
 */
using UnityEngine;

namespace Rhythm {
    public partial class AttackInfo {
        public NoteInfo info;
        public float position; // where the hit should occur
        public float hitTime; // when the hit occurred
        /// <summary>
        /// Reads through info, so info must not be null.
        /// </summary>
        public Lane lane { get { return info.lane; } }
        public bool miss;

        // these are used if a down-event failed instantly and needs an up-event
        // to correctly report a failure accuracy.
        // these may also be useful for debugging purposes.
        public float tierOverride = -1;
        /// <summary>
        /// -1 means unset for each override. A tierOverride also changes the base score unless
        /// scoreOverride is set, but it never changes the bonus, which reads the linear scale
        /// directly.
        /// </summary>
        public float scoreOverride = -1;
        public float bonusOverride = -1;

        public AttackInfo(NoteInfo info, float position, bool miss) {
            this.info = info;
            this.position = position;
            this.miss = miss;
            // Without an explicit hit time, hitTime is the note's own time.
            this.hitTime = info.time;
        }
        public AttackInfo(NoteInfo info, float position, bool miss, float hitTime) {
            this.info = info;
            this.position = position;
            this.miss = miss;
            this.hitTime = hitTime;
        }
        // A hit, as Hit(...) makes it.
        public AttackInfo(NoteInfo info, float position) : this(info, position, false) { }
        public AttackInfo(NoteInfo info, float position, float hitTime) : this(info, position, false, hitTime) { }
        public static AttackInfo Hit(NoteInfo info, float position) {
            return new AttackInfo(info, position, false);
        }
        public static AttackInfo Hit(NoteInfo info, float position, float hitTime) {
            return new AttackInfo(info, position, false, hitTime);
        }
        public static AttackInfo Miss(NoteInfo info, float position) {
            return new AttackInfo(info, position, true);
        }
        public static AttackInfo Miss(NoteInfo info, float position, float hitTime) {
            return new AttackInfo(info, position, true, hitTime);
        }
        /// <summary>
        /// Equals 1 at zero offset, 0 when the offset equals leniency, and goes negative beyond
        /// that. With leniency 100 and an offset of 50, 0.5^1.5 ≈ 0.354, giving about 0.646.
        /// </summary>
        public float GetLinearScale(float leniency) {
            if (miss) {
                return 0;
            }
            return 1 - Mathf.Pow(Mathf.Abs(hitTime - position) / leniency, 1.5f);
        }
        public int GetAccuracyTier(float leniency, float tierCount) {
            if (tierOverride != -1) {
                return (int) tierOverride;
            }
            if (miss) {
                return 0;
            }
            // The tier is 1 + floor(scale × tierCount), clamped to the range 1 to tierCount; a
            // miss is 0. With tierCount 4 and scale 0.646, floor(2.58) = 2, so the tier is 3. A
            // hit outside leniency has a negative scale, so it still gets tier 1.
            return (int)Mathf.Max(1, Mathf.Min(tierCount, 1 + Mathf.Floor(GetLinearScale(leniency)* tierCount)));
        }
        public float GetBaseScore(float leniency, float tierCount) {
            if (scoreOverride != -1) {
                return scoreOverride;
            }
            // Tier divided by count: tier 3 of 4 gives 0.75.
            return (float)GetAccuracyTier(leniency, tierCount) / tierCount;
        }
        public float GetBonusScore(float leniency, float tierCount) {
            if (bonusOverride != -1) {
                return bonusOverride;
            }
            // Positive only when scale × tierCount exceeds tierCount − 1, which is the top tier's
            // range; the bonus is half the excess. With tierCount 4 and scale 0.9, 3.6 + 1 − 4 =
            // 0.6, so the bonus is 0.3; a perfect hit gives 0.5.
            return Mathf.Max(0, GetLinearScale(leniency) * tierCount + 1 - tierCount) * 0.5f;
        }
        public bool HasBonusScore(float leniency, float tierCount) {
            return GetBonusScore(leniency, tierCount) > 0;
        }
        public string GetBonusScoreText(float leniency, float tierCount) {
            return GetBonusScore(leniency, tierCount).ToString("F2");
        }
        /// <summary>
        /// When a bonus exists, the text in brackets is the signed timing offset, not the bonus
        /// value.
        /// </summary>
        public string GetScoreText(float leniency, float tierCount) {
            if (HasBonusScore(leniency, tierCount)) {
                return string.Format("{0} (+{1})", 
                    GetAccuracyTier(leniency, tierCount),
                    GetPreciseAccuracyText(leniency)
                );
            } else {
                return string.Format("{0}", GetAccuracyTier(leniency, tierCount));
            }
        }
        public float GetPreciseAccuracy(float leniency) {
            // Positive when the hit came before position; leniency is not used.
            return position - hitTime;
        }
        public string GetPreciseAccuracyText(float leniency) {
            float preciseAccuracy = GetPreciseAccuracy(leniency);

            if (preciseAccuracy < 0) {
                // Cuts off the fraction and pads to three digits, so −7.8 shows as "- 007";
                // offsets of 1000 or more show four digits.
                return "- " + ((int)Mathf.Abs(preciseAccuracy)).ToString("D3");
            }
            return "+ " + ((int)Mathf.Abs(preciseAccuracy)).ToString("D3");
        }

        /// <summary>
        /// Uses the Score's tier name when it has one, followed by the offset for bonus hits;
        /// otherwise falls back to the numeric score text.
        /// </summary>
        public string GetTierText(Score score) {
            int accuracyTier = GetAccuracyTier(score);
            string tierName;
            if (score.TryGetTierName(accuracyTier, out tierName)) {
                if (HasBonusScore(score)) {
                    return tierName + " " + GetPreciseAccuracyText(score);
                }
                return tierName ?? "";
            } else {
                return GetScoreText(score);
            }
        }

        public bool IsPerfect(Score score) {
            // Perfect means the top tier, whether it is computed or forced by tierOverride.
            return GetAccuracyTier(score) == score.accuracyTierCount;
        }

        /// <summary>
        /// Compares base scores, so two hits in the same tier never count as worse than each other.
        /// </summary>
        public bool IsWorseThan(AttackInfo other, float leniency, float tierCount) {
            return GetBaseScore(leniency, tierCount) < other.GetBaseScore(leniency, tierCount);
        }

        /// <summary>
        /// Starts from worstAttack and replaces it only when an attack is strictly worse, so on a
        /// tie the earlier one stays.
        /// </summary>
        public static AttackInfo Worst(float leniency, float tierCount, AttackInfo worstAttack, params AttackInfo[] attacks) {
            foreach (var attack in attacks) {
                if (attack.IsWorseThan(worstAttack, leniency, tierCount)) {
                    worstAttack = attack;
                }
            }
            return worstAttack;
        }
    }
}
