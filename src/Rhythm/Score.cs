/*
 * Keeps the score for one song: hit, miss and combo counts, combo-weighted base and bonus points,
 * and an accuracy average. The constructor works out weightedTotalNoteCount, the note count
 * weighted by combo tiers over a full combo. AddAttack, called once per attack, adds the attack's
 * points at the current combo factor and rescales the totals against that weight to a one-million
 * scale.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rhythm
{
    public class Score
    {
        public int hitCount;
        public int missCount;
        public int comboCount;
        
        public float baseScoreRaw;
        public float bonusScoreRaw;
        public float accuracyScoreRaw;
        public float baseScore;
        public float bonusScore;

        public float accuracyTierCount { get; private set; }
        public float leniency { get; private set; }
        public int totalNoteCount { get; private set; }
        public int comboHitsPerTier { get; private set; }
        public int comboTierCount { get; private set; }
        public int weightedTotalNoteCount { get; private set; }
        
        public int noteCount => hitCount + missCount;
        /// <summary>
        /// Integer division, then capped: with 10 hits per tier and 3 tiers, a combo of 25 gives 1
        /// + 2 = 3 and a combo of 45 still gives 3. comboHitsPerTier must not be zero.
        /// </summary>
        public int comboTier => (int) Mathf.Min(comboTierCount, 1 + Mathf.Floor(comboCount / comboHitsPerTier));
        public int comboFactor => GetComboFactor(comboTier);
        
        public float totalScore => baseScore + bonusScore;
        
        /// <summary>
        /// G6 keeps six significant digits, so 1234567 prints as 1.23457E+06.
        /// </summary>
        public string baseScoreText => baseScore.ToString("G6");
        public string totalScoreText => totalScore.ToString("G6");
        
        public float accuracyBaseline { get; private set; } = 0.6f;
        private Dictionary<int, string> accuracyTierNames = new Dictionary<int, string>();

        public float accuracyScore = 1.0f;

        public Score(float accuracyTierCount, float leniency, int totalNoteCount, int comboHitsPerTier, int comboTierCount)
        {
            this.accuracyTierCount = accuracyTierCount;
            this.leniency = leniency;
            
            this.totalNoteCount = totalNoteCount;
            this.comboHitsPerTier = comboHitsPerTier;
            this.comboTierCount = comboTierCount;

            // Fills tiers in order: 25 notes, 10 per tier and 3 tiers give 10×1 + 10×2 + 5×4 = 50.
            int accumulator = totalNoteCount;
            for (int tier = 1; tier <= this.comboTierCount; ++tier)
            {
                if (accumulator >= this.comboHitsPerTier)
                {
                    weightedTotalNoteCount += this.comboHitsPerTier * GetComboFactor(tier);
                    accumulator -= this.comboHitsPerTier;
                }
                else
                {
                    weightedTotalNoteCount += accumulator * GetComboFactor(tier);
                    accumulator = 0;
                    break;
                }
            }
            // Notes beyond the last tier all weigh the top factor: 40 notes in the same setup add
            // 10×4 to 70, giving 110.
            weightedTotalNoteCount += accumulator * GetComboFactor(this.comboTierCount);
        }

        public void AddTierName(int tier, string name)
        {
            // Dictionary.Add throws if the tier already has a name.
            accuracyTierNames.Add(tier, name);
        }

        public bool TryGetTierName(int tier, out string name)
        {
            return accuracyTierNames.TryGetValue(tier, out name);
        }

        public void AddAttack(AttackInfo attackInfo)
        {
            // The factor is read before this attack changes the combo, so with 10 hits per tier
            // hits 1 to 10 score at factor 1 and hit 11 at factor 2, matching the constructor's
            // weighting; a miss is still scaled before the combo resets.
            this.baseScoreRaw += comboFactor * attackInfo.GetBaseScore(this);
            this.bonusScoreRaw += comboFactor * attackInfo.GetBonusScore(this);
            
            if (attackInfo.miss)
            {
                this.missCount += 1;
                this.comboCount = 0;
            }
            else
            {
                this.hitCount += 1;
                this.comboCount += 1;
            }
            
            int tier = attackInfo.GetAccuracyTier(this);
            // accuracyTierCount is a float, so this divides in floating point: with 4 tiers, tier
            // 2 adds 0.6 × 0.5 = 0.3 and tier 4 adds 1.0.
            float leniencyPct = tier / accuracyTierCount;
            accuracyScoreRaw += tier == accuracyTierCount
                ? 1.0f
                : accuracyBaseline * leniencyPct;
            
            baseScore = baseScoreRaw / weightedTotalNoteCount * 1000000.0f;
            bonusScore = bonusScoreRaw / weightedTotalNoteCount * 1000000.0f;

            // Mean accuracy over all attacks so far; the count is at least 1 after the increments
            // above.
            accuracyScore = accuracyScoreRaw / (this.hitCount + this.missCount);
        }

        public string GetScoreText()
        {
            return $"BASE SCORE: {this.baseScoreText}\n" +
                   $"TOTAL SCORE: {this.totalScoreText}\n";
        }

        public static int GetComboFactor(int tier)
        {
            // Tier 1 gives 1, tier 2 gives 2, tier 3 gives 4.
            return (int) Mathf.Pow(2.0f, tier - 1);
        }
    }
}
