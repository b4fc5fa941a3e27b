namespace Minigames
{
	/// <summary>
	/// A minigame a SetpieceControl can switch to. SetUp runs once when the set-piece prepares its
	/// minigames; Reset runs when the minigame is switched to (with the switch's extra variable) and
	/// when every minigame is switched off (a plain reset, i = 0, the switch's default).
	/// </summary>
	public interface IMinigame
	{
		void SetUp();
		void Reset(int i = 0);
	}
}
