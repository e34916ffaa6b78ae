namespace Ozeki;

/// <summary>
/// Provides the base type for routing conditions, enabling message pattern matching and configuration checks for routing decisions.
/// </summary>
[OzA_NiceTypeName("Condition")]
[System.Runtime.Serialization.KnownType("GetTypes")]
[System.Runtime.Serialization.DataContract(Name = "OzRoutingCondition", Namespace = "Ozeki")]
public class OzRoutingCondition : OzManagedItem {
    /// <summary>
    /// All types derived from this class, found once by reflection so data contract serialization
    /// knows every condition type.
    /// </summary>
    static readonly Type[] routingTypes;

    /// <summary>
    /// Gets the name associated with the routing condition via the virtual GetName method, allowing derived classes to override it. Returns null by default.
    /// </summary>
    [OzA_List("Name")]
    public string? Name => GetName();

    /// <summary>
    /// Returns an array of Type objects associated with this instance.
    /// </summary>
    [OzA_DoNotObfuscate]
    static Type[] GetTypes() {
        // Referenced by name from the KnownType attribute, so renaming it breaks serialization of
        // derived conditions.
        return routingTypes;
    }

    static OzRoutingCondition() {
        routingTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzRoutingCondition), true);
    }

    /// <summary>
    /// Returns the name of this routing condition. Derived classes can override this method to provide a custom name.
    /// </summary>
    protected virtual string? GetName() {
        return null;
    }

    /// <summary>
    /// Initializes a new routing condition.
    /// </summary>
    public OzRoutingCondition() { }

    /// <summary>
    /// Determines whether the given message matches the routing condition.
    /// </summary>
    public virtual bool Match(OzMessage env) {
        // The base condition matches every message.
        return true;
    }

    /// <summary>
    /// Checks whether the routing condition is properly configured.
    /// </summary>
    public virtual bool Configured() {
        // The base condition reports itself as not configured; derived types decide when their
        // settings suffice.
        return false;
    }
}
