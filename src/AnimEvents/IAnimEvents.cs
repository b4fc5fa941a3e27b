namespace AnimEvents
{
	// Events an effect's animation calls over its life; UtilityToggle lets a tracker switch part of
	// the effect off from outside (SetpieceBeatballFXTracker.DisableIndex).
	public interface IAnimEvents
	{
		void Begin();
		void ResetMoved();
		void End();
		void PlayOneShot();
		void UtilityToggle();
	}
}
