/*
 * A message queue: an item manager of delivery tasks, tied to a queue manager and a queue type.
 * Moves are delegated to the manager's MoveTasks with this queue as the source, and a single task
 * is first wrapped in a list. The qualified name joins the manager's C.ID with the nice name of
 * the type, and it is set whenever a manager is assigned. MasterRemove never disposes the removed
 * task, whatever the caller requests.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzQueue", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Queue")]
    public class OzQueue : OzItemManager<OzMessageDeliveryTask>
    {
        /// <summary>
        /// Qm is not a data member, so it stays null after deserialization until SetQueueManager
        /// runs.
        /// </summary>
        public OzQManager Qm;
        [DataMember]
        public OzQType QType;

        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        [OzA_List("Name")]
        public override string DisplayName { get { return QualifiedName; } }

        OzTags _tagProvider;

        [DataMember]
        [OzA_Fork(OzA_Fork.ForkMode.CopyReference)]
        [OzA_SQLColumn("Tags", DataType = OzDataType.Int)]
		public OzTags Tags { get { return _tagProvider == null ? _tagProvider = new OzTags() : _tagProvider; } set { _tagProvider = value; } }

        /// <summary>
        /// The entity description is passed through, and the filter argument is not used.
        /// </summary>
        public override OzGPC_Grid<OzMessageDeliveryTask> Grid(OzEntityDescription entityDescription = null, Expression<Func<OzMessageDeliveryTask, bool>> filter = null)
        {
            return new OzGPC_Queue_Grid(this, entityDescription);
        }

        public void Move(OzQueue to, OzMessageDeliveryTask task)
        {
            Move(to, new List<OzMessageDeliveryTask>() { task });
        }

        public void Move(OzQueue to, List<OzMessageDeliveryTask> tasks)
        {
            Qm.MoveTasks(this, to, tasks);
        }

        public override bool MasterRemove(OzMessageDeliveryTask item, bool raiseEvent, bool DisposeAfterRemove)
        {
            return base.MasterRemove(item, raiseEvent, false);
        }

        public override string ToString()
        {
            // Example: an outbox queue whose manager's C.ID is "A" gives "Outbox Q of A", while a
            // queue without a manager or C gives just the type plus " Q".
            return QType.ToString() + " Q" + (Qm == null || Qm.C == null ? "" : " of " + Qm.C.ID);
        }

        public OzQueue()
        {
            QType = OzQType.None;
            Name = OzA_NiceTypeName.Get(QType);
        }

        public OzQueue(OzQManager qm, OzQType qt) : this()
        {
            QType = qt;
            Name = OzA_NiceTypeName.Get(QType);
            SetQueueManager(qm);
        }

        /// <summary>
        /// This method is sealed, so subclasses add their own initialization through
        /// InitLoadedOrCreated2.
        /// </summary>
        protected sealed override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            InitLoadedOrCreated2(createAction);
        }

        protected virtual void InitLoadedOrCreated2(OzCreateAction createAction)
        {
        }

        /// <summary>
        /// qm must not be null. If qm.C is null, the qualified name becomes "/" followed by the
        /// type's nice name.
        /// </summary>
        public void SetQueueManager(OzQManager qm)
        {
            Qm = qm;
            var dispName = Qm.C == null ? "" : Qm.C.ID;
            QualifiedName = dispName + "/" + OzA_NiceTypeName.Get(QType);
        }
    }

}
