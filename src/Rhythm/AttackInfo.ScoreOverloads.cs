/*
 * Adds overloads to AttackInfo that take a Score and pass on its leniency and accuracyTierCount.
 * Callers grading against one Score then need not pass both values, and every result matches the
 * numeric version called with the same two values.
 */
namespace Rhythm {
    public partial class AttackInfo {
        public float GetLinearScale(Score score) { return GetLinearScale(score.leniency); }
        public int GetAccuracyTier(Score score) { return GetAccuracyTier(score.leniency, score.accuracyTierCount); }
        public float GetBaseScore(Score score) { return GetBaseScore(score.leniency, score.accuracyTierCount); }
        public float GetBonusScore(Score score) { return GetBonusScore(score.leniency, score.accuracyTierCount); }
        public bool HasBonusScore(Score score) { return HasBonusScore(score.leniency, score.accuracyTierCount); }
        public string GetBonusScoreText(Score score) { return GetBonusScoreText(score.leniency, score.accuracyTierCount); }
        public string GetScoreText(Score score) { return GetScoreText(score.leniency, score.accuracyTierCount); }
        public float GetPreciseAccuracy(Score score) { return GetPreciseAccuracy(score.leniency); }
        public string GetPreciseAccuracyText(Score score) { return GetPreciseAccuracyText(score.leniency); }

        public bool IsWorseThan(AttackInfo other, Score score) {
            return IsWorseThan(other, score.leniency, score.accuracyTierCount);
        }
        /// <summary>
        /// Passes params attacks straight through as an array, so the seed worstAttack is kept
        /// unless a listed attack has a strictly lower base score.
        /// </summary>
        public static AttackInfo Worst(Score score, AttackInfo worstAttack, params AttackInfo[] attacks) {
            return Worst(score.leniency, score.accuracyTierCount, worstAttack, attacks);
        }
    }
}
