/*
 * Formats hours as h:mm, rounded to whole minutes: -1.5 gives "-1:30", 2.999 gives "3:00", and
 * -0.001 gives "0:00" with no sign.
 */
using System;

namespace IXSALIA.Industrial.Timemaster.Common
{
	public static class CommonConvert
	{
		/// <summary>
		/// Stunden als h:mm, negative mit '-'
		/// </summary>
		public static string StringFromHours(double hours)
		{
			int minutes = (int)Math.Round(Math.Abs(hours) * 60);
			string sign = (hours < 0 && minutes > 0) ? "-" : string.Empty;
			return string.Format("{0}{1}:{2:00}", sign, minutes / 60, minutes % 60);
		}
	}
}
