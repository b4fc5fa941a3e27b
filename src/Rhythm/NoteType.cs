/*
 * Note kinds. None is 0, so a default-initialized value means no type.
 */
using System;

namespace Rhythm
{
	public enum NoteType
	{
		None = 0,
		Default,
		Spam,
		Freestyle,
		Dodge,
		Double,
		Hold,
		Setpiece
	}
}
