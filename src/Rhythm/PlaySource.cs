/*
 * Sets where play data comes from: a table or a file.
 */
namespace Rhythm
{
	public enum PlaySource
	{
		FromTable, FromFile
	}

}
