/*
 * Holds the state of one running business procedure: when it was created, the entity and event
 * that started it, its task list, its GUI control, and a log source named after the controller.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Business procedure controller")]
    [OzA_Icon("computer-pc.svg")]
    [OzA_Description("This is a business procedure execution controller")]
    [DataContract(Namespace = "Ozeki", Name = "OzBusinessProcedureExecutionController")]
    public class OzBusinessProcedureExecutionController : OzManagedItemWithVisibleName
    {
        public DateTime Created;

        public OzBusinessEntity Initiator;
        public OzBusinessEvent InitiatorEvent;

        public OzTaskList TaskList;
        public OzGPC_TaskExecutionController<OzTask> GUI;

        public OzLogSource LogSource;

        public OzBusinessProcedureExecutionController()
        {
            Created = OzDateTime.Now;
            // The name is BP_ followed by the creation time in yyyyMMddHHmmss form, with a random
            // string appended. LogSource is created from Name, so Name must be set first.
            Name = "BP_" + Created.ToString("yyyyMMddHHmmss") + CyneTraStrings.RandomString();

            LogSource = OzLogSource.Create(Name);
        }
    }
}
