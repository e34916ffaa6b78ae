using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Diagnostic power that marks its owner as usable for testing.
    /// </summary>
    [OzA_NiceTypeName("Testing", ShortName = "Testing")]
    [OzA_Icon("OzIcon_manufacturing/001-maintenance.svg")]
    [OzA_Description("Allow testing of this item")]
    [DataContract(Name = "OzPowerTesting", Namespace = "Ozeki")]
    public class OzPowerTesting : OzPowerOfC
    {
    }
}
