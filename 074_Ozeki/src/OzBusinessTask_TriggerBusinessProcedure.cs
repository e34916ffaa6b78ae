/*
 * Runnable task holding an event name that has no DataMember attribute. It is displayed as Send
 * e-mail and keeps the base execution.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Send e-mail")]
    [OzA_Icon("computer-pc.svg")]
    [OzA_Description("This is a step in a business procedure")]
    [DataContract(Namespace = "Ozeki", Name = "OzBusinessTask_TriggerBusinessProcedure")]
    public class OzBusinessTask_TriggerBusinessProcedure : OzBusinessTask
    {
        public String EventName;
    }
}
