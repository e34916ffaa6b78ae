/*
 * Task type shown as Login; it adds no fields and keeps the base CreateTask, which returns null.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Login")]
    [OzA_Icon("computer-pc.svg")]
    [OzA_Description("This is a step in a business procedure")]
    [DataContract(Namespace = "Ozeki", Name = "OzBusinessTaskType_LoginOrCreateValmeNia")]
    public class OzBusinessTaskType_LoginOrCreateValmeNia : OzBusinessTaskType
    {
    }
}
