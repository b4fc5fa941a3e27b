namespace Minigames
{
	// Tutorial pitches run on their own clock; Minigame pitches follow the song's chart
	public enum BeatballPhase
	{
		Tutorial,
		Minigame
	}
}
