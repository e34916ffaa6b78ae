/*
 * Declares a serializable power type shown as "Power history" with an events icon; it adds nothing
 * to OzPower.
 */
namespace Ozeki {
    [OzA_Icon("events.svg")]
    [OzA_NiceTypeName("Power history", Plural = "History", ShortName = "History")]
    [System.Runtime.Serialization.DataContract(Name = "OzPowerEntityHistory", Namespace = "Ozeki")]
    public class OzPowerEntityHistory : OzPower {
    }
}
