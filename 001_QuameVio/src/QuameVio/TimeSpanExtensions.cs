/*
 * Formats a duration as colon-separated fields and drops the day and hour fields when they are
 * zero.
 */
using System;

namespace QuameVio
{
	public static class TimeSpanExtensions
	{
		// 1 day 2 h 5 min gives "1:02:05:00", 2 h 5 min 9 s gives "2:05:09", 4 min 7 s gives "04:07".
		public static string ToColonSeparatedString(this TimeSpan timeSpan)
		{
			// A negative span, such as a timer already past its end, shows as "00:00".
			if (timeSpan < TimeSpan.Zero)
			{
				timeSpan = TimeSpan.Zero;
			}
			if (timeSpan.Days > 0)
			{
				return string.Format("{0}:{1:00}:{2:00}:{3:00}", timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
			}
			if (timeSpan.Hours > 0)
			{
				// The leading field is unpadded while the fields after it are padded to two
				// digits.
				return string.Format("{0}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
			}
			return string.Format("{0:00}:{1:00}", timeSpan.Minutes, timeSpan.Seconds);
		}
	}
}
