/*
 * Left or right side, with None as 0 for an unset value.
 */
using System;

namespace Rhythm
{
	[Serializable]
	public enum Side
	{
		None = 0,
		Left,
		Right
	}
}
