namespace Minigames
{
	/// <summary>
	/// The kinds of minigame a set-piece can switch to. Beatball is the batting minigame
	/// (SetpieceBeatballController); Teleport is the beat-jump minigame (MinigameTeleportMaster).
	/// </summary>
	public enum Type
	{
		Beatball,
		Teleport
	}
}
