namespace Minigames
{
	// Anything spawned for a pitch (ball, drone effect) that changes with the kind of ball
	public interface IBaseball
	{
		void SetType(BeatballNoteType type);
	}
}
