/*
 * Defines two OzQueue subclasses whose overrides only forward to the base class, so they behave as
 * plain queues under their own types. Their DataContract names are what serialization records, and
 * OzQueueOutSubmitAccepted is stored as OzQueueSent. Renaming either contract name changes how
 * saved data maps back to these types.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzQueuePostponed", Namespace = "Ozeki")]
    public class OzQueuePostponed : OzQueue
    {
        public OzQueuePostponed(OzQManager qm, OzQType qt) : base(qm, qt)
        {
        }
        protected override void CallOnItemDeleted(OzMessageDeliveryTask item, bool raiseEvent = true)
        {
            base.CallOnItemDeleted(item, raiseEvent);
        }
    }

    [DataContract(Name = "OzQueueSent", Namespace = "Ozeki")]
    public class OzQueueOutSubmitAccepted : OzQueue
    {        
        public OzQueueOutSubmitAccepted(OzQManager qm, OzQType qt) : base(qm, qt)
        {        
        }
        public override bool MasterRemove(OzManagedItem item, bool raiseEvent, bool DisposeAfterRemove)
        {                        
            return base.MasterRemove(item, raiseEvent, DisposeAfterRemove);
        }
    }    
}
