/*
 * Restricts routing to chosen weekdays. Whenever Match runs, seven checkbox flags are compared
 * against the local clock's current day, and the message itself is ignored. All flags start true,
 * and the condition counts as configured only once at least one day has been unticked. ToString
 * lists the ticked days in the enum's Sunday-first order, and GetName prefixes that list for
 * display.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki;

[OzA_NiceTypeName("Day of week")]
[OzA_Icon("ConditionServicePeriod.svg")]
[OzA_Description("Select on which days the routing table should work.")]
[OzA_FormHeader(DescriptionLabel = "Select on which days the routing table should work.")]
[DataContract(Name = "OzRoutingCondition_Day", Namespace = "Ozeki")]
public class OzRoutingCondition_Day : OzRoutingCondition_Time
{
	[OzA_Form("DayMonday", GroupBox = "Day of week", Type = typeof(OzGPC_CheckBox), After = "Monday", Label = "", Description = "Communication can take place on the following days:", Order = 85, TabPage = "General")]
	[DataMember]
	public bool Monday { get; set; }

	[OzA_Form("DayTuesday", GroupBox = "Day of week", Type = typeof(OzGPC_CheckBox), After = "Tuesday", Label = "", Order = 86, TabPage = "General")]
	[DataMember]
	public bool Tuesday { get; set; }

	[OzA_Form("DayWednesday", GroupBox = "Day of week", Type = typeof(OzGPC_CheckBox), After = "Wednesday", Label = "", Order = 87, TabPage = "General")]
	[DataMember]
	public bool Wednesday { get; set; }

	[OzA_Form("DayThursday", GroupBox = "Day of week", Type = typeof(OzGPC_CheckBox), After = "Thursday", Label = "", Order = 88, TabPage = "General")]
	[DataMember]
	public bool Thursday { get; set; }

	[OzA_Form("DayFriday", GroupBox = "Day of week", Type = typeof(OzGPC_CheckBox), After = "Friday", Label = "", Order = 89, TabPage = "General")]
	[OzA_List("DayFriday")]
	[DataMember]
	public bool Friday { get; set; }

	[OzA_Form("DaySaturday", GroupBox = "Day of week", Type = typeof(OzGPC_CheckBox), After = "Saturday", Label = "", Order = 90, TabPage = "General")]
	[DataMember]
	public bool Saturday { get; set; }

	[OzA_Form("DaySunday", GroupBox = "Day of week", Type = typeof(OzGPC_CheckBox), After = "Sunday", Label = "", Order = 91, TabPage = "General")]
	[DataMember]
	public bool Sunday { get; set; }

	/// <summary>
	/// Cached once per type. Enum.GetValues returns the DayOfWeek values Sunday through Saturday,
	/// which fixes the order ToString prints.
	/// </summary>
	private static readonly Array _dayofWeek = Enum.GetValues(typeof(DayOfWeek));

	protected override string GetName()
	{
		// With only Monday and Friday ticked this gives "Days: Monday, Friday".
		return "Days: " + this?.ToString();
	}

	/// <summary>
	/// With every day enabled the condition matches at all times, which Configured treats as not
	/// configured.
	/// </summary>
	public OzRoutingCondition_Day()
	{
		Monday = true;
		Tuesday = true;
		Wednesday = true;
		Thursday = true;
		Friday = true;
		Saturday = true;
		Sunday = true;
	}

	/// <summary>
	/// The message is not inspected; the result depends only on the current local day.
	/// </summary>
	public override bool Match(OzMessage? env)
	{
		return IsValid();
	}

	public bool IsValid()
	{
		// Uses DateTime.Now, so the day boundary follows the host's local time zone.
		DayOfWeek day = DateTime.Now.DayOfWeek;
		return SelectDay(day);
	}

	private bool SelectDay(DayOfWeek dayOfWeek)
	{
		switch (dayOfWeek)
		{
		case DayOfWeek.Sunday:
			return Sunday;
		case DayOfWeek.Monday:
			return Monday;
		case DayOfWeek.Tuesday:
			return Tuesday;
		case DayOfWeek.Wednesday:
			return Wednesday;
		case DayOfWeek.Thursday:
			return Thursday;
		case DayOfWeek.Friday:
			return Friday;
		case DayOfWeek.Saturday:
			return Saturday;
		// Reached only for a value outside the seven named days, such as a cast integer; such a
		// day never matches.
		default:
			return false;
		}
	}

	public bool IsCheckedAll()
	{
		return Monday && Tuesday && Wednesday && Thursday && Friday && Saturday && Sunday;
	}

	public override bool Configured()
	{
		// Unticking any single day makes this true. Unticking all seven also counts as configured,
		// but then Match never succeeds.
		return !IsCheckedAll();
	}

	public override string? ToString()
	{
		List<string> list = new List<string>();
		// The cast holds because the cached array came from Enum.GetValues on DayOfWeek. With
		// Saturday and Sunday ticked the result is "Sunday, Saturday"; with none ticked it is an
		// empty string.
		DayOfWeek[] array = (DayOfWeek[])_dayofWeek;
		foreach (DayOfWeek day in array)
		{
			if (SelectDay(day))
			{
				list.Add(day.ToString());
			}
		}
		return string.Join(", ", list);
	}
}
