/*
 * Holds outgoing delivery tasks grouped by the connection ID they were routed through, in arrival
 * order, and hands them out in batches to the connection that submits them. Loading or adding a
 * task stamps it and registers it under its destination; tasks without usable routing go to the
 * rejected queue. PopMessagesForSubmission removes a batch, pacing releases by each message's
 * DelayAfter. Deleting a task unregisters it at its destination once no tasks remain for that ID.
 * Every access to the per-destination lists happens under a lock on _qualifiedDestinations.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Linq;

namespace Ozeki
{
    [DataContract(Name = "OzQueueOutbox", Namespace = "Ozeki")]
    public class OzQueueOutbox : OzQueue
    {
        public OzConstraint_ProtectedItems<OzMessageDeliveryTask> Protected;

        /// <summary>
        /// Pacing state shared by all destinations: the tick count of the last release and the
        /// pause in milliseconds that follows it.
        /// </summary>
        private long lastSent = 0;
        private int lastSleepDelay = 0;
        /// <summary>
        /// Maps a routed connection ID to its waiting tasks in arrival order; this object is also
        /// the lock for all list access.
        /// </summary>
        private Dictionary<string, List<OzMessageDeliveryTask>> _qualifiedDestinations;
        /// <summary>
        /// Subset of the IDs whose routed connection is an OzC_Any, used by getQualifiedQueueID to
        /// offer their tasks to other matching connections.
        /// </summary>
        private Dictionary<string, OzC> _qualifiedAnyDestinations;

        public OzQueueOutbox(OzQManager qm, OzQType qt) : base(qm, qt)
        {
        }

        protected sealed override void InitLoadedOrCreated2(OzCreateAction createAction)
        {
            Protected = new OzConstraint_ProtectedItems<OzMessageDeliveryTask>();
            AddConstraint(Protected);
            _qualifiedDestinations = new Dictionary<string, List<OzMessageDeliveryTask>>();
            _qualifiedAnyDestinations = new Dictionary<string, OzC>();
        }

        private List<OzMessageDeliveryTask> registerForQualifiedDestinations(IEnumerable<OzMessageDeliveryTask> tasks)
        {
            List<OzMessageDeliveryTask> succeeded = new List<OzMessageDeliveryTask>();
            List<OzMessageDeliveryTask> failedToRegister = new List<OzMessageDeliveryTask>();
            lock (_qualifiedDestinations)
            {
                foreach (var task in tasks)
                {
                    if (addQualifiedDestination(task))
                        succeeded.Add(task);
                    else
                        failedToRegister.Add(task);
                }
            }
            // Rejected tasks are moved after the lock is released. For example, three loaded tasks
            // where one has no RoutingResult give two returned tasks and one moved to
            // Out_Submit_Rejected.
            if (failedToRegister.Count > 0)
                Qm.MoveTasks(this, Qm.Out_Submit_Rejected, failedToRegister);

            return succeeded;
        }

        private void updateOutboxAddedTimeStamp(IEnumerable<OzMessageDeliveryTask> items)
        {
            foreach (var task in items)
            {
                task.AddedToOutboxTimeStamp = OzDateTime.Now;
            }
        }

        public void ClearOutbox()
        {
            lock (_qualifiedDestinations)
            {
                Clear(true, true);
            }
        }

        public override void CallOnItemsLoaded(IEnumerable<OzMessageDeliveryTask> tasks)
        {
            updateOutboxAddedTimeStamp(tasks);
            // Only tasks that registered reach the base handler, so it never sees tasks that were
            // moved to the rejected queue.
            var succeeded = registerForQualifiedDestinations(tasks);
            base.CallOnItemsLoaded(succeeded);
        }

        protected override void CallOnItemAdded(OzMessageDeliveryTask task)
        {
            task.AddedToOutboxTimeStamp = OzDateTime.Now;
            List<OzMessageDeliveryTask> tasks = new List<OzMessageDeliveryTask>() { task };
            registerForQualifiedDestinations(tasks);
            base.CallOnItemAdded(task);
        }

        protected override void CallOnItemDeleted(OzMessageDeliveryTask task, bool raiseEvent = true)
        {
            // True means the list for this connection ID is now empty or absent, so
            // UnregisterAtDestination runs only once nothing remains queued for it.
            if (removeQualifiedDestination(task))
                Qm.C.Msg.UnregisterAtDestination(task);
            base.CallOnItemDeleted(task, raiseEvent);
            
            //Try load another item. This is needed because the message could be delayed in the inmemory manager. In this case a new message will not be loaded automatically.                                                               
            Qm.C.Msg.storeForLater_loadNextBatch();
        }

        public OzMessageDeliveryTask[] PopMessagesForSubmission(OzC dest, int batchSize)
        {
            int batchSizes = batchSize;
            lock (_qualifiedDestinations)
            {
                string queueID = getQualifiedQueueID(dest);
                // Null means nothing waits for dest; an empty array below means tasks are waiting
                // but pacing holds them back.
                if (queueID == null)
                    return null;
                if (!(_qualifiedDestinations.ContainsKey(queueID)))
                    return null;
                var itemList = _qualifiedDestinations[queueID];
                if (itemList.Count == 0)
                    return null;

                // The batch is capped at the list length. Zero yields an empty array, and a
                // negative batchSize makes GetRange throw.
                if (itemList.Count < batchSizes) batchSizes = itemList.Count;
                var itemAtEngineCore = itemList.GetRange(0, batchSizes);
                List<OzMessageDeliveryTask> taskList = new List<OzMessageDeliveryTask>();
                foreach (var t in itemAtEngineCore)
                {
                    // Example with batchSize 10, a list of four, and the second task having
                    // DelayAfter 5 with no pause in force: task one is released; task two is
                    // released and starts a 5000 ms pause; task three hits the pause and ends the
                    // loop. Two tasks are returned and two stay in the list.
                    if (shouldSleep(t))                    
                    {
                        break;                        
                    }                    
                    taskList.Add(t);
                }
              
                if (taskList.Count == 0)
                {
                    return new OzMessageDeliveryTask[0];
                }                 
                else
                {
                    // Released tasks are always a prefix of the list, so removing by count drops
                    // exactly those tasks.
                    itemList.RemoveRange(0, taskList.Count);
                }                                         

                foreach (var t in taskList)
                {
                    // QueuedOut is cleared first so that removeQualifiedDestination skips its list
                    // removal for these tasks, which RemoveRange already took out.
                    t.QueuedOut = false;
                    MasterRemove(t, true, false);
                }

                return taskList.ToArray();
            }
        }

        /// <summary>
        /// Must be called under the _qualifiedDestinations lock. The exact ID is used only when its
        /// list is non-empty; otherwise the first OzC_Any that accepts dest and has pending tasks
        /// wins, in dictionary order.
        /// </summary>
        private string getQualifiedQueueID(OzC dest)
        {
            string originalKey = dest.ID;
            if (_qualifiedDestinations.ContainsKey(originalKey) && _qualifiedDestinations[originalKey].Count > 0)
            {
                return originalKey;
            }
            else
            {
                foreach (var destQueue in _qualifiedAnyDestinations.Values)
                {
                    // Every value in _qualifiedAnyDestinations was stored only when its connection
                    // is an OzC_Any, so this cast holds.
                    OzC_Any anyDest = (OzC_Any)destQueue;
                    if (anyDest.isPossibleDestination(dest) && _qualifiedDestinations.ContainsKey(anyDest.ID) && _qualifiedDestinations[anyDest.ID].Count > 0)
                        return anyDest.ID;
                }
            }
            return null;
        }

        public void SortQualifiedDestinationQueues()
        {
            lock (_qualifiedDestinations)
            {
                try
                {
                    // The loop runs over a copy, so assigning sorted lists back into
                    // _qualifiedDestinations does not change the collection being enumerated.
                    // OrderBy is stable, so tasks with equal CreateAction keep their arrival
                    // order.
                    var notifyDictionary = _qualifiedDestinations.ToDictionary(entry => entry.Key, entry => entry.Value);

                    Parallel.ForEach(notifyDictionary, kvp =>
                    {
                        var orderByDestKey = kvp.Key;
                        var orderedList = kvp.Value.OrderBy(o => o.Message.CreateAction).ToList();
                        this._qualifiedDestinations[orderByDestKey] = orderedList;
                    });
                }
                catch { }
            }      
        }

        /// <summary>
        /// Clamps a delay to the range 0 to 90 seconds: -3 gives 0, 45 stays 45 and 300 gives 90.
        /// </summary>
        private int toValidSleepDelay(int sleepinseconds)
        {
            if (sleepinseconds < 0)
                return 0;
            else
            {
                if (sleepinseconds > 90)
                    return 90;
                else
                {
                    return sleepinseconds;
                }
            }

        }
        private bool shouldSleep(OzMessageDeliveryTask task)
        {
            long now = Environment.TickCount;            
            // TickCount counts milliseconds and wraps around. Subtracting as int and comparing as
            // uint still gives the elapsed time across the wrap: lastSent at int.MaxValue - 100
            // and now at int.MinValue + 200 give 301 ms.
            if(lastSleepDelay > 0 && unchecked((uint)((int)now - (int)lastSent)) < (uint)lastSleepDelay)
            {              
                return true;
            }
            // Once the pause has run out it is cleared. Each released task resets lastSent, so any
            // later DelayAfter counts from this release.
            lastSleepDelay = 0;

            lastSent = now;
            int sleepdelay = task.Message.DelayAfter;
            if (sleepdelay <= 0)
            {               
                return false;
            }
            
            // The delay applies after this task, not before it: a DelayAfter of 120 is clamped to
            // 90 and blocks further releases for 90000 ms.
            lastSleepDelay = toValidSleepDelay(sleepdelay) * 1000;
            
            return false;
        }

        public List<string> GetQualifiedDestinations()
        {
            lock (_qualifiedDestinations)
            {
                List<string> qualifiedDestinations = new List<string>();
                // Keys are never removed in this class, so destinations whose lists have emptied
                // are filtered out here.
                var keysCopy = _qualifiedDestinations.Keys.ToArray();
                foreach (string key in keysCopy)
                {
                    if (_qualifiedDestinations[key].Count > 0)
                        qualifiedDestinations.Add(key);
                }
                return qualifiedDestinations;
            }
        }

        private bool addQualifiedDestination(OzMessageDeliveryTask task)
        {
            // The caller must hold the _qualifiedDestinations lock. A task without a RoutingResult
            // is noted in its delivery history and in the log, and reported as failed.
            if (task.RoutingResult == null)
            {
                string infomsg = "Although this task is in the outbox, it does not contain routing information.";
                task.Message.AddToDeliveryHistory(infomsg);                
                OzLogger.Log(LogSource, LogLevel.Error, infomsg + " Task: " + task.ToString());
                return false;                
            }
            task.QueuedOut = true;

            string routedDestinationCID = task.RoutingResult.ThroughConnectionID;
            // An existing list accepts the task without checking Through; only the first task for
            // an ID needs a connection that resolves.
            if (_qualifiedDestinations.ContainsKey(routedDestinationCID))
            {
                _qualifiedDestinations[routedDestinationCID].Add(task);
            }
            else
            {
                if (task.RoutingResult.Through == null)
                {
                    string infomsg = "Although this task is in the outbox, it's referenced destination cannot be found. The connection it was routed to might have been deleted.";
                    task.Message.AddToDeliveryHistory(infomsg);
                    OzLogger.Log(LogSource, LogLevel.Error, infomsg + " Task: " + task.ToString());
                    return false;
                }

                _qualifiedDestinations.Add(routedDestinationCID, new List<OzMessageDeliveryTask>(new[] { task }));

                if(typeof(OzC_Any).IsAssignableFrom(task.RoutingResult.Through.GetType()))
                {
                    _qualifiedAnyDestinations.Add(routedDestinationCID, task.RoutingResult.Through);
                }
            }
            return true;
        }

        private bool removeQualifiedDestination(OzMessageDeliveryTask task)
        {
            // Unrouted tasks return false, so nothing is unregistered for them. The lock is
            // re-entrant on the same thread, so a caller that already holds it does not block
            // here.
            if (task.RoutingResult == null || task.RoutingResult.Routed == false)
                return false;

            string routedDestinationCID = task.RoutingResult.ThroughConnectionID;
            lock (_qualifiedDestinations)
            {
                if (!(_qualifiedDestinations.ContainsKey(routedDestinationCID)))
                    return true;

                if (task.QueuedOut)
                    _qualifiedDestinations[routedDestinationCID].Remove(task);
                // For example, with a list [t1, t2], deleting t1 leaves one task and returns
                // false; deleting t2 then empties the list and returns true.
                if (_qualifiedDestinations[routedDestinationCID].Count() == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

        }
    }
}
