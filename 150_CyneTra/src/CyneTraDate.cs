/*
 * Converts between DateTime values and Unix seconds counted from a 1970 epoch, and formats a
 * DateTime as a mail-style date string. The Unix helpers build the epoch without a DateTimeKind,
 * and DateTime subtraction and addition ignore Kind.
 */
using System;

namespace CyneTra
{
	public static class CyneTraDate
	{
		/// <summary>
		/// Seconds in one day (24 * 3600).
		/// </summary>
		public static int DaySecCount = 86400;

		public static double UnixNow()
		{
			// Measured from UTC time, so the result does not depend on the machine's time zone.
			var t = DateTime.UtcNow - new DateTime(1970,1,1,0,0,0,0);
			return t.TotalSeconds;
		}

		/// <summary>
		/// The result is before 1970 for negative input; values outside the DateTime range make
		/// AddSeconds throw.
		/// </summary>
		public static DateTime UnixToDateTime(double unixt)
		{
			var dt = new DateTime(1970,1,1,0,0,0,0);
			dt = dt.AddSeconds(unixt);
			return dt;
		}

		/// <summary>
		/// The cast truncates toward zero, so 1.9 seconds after the epoch gives 1. A local-time
		/// argument is converted as if it were UTC.
		/// </summary>
		public static long DateTimeToUnix(DateTime dt)
		{
			var ts = dt - new DateTime(1970,1,1,0,0,0,0);
			return (long)ts.TotalSeconds;
		}

		public static string[] Days = { "Sun","Mon","Tue","Wed","Thu","Fri","Sat","Sun" };

		public static string[] Months = { "jan","feb","mar","apr","may","jun","jul","aug","sep","oct","nov","dec" };

		public static string ToEmailDate(DateTime dt)
		{
			var day = "";

			switch (dt.DayOfWeek)
			{
				case System.DayOfWeek.Monday:
					day = "Mon";
					break;
				case System.DayOfWeek.Tuesday:
					day = "Tue";
					break;
				case System.DayOfWeek.Wednesday:
					day = "Wed";
					break;
				case System.DayOfWeek.Thursday:
					day = "Thu";
					break;
				case System.DayOfWeek.Friday:
					day = "Fri";
					break;
				case System.DayOfWeek.Saturday:
					day = "Sat";
					break;
				case System.DayOfWeek.Sunday:
					day = "Sun";
					break;
			}

			// Month runs 1..12, so subtracting one indexes the 12-entry table: March (3) gives
			// index 2, which is "mar".
			var monthindex = Convert.ToInt32(dt.Month) - 1;
			var month = Months[monthindex];

			// Yields the day name, a comma, the unpadded day of month, the lowercase month, the
			// four-digit year and 24-hour time. The "zz" specifier gives the sign and hours of the
			// machine's local offset, and the literal "00" supplies its minutes.
			return day + dt.ToString(", d ") + month + " " + dt.ToString("yyyy HH:mm:ss zz") + "00";
		}
	}
}
