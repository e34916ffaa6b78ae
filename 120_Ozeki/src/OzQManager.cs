using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The message queues of one connection (one per OzQType: incoming, outbox, accepted,
    /// rejected, postponed, deleted ...). It moves tasks between them; the queues of connections
    /// that keep their data in files are stored under Communication/Queues/&lt;connection&gt;.
    /// </summary>
    [OzA_NiceTypeName("Queues")]
    [DataContract(Name = "OzQManager", Namespace = "Ozeki")]
    public class OzQManager : OzItemManager<OzQueue>
    {
        /// <summary>
        /// The connection the queues belong to.
        /// </summary>
        public OzC C { get; private set; }

        public OzQueue In { get { return GetQueueByType(OzQType.In); } }
        public OzQueue In_Processing_Failed { get { return GetQueueByType(OzQType.In_Processing_Failed); } }
        public OzQueue In_Processing_Postponed { get { return GetQueueByType(OzQType.In_Processing_Postponed); } }
        public OzQueueOutbox Out { get { return GetQueueByType(OzQType.Out) as OzQueueOutbox; } }
        public OzQueue Out_Submit_Accepted { get { return GetQueueByType(OzQType.Out_Submit_Accepted); } }
        public OzQueue Out_Submit_Accepted_Delivered { get { return GetQueueByType(OzQType.Out_Submit_Accepted_Delivered); } }
        public OzQueue Out_Submit_Accepted_DeliveryFailed { get { return GetQueueByType(OzQType.Out_Submit_Accepted_DeliveryFailed); } }
        public OzQueue Out_Submit_Rejected { get { return GetQueueByType(OzQType.Out_Submit_Rejected); } }
        public OzQueue Out_Submit_Postponed { get { return GetQueueByType(OzQType.Out_Submit_Postponed); } }
        public OzQueue Deleted { get { return GetQueueByType(OzQType.Deleted); } }

        private static readonly OzQType[] QueueTypes =
        {
            OzQType.In,
            OzQType.In_Processing_Failed,
            OzQType.In_Processing_Postponed,
            OzQType.Out,
            OzQType.Out_Submit_Accepted,
            OzQType.Out_Submit_Accepted_Delivered,
            OzQType.Out_Submit_Accepted_DeliveryFailed,
            OzQType.Out_Submit_Rejected,
            OzQType.Out_Submit_Postponed,
            OzQType.Deleted
        };

        /// <summary>
        /// Binds the manager to its connection; the queue list is ready at once, so OnLoadCompleted
        /// is raised before this returns.
        /// </summary>
        public void Setup(OzC c)
        {
            C = c;
            QualifiedName = (c == null ? "" : c.ID) + "/Queues";
            CallOnLoadCompleted();
        }

        /// <summary>
        /// Creates the queues that do not exist yet; for a connection that keeps its data in files
        /// each new queue is made persistent (and loads what it stored before).
        /// </summary>
        public void CreateQueues()
        {
            foreach (OzQType qt in QueueTypes)
            {
                if (GetQueueByType(qt) != null)
                {
                    continue;
                }
                OzQueue q = createQueue(qt);
                Add(q);
                if (C != null && C.IsPersistent() == OzPersistanceType.Files)
                {
                    q.MakePersistent("Communication", "Queues", C.ID, qt.ToString(), "task_");
                }
            }
        }

        private OzQueue createQueue(OzQType qt)
        {
            switch (qt)
            {
                case OzQType.Out:
                    return new OzQueueOutbox(this, qt);
                case OzQType.Out_Submit_Accepted:
                    return new OzQueueOutSubmitAccepted(this, qt);
                case OzQType.In_Processing_Postponed:
                case OzQType.Out_Submit_Postponed:
                    return new OzQueuePostponed(this, qt);
                case OzQType.Deleted:
                    return new OzQueueDeleted(this, qt);
                default:
                    return new OzQueue(this, qt);
            }
        }

        private readonly Dictionary<OzQType, OzQueue> _byType = new Dictionary<OzQType, OzQueue>();

        public OzQueue GetQueueByType(OzQType qt)
        {
            lock (_byType)
            {
                OzQueue q;
                return _byType.TryGetValue(qt, out q) ? q : null;
            }
        }

        protected override void CallOnItemAdded(OzQueue item)
        {
            lock (_byType)
            {
                // A named queue (CreateQ) of a type does not take the place of the type's queue.
                if (!_byType.ContainsKey(item.QType))
                    _byType[item.QType] = item;
            }
            base.CallOnItemAdded(item);
        }

        protected override void CallOnItemDeleted(OzQueue item, bool raiseEvent = true)
        {
            lock (_byType)
            {
                OzQueue q;
                if (_byType.TryGetValue(item.QType, out q) && q == item)
                {
                    _byType.Remove(item.QType);
                }
            }
            base.CallOnItemDeleted(item, raiseEvent);
        }

        public OzQueue GetQueueByName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            return Select().Query().FirstOrDefault(q => q.Name == name || q.QualifiedName == name);
        }

        public void MoveTask(OzQueue from, OzQueue to, OzMessageDeliveryTask task)
        {
            MoveTasks(from, to, new List<OzMessageDeliveryTask>() { task });
        }

        /// <summary>
        /// Takes the tasks out of one queue (raising its deleted events) and puts them into the
        /// other.
        /// </summary>
        public void MoveTasks(OzQueue from, OzQueue to, List<OzMessageDeliveryTask> tasks)
        {
            if (tasks == null || to == null)
            {
                return;
            }
            foreach (OzMessageDeliveryTask task in tasks.ToList())
            {
                if (task == null)
                {
                    continue;
                }
                if (from != null && from != to)
                {
                    from.MasterRemove(task, true, false);
                }
                string error;
                if (!to.TryAdd(task, out error))
                {
                    OzLogger.Log(LogSource, LogLevel.Warning, "Could not move task " + task.ID + " to " + to.ToString() + ". " + error);
                }
            }
        }

        /// <summary>
        /// A named queue (e.g. a mail folder), by its key; the existing one when the key is taken.
        /// For a connection that keeps its data in files it is stored under
        /// Communication/Queues/&lt;connection&gt;/&lt;key&gt;.
        /// </summary>
        public OzQueue CreateQ(string key, OzQType type)
        {
            OzQueue q = this[key];
            if (q != null)
            {
                return q;
            }
            q = new OzQueue(this, type) { ID = key, Name = key };
            Add(q);
            if (C != null && C.IsPersistent() == OzPersistanceType.Files)
            {
                q.MakePersistent("Communication", "Queues", C.ID, key, "task_");
            }
            return q;
        }

        /// <summary>
        /// Removes the named queue and deletes its stored tasks.
        /// </summary>
        public void DeleteQ(string key)
        {
            OzQueue q = this[key];
            if (q == null)
            {
                return;
            }
            Remove(q, false);
            q.PersistentStorage.Dispose();
        }

        /// <summary>
        /// Gives the queue a new key: a queue of the new key takes its tasks (stored in its own
        /// place), tags and name, and the old queue with its stored tasks is deleted.
        /// </summary>
        public OzQueue RenameQ(string oldKey, string newKey)
        {
            OzQueue old = this[oldKey];
            if (old == null || ContainsKey(newKey))
            {
                return null;
            }
            OzQueue renamed = CreateQ(newKey, old.QType);
            renamed.Tags.AddTag(old.Tags.GetTagsCopy());
            MoveTasks(old, renamed, old.Select().Query());
            UpdateItem(renamed);
            DeleteQ(oldKey);
            return renamed;
        }

        /// <summary>
        /// The connection is being uninstalled: the stored tasks of its queues are deleted.
        /// </summary>
        public void PrepareForUninstall()
        {
            foreach (OzQueue q in Select().Query())
            {
                try
                {
                    q.PersistentStorage.Dispose();
                }
                catch (Exception ex)
                {
                    OzLogger.Log(LogSource, LogLevel.Warning, "Could not delete the stored tasks of " + q.ToString() + ". " + ex.Message);
                }
            }
        }

        public override string ToString()
        {
            return "Queues of " + (C == null ? "" : C.ID);
        }
    }
}
