using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Group of the security powers in the power selector; the powers themselves are registered
    /// under it and it is never created.
    /// </summary>
    [OzA_NiceTypeName("Security")]
    [OzA_Icon("TwoUsers_top_menu.svg")]
    [OzA_Description("Security related powers")]
    [DataContract(Name = "OzPowerSecurity", Namespace = "Ozeki")]
    public abstract class OzPowerSecurity : OzPower
    {
    }
}
