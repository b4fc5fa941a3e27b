/*
 * Twin kinds: Twin or Hold, with None as 0 for an unset value.
 */
namespace Rhythm
{
	public enum TwinKind
	{
		None = 0,
		Twin,
		Hold
	}
}
