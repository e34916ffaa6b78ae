/*
 * Task type carrying an event name as a data member. It is displayed as Send e-mail and keeps the
 * base CreateTask.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Send e-mail")]
    [OzA_Icon("computer-pc.svg")]
    [OzA_Description("This is a step in a business procedure")]
    [DataContract(Namespace = "Ozeki", Name = "OzBusinessTaskType_TriggerBusinessProcedure")]
    public class OzBusinessTaskType_TriggerBusinessProcedure : OzBusinessTaskType
    {
        [DataMember]
        public String EventName;
    }
}
