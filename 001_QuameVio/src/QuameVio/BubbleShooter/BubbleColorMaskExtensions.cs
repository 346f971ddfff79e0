using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
	public static class BubbleColorMaskExtensions
	{
		/// <summary>
		/// True when the two masks share at least one colour.
		/// </summary>
		public static bool IsColor(this BubbleColorMask mask, BubbleColorMask color)
		{
			return (mask & color) != 0;
		}

		public static bool HasColor(this BubbleColorMask mask)
		{
			return mask != 0;
		}

		public static bool HasMultipleColors(this BubbleColorMask mask)
		{
			int bits = (int)mask;
			return bits != 0 && (bits & (bits - 1)) != 0;
		}

		/// <summary>
		/// The single colours of the mask, lowest bit first.
		/// </summary>
		public static BubbleColorMask[] Split(this BubbleColorMask mask)
		{
			List<BubbleColorMask> colors = new List<BubbleColorMask>();
			int bits = (int)mask;
			for (int bit = 1; bit != 0 && bit <= bits; bit <<= 1)
			{
				if ((bits & bit) != 0)
				{
					colors.Add((BubbleColorMask)bit);
				}
			}
			return colors.ToArray();
		}
	}
}
