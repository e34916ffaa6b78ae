/*
 * Offers a form-driven choice among the three time-based routing conditions (service period, day
 * of week, time of day), registering them before the base type adds its own registrations.
 */
namespace Ozeki;

[OzA_FormHeader(DescriptionLabel = "Please select the feature you wish to add to the condition.")]
public class OzGPC_TypeSelector_RoutingCondition_Time : OzTypeSelectorWithIcon
{
	protected override void RegisterChildTypes()
	{
		RegisterChildEntityType(typeof(OzRoutingCondition_ServicePeriod));
		RegisterChildEntityType(typeof(OzRoutingCondition_Day));
		RegisterChildEntityType(typeof(OzRoutingCondition_TimeOfDay));
		base.RegisterChildTypes();
	}
}
