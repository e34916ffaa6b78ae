/*
 * Common base for the day, time-of-day and service-period conditions, adding no behaviour of its
 * own.
 */
using System.Runtime.Serialization;

namespace Ozeki;

[OzA_Icon("ConditionServicePeriod.svg")]
[OzA_NiceTypeName("Time")]
[DataContract(Name = "OzRoutingCondition_Time", Namespace = "Ozeki")]
public class OzRoutingCondition_Time : OzRoutingCondition
{
	public OzRoutingCondition_Time()
	{
	}
}
