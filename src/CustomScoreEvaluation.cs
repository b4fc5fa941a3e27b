/*
 * Maps a raw score to a letter grade through a list of score thresholds. SortList orders the
 * thresholds from highest to lowest score and assigns the letters by rank, and OnValidate reruns
 * it whenever the component is edited in the inspector, so any letters set in the inspector are
 * overwritten. Evaluate relies on that descending order.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomScoreEvaluation : MonoBehaviour
{
    [System.Serializable]
    public class Threshold : System.IComparable
    {
        public CustomScoreLetter.LetterIs letter;
        public int score;

        public int CompareTo(object obj)
        {
            // A null compares as smaller, so this threshold sorts above it.
            if (obj == null) return 1;

            Threshold otherThreshold = obj as Threshold;
            if (otherThreshold != null)
                return this.score.CompareTo(otherThreshold.score);
            else
                throw new System.ArgumentException("Object is not a Threshold");
        }
    }
    public List<Threshold> scoreThresholds = new List<Threshold>();

    public void SortList()
    {
        // Sorts ascending by score, then the copy in reverse order makes the list descending.
        scoreThresholds.Sort();
        List<Threshold> newList = new List<Threshold>();
        for (int i = scoreThresholds.Count - 1; i >= 0; i--)
        {
            newList.Add(scoreThresholds[i]);
        }
        scoreThresholds = newList;

        // Letters go by rank, highest score first; the list needs at least seven entries here, and
        // any entries after the seventh keep their own letter.
        scoreThresholds[0].letter = CustomScoreLetter.LetterIs.SPlus;
        scoreThresholds[1].letter = CustomScoreLetter.LetterIs.S;
        scoreThresholds[2].letter = CustomScoreLetter.LetterIs.A;
        scoreThresholds[3].letter = CustomScoreLetter.LetterIs.B;
        scoreThresholds[4].letter = CustomScoreLetter.LetterIs.C;
        scoreThresholds[5].letter = CustomScoreLetter.LetterIs.D;
        scoreThresholds[6].letter = CustomScoreLetter.LetterIs.how;
    }

    public CustomScoreLetter.LetterIs Evaluate(int rawScore)
    {
        // The first threshold at or below the score is the highest one reached: with 90000 then
        // 80000, a score of 85000 returns the second entry's letter, and a score below all of them
        // returns F.
        for (int i = 0; i < scoreThresholds.Count; i++)
        {
            if (rawScore >= scoreThresholds[i].score)
            {
                return scoreThresholds[i].letter;
            }
        }

        return CustomScoreLetter.LetterIs.F;
    }

    private void OnValidate()
    {
        SortList();
    }
}
