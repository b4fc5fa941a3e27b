/*
 * Note heights. None is 0, so a default-initialized value means no height.
 */
using System;

namespace Rhythm
{
	[Serializable]
	public enum Height
	{
		None = 0,
		Low,
		Mid,
		Top,
		Side
	}
}
