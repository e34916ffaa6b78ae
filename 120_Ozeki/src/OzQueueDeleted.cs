/*
 * The deleted-messages queue, whose grid removes selected tasks from the item manager instead of
 * moving them into this same queue.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzQueueDeleted", Namespace = "Ozeki")]
    public class OzQueueDeleted : OzQueue
    {
        public OzQueueDeleted(OzQManager qm, OzQType qt)
            : base(qm, qt)
        {
        }

        public override OzGPC_Grid<OzMessageDeliveryTask> Grid(OzEntityDescription entityDescription = null, Expression<Func<OzMessageDeliveryTask, bool>> filter = null)
        {
            return new OzGPC_Queue_Grid_Deleted(this, entityDescription);
        }
    }
}
