/*
 * Limits routing to an absolute date-time range, comparing the local clock with FromDateTime and
 * ToDateTime, inclusive at both ends. Both bounds start at sentinel values. The condition only
 * counts as configured, and can only match, once both bounds have been changed from those values.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki;

[OzA_NiceTypeName("Service period")]
[OzA_Icon("ConditionServicePeriod.svg")]
[OzA_Description("Select a start date and end date to specify a period when this routing condition should be used.<BR><BR>This is a great method to run a service, such as a voting game in a specified period of time.")]
[OzA_FormHeader(DescriptionLabel = "Select the service period of the messages to be routed by providing the date and time.")]
[DataContract(Name = "OzRoutingCondition_ServicePeriod", Namespace = "Ozeki")]
public class OzRoutingCondition_ServicePeriod : OzRoutingCondition_Time
{
	/// <summary>
	/// Sentinel for an unset start; Configured compares against it.
	/// </summary>
	private static DateTime defaultFrom = new DateTime(1901, 1, 1);

	/// <summary>
	/// Sentinel for an unset end, 59 seconds below DateTime.MaxValue; Configured compares against
	/// it.
	/// </summary>
	private static DateTime maxdate = DateTime.MaxValue.AddSeconds(-59.0);

	public OzRoutingCondition_ServicePeriod()
	{
		FromDateTime = defaultFrom;
		ToDateTime = maxdate;
	}

	protected override string GetName()
	{
		if (!Configured())
		{
			return "No service period configured.";
		}
		return "Service period: " + FromDateTime.ToString() + " - " + ToDateTime.ToString();
	}

	[OzA_Form("FromDate", Label = "Start date", GroupBox = "Service period", TabPage = "General", Order = 73, Popup = "Enter a valid date.")]
	[DataMember]
	public DateTime FromDateTime { get; set; }

	[OzA_Form("ToDate", Label = "End date", Order = 75, GroupBox = "Service period", TabPage = "General")]
	[DataMember]
	public DateTime ToDateTime { get; set; }

	public override bool Match(OzMessage? env)
	{
		// An unconfigured period never matches, rather than matching all times.
		if (!Configured())
		{
			return false;
		}
		DateTime now = DateTime.Now;
		if (now >= FromDateTime && now <= ToDateTime)
		{
			return true;
		}
		return false;
	}

	public override bool Configured()
	{
		// Changing only one bound leaves the condition unconfigured, so Match returns false for
		// it.
		if (FromDateTime != defaultFrom)
		{
			return ToDateTime != maxdate;
		}
		return false;
	}
}
