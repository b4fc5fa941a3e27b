/*
 * Sets whether pitch changes apply instantly or smoothly.
 */
namespace Rhythm
{
	public enum PitchMode
	{
		Instant, Smooth
	}
}
