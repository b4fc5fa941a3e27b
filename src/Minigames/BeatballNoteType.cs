namespace Minigames
{
	// Fast balls reach the bat in half a beat, normal ones in a beat, slow ones in three (BeatballNoteInfo)
	public enum BeatballNoteType
	{
		Fast,
		Normal,
		Slow
	}
}
