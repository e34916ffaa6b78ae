/*
 * Maps between a TimeSpan and the one-byte GSM SMS relative validity period. Successive byte
 * ranges encode 5-minute, 30-minute, day and week steps, and the two methods walk those ranges in
 * opposite directions.
 */
using System;

namespace CyneTra
{
	public static class CyneTraGsm
	{
		public static TimeSpan RelativeValidityPeriodFromGsmByte(byte validityPeriod)
		{
			// Bytes 197–255 count weeks, for example 200 → (200 - 192) * 7 = 56 days.
			if (validityPeriod > 196)
				return new TimeSpan((validityPeriod - 192) * 7, 0, 0, 0);
			// Bytes 168–196 count days, for example 170 → 4 days.
			if (validityPeriod > 167)
				return new TimeSpan(validityPeriod - 166, 0, 0, 0);
			// Bytes 144–167 add 30-minute steps after 12 hours, for example 150 → 12 h + 210 min =
			// 15 h 30 min.
			if (validityPeriod > 143)
				return new TimeSpan(12, (validityPeriod - 143) * 30, 0);
			// Bytes 0–143 are 5-minute steps starting at 5 minutes, for example 11 → 60 minutes.
			return new TimeSpan(0, (validityPeriod + 1) * 5, 0);
		}

		public static byte ValidityPeriodToGsmByte(TimeSpan value)
		{
			// Spans with no hours and at most one minute leave 0, which decodes to 5 minutes.
			byte result = 0;

			// The largest byte, 255, decodes to 63 weeks, which is 441 days.
			if (value.Days > 441)
				throw new ArgumentOutOfRangeException("value", value.Days, "Value must be not greater 441 days.");

			// Week and day ranges ignore hours and minutes and truncate, for example 45 days → 192
			// + 6 = 198, which is 6 weeks.
			if (value.Days > 30)
				result = (byte)(192 + value.Days / 7);
			else if (value.Days > 0)
				result = (byte)(166 + value.Days);
			else if (value.Hours >= 12)
				result = (byte)(143 + (value.Hours - 12) * 2 + value.Minutes / 30);
			else if (value.Hours > 0 || value.Minutes > 1)
				result = (byte)(value.Hours * 12 + value.Minutes / 5 - 1);

			return result;
		}
	}
}
