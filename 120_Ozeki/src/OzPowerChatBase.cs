using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Group of the chat powers in the power selector; the powers themselves are registered under
    /// it and it is never created.
    /// </summary>
    [OzA_NiceTypeName("Chat")]
    [OzA_Icon("OzIcon_manufacturing/024-hydraulic car.svg")]
    [OzA_Description("Chat related powers")]
    [DataContract(Name = "OzPowerChatBase", Namespace = "Ozeki")]
    public abstract class OzPowerChatBase : OzPower
    {
    }
}
