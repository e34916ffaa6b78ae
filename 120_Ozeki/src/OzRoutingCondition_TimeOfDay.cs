/*
 * Allows routing only inside a daily clock window from NotBefore to NotAfter, and the window may
 * cross midnight. IsValid uses only the hour and minute of the two stored DateTimes. It converts
 * them and the current local time to minutes since midnight, adding a day wherever a value falls
 * before the start. The constructor sets the full-day window 00:00 to 23:59, which Configured
 * treats as unset.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki;

[OzA_NiceTypeName("Time of day")]
[OzA_Icon("ConditionServicePeriod.svg")]
[OzA_Description("Select the time period of the messages to be routed.")]
[OzA_FormHeader(DescriptionLabel = "Select the time period of the messages to be routed.")]
[DataContract(Name = "OzRoutingCondition_TimeOfDay", Namespace = "Ozeki")]
public class OzRoutingCondition_TimeOfDay : OzRoutingCondition_Time
{
	[OzA_Form("DateTimeEarliest", GroupBox = "Time of day", Type = typeof(OzGPC_DateTimePicker), InitParameters =
	[
		DateTimeType.Time
	], Label = "Earliest time", Description = "Please specfiy the time interval when communication is allowed:", Order = 80, TabPage = "General")]
	[DataMember]
	public DateTime NotBefore { get; set; }

	/// <summary>
	/// Backing field for NotAfter; its setter may store a value one day later than the one
	/// assigned.
	/// </summary>
	private DateTime _latest;

	[OzA_Form("DateTimeLatest", GroupBox = "Time of day", Type = typeof(OzGPC_DateTimePicker), InitParameters =
	[
		DateTimeType.Time
	], Label = "Latest time", Order = 81, TabPage = "General")]
	[DataMember]
	public DateTime NotAfter
	{
		get
		{
			return _latest;
		}
		set
		{
			// A latest time before NotBefore is an overnight window and is moved to the next day.
			// NotBefore should be set before NotAfter so the comparison uses the current earliest
			// value; the constructor keeps that order.
			if (value < NotBefore)
			{
				value = value.AddDays(1.0);
			}
			_latest = value;
		}
	}

	public OzRoutingCondition_TimeOfDay()
	{
		DateTime start = DateTime.Now;
		// Subtracting the hour, minute, second and millisecond components of now brings start back
		// to today's midnight.
		start = start.AddHours(0 - start.Hour);
		start = start.AddMinutes(0 - start.Minute);
		start = start.AddSeconds(0 - start.Second);
		start = start.AddMilliseconds(0 - start.Millisecond);
		// Midnight plus one day minus one minute gives 23:59 on the same day, so the default
		// window is 00:00 to 23:59.
		DateTime end = start + TimeSpan.FromDays(1.0) - TimeSpan.FromMinutes(1.0);
		NotBefore = start;
		NotAfter = end;
	}

	protected override string GetName()
	{
		return "Time: " + this?.ToString();
	}

	/// <summary>
	/// Ignores the message and discards the elapsed value.
	/// </summary>
	public override bool Match(OzMessage? env)
	{
		int elapsed;
		return IsValid(out elapsed);
	}

	public override bool Configured()
	{
		// Only the exact 00:00 to 23:59 window counts as unset; seconds are not compared.
		if (NotBefore.Hour == 0 && NotBefore.Minute == 0 && NotAfter.Hour == 23)
		{
			return NotAfter.Minute != 59;
		}
		return true;
	}

	public bool IsValid(out int elapsed)
	{
		bool valid = false;
		elapsed = 0;
		int start = 0;
		int end = 0;
		int now = 0;
		DateTime n = DateTime.Now;
		DateTime earliest = NotBefore;
		DateTime latest = NotAfter;
		// Identical start and end DateTimes, compared to the tick, are treated as an always-open
		// window.
		if (earliest == latest)
		{
			return true;
		}
		start = 60 * earliest.Hour + earliest.Minute;
		// If latest's clock time is before earliest's, it is moved into the next day. For example,
		// earliest 22:00 (start 1320) with latest 06:00 gives end = 360 + 1440 = 1800.
		end = ((earliest.Hour <= latest.Hour && (earliest.Hour != latest.Hour || earliest.Minute <= latest.Minute)) ? (60 * latest.Hour + latest.Minute) : (60 * latest.Hour + latest.Minute + 1440));
		// The current time gets the same shift when it is earlier than the start. In that example,
		// at 02:00 now = 120 + 1440 = 1560, which lies inside 1320..1800.
		now = ((earliest.Hour <= n.Hour && (earliest.Hour != n.Hour || earliest.Minute <= n.Minute)) ? (60 * n.Hour + n.Minute) : (60 * n.Hour + n.Minute + 1440));
		if (start <= now && now <= end)
		{
			valid = true;
		}
		// Because now is shifted forward whenever it precedes start, elapsed is never positive: it
		// is minus the minutes since the latest start. With start 22:00 at 21:00, now becomes 2700
		// and elapsed is -1380.
		elapsed = start - now;
		return valid;
	}

	public override string? ToString()
	{
		// Shows only hours and minutes, the same parts IsValid compares, e.g. "Time invertal:
		// 22:00 - 06:00".
		return "Time invertal: " + NotBefore.ToString("HH:mm") + " - " + NotAfter.ToString("HH:mm");
	}
}
