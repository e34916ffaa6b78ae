/*
 * Runnable task shown as Step; it adds nothing to OzBusinessTask and does not override execution.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Step")]
    [OzA_Icon("computer-pc.svg")]
    [OzA_Description("This is a step in a business procedure")]
    [DataContract(Namespace = "Ozeki", Name = "OzBusinessTask_LoginOrCreateValmeNia")]
    public class OzBusinessTask_LoginOrCreateValmeNia : OzBusinessTask
    {
    }
}
