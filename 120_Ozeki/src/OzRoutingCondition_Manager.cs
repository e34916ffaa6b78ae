namespace Ozeki;
using System.Runtime.Serialization;

/// <summary>
/// Represents a manager for routing conditions, handling creation and storage of condition entries.
/// </summary>
[DataContract(Name = "OzRoutingCondition_Manager", Namespace = "Ozeki")]
public class OzRoutingCondition_Manager : OzItemManagerOrdered<OzRoutingCondition> {
    /// <summary>
    /// Represents a manager for routing conditions that inherits from the ordered item manager.
    /// </summary>
    public OzRoutingCondition_Manager() {
        // A new manager always starts with one entry of each built-in condition type.
        Add(CreateDefaultEntries());
    }

    /// <summary>
    /// Creates a default list of routing conditions.
    /// </summary>
    public override List<OzRoutingCondition> CreateDefaultEntries() {
        // This order fixes the default order of the conditions in the ordered manager.
        return new List<OzRoutingCondition> {
            new OzRoutingCondition_From(),
            new OzRoutingCondition_To(),
            new OzRoutingCondition_Text(),
            new OzRoutingCondition_Day(),
            new OzRoutingCondition_TimeOfDay(),
            new OzRoutingCondition_ServicePeriod(),
            new OzRoutingCondition_ContainsTag()
        };
    }
}
