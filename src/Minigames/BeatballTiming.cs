namespace Minigames
{
	// How a swing met a ball (BeatballBall.GetHitTiming); Miss is a ball that went past
	public enum BeatballTiming
	{
		Early,
		Perfect,
		Late,
		Miss
	}
}
