using System;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Colours of a bubble, one bit each; a mask with several bits matches each of them. The names
	/// after Blue are other names the code uses for the same values.
	/// </summary>
	[Flags]
	public enum BubbleColorMask
	{
		None = 0,
		Red = 1 << 0,
		Yellow = 1 << 1,
		Green = 1 << 2,
		Purple = 1 << 3,
		Teal = 1 << 4,
		Blue = 1 << 5,

		Empty = None,
		NONE = None,
		RANDOM = None,
		BUBBLE_COLOR_NONE = None,
		Silver = Purple,
		Orange = Teal,
		RED = Red,
		BUBBLE_COLOR_RED = Red,
		YELLOW = Yellow,
		GREEN = Green,
		PURPLE = Purple,
		PINK = Teal,
		BLUE = Blue,
	}
}
