using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Group of the diagnostic powers in the power selector; the powers themselves are registered
    /// under it and it is never created.
    /// </summary>
    [OzA_NiceTypeName("Diagnostics")]
    [OzA_Icon("OzIcon_manufacturing/001-maintenance.svg")]
    [OzA_Description("Diagnostic powers")]
    [DataContract(Name = "OzPowerDiagnostics", Namespace = "Ozeki")]
    public abstract class OzPowerDiagnostics : OzPower
    {
    }
}
