using UnityEngine;

// Turns Beatball hits into lines on the results screen (CustomResults)
//
// Each hit adds to its timing's line: a perfect is worth up to 1000, an early or late swing up to
// 500, less one point per millisecond off the ball. Hits in a row build a streak; a miss ends it.
// When the song ends, LivesBonus and StreakBonus write their lines once (ReplaceScore).
// The streak belongs to the results screen it writes to, so a new screen starts it afresh.

namespace Minigames
{
	public static class BeatballScoreAddon
	{
		const int perfectScore = 1000;
		const int offScore = 500;
		const int lifeScore = 500;
		const int streakScore = 100;

		static int streak;
		static int bestStreak;
		static CustomResults results;

		public static void AddScore(BeatballTiming timing, float offsetMs)
		{
			CheckResults();
			if (timing == BeatballTiming.Miss)
			{
				ResetStreak();
				return;
			}

			int score = timing == BeatballTiming.Perfect ? perfectScore : offScore;
			score = Mathf.Max(0, score - Mathf.RoundToInt(offsetMs));
			CustomResults.AddScore(timing.ToString(), score);

			streak++;
			if (streak > bestStreak)
			{
				bestStreak = streak;
			}
		}

		public static void ResetStreak()
		{
			CheckResults();
			streak = 0;
		}

		public static void LivesBonus(int lives)
		{
			CheckResults();
			CustomResults.ReplaceScore("Lives left", lives * lifeScore);
		}

		public static void StreakBonus()
		{
			CheckResults();
			CustomResults.ReplaceScore("Best streak", bestStreak * streakScore);
		}

		static void CheckResults()
		{
			if (!object.ReferenceEquals(results, CustomResults.Instance))
			{
				results = CustomResults.Instance;
				streak = 0;
				bestStreak = 0;
			}
		}
	}
}
