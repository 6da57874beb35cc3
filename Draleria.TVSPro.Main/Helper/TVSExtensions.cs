/*
 * Builds a DateTime from the calendar day of one value and the hour, minute and second of another.
 * Milliseconds are dropped and the Kind is Unspecified; for example, a day at 00:00 combined with
 * 09:15:30.500 gives that day at 09:15:30.
 */
using System;

namespace Draleria.TVSPro.Main.Helper
{
	/// <summary>
	/// Combines the date of one value with the time of another.
	/// </summary>
	public static class TVSExtensions
	{
		public static DateTime AddTime(this DateTime toAddTo, DateTime timeToUse)
		{
			return new DateTime(toAddTo.Year, toAddTo.Month,toAddTo.Day,
			                    timeToUse.Hour, timeToUse.Minute, timeToUse.Second);
		}
		
		public static DateTime AddTime(this DateTime? toAddToNull,DateTime timeToUse)
		{
			if (toAddToNull.HasValue) {
				DateTime toAddTo = toAddToNull.Value;
				return new DateTime(toAddTo.Year, toAddTo.Month,toAddTo.Day,
				                    timeToUse.Hour, timeToUse.Minute, timeToUse.Second);
			} else {
				// With no date, the time value is returned whole, including its own date part.
				return timeToUse;
			}
		}
	}
}
