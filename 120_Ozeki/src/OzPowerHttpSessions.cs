using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Diagnostic power for the HTTP sessions of its owner.
    /// </summary>
    [OzA_NiceTypeName("HTTP sessions", ShortName = "Sessions")]
    [OzA_Icon("OzIcon_manufacturing/001-maintenance.svg")]
    [OzA_Description("HTTP sessions of this item")]
    [DataContract(Name = "OzPowerHttpSessions", Namespace = "Ozeki")]
    public class OzPowerHttpSessions : OzPowerOfC
    {
    }
}
