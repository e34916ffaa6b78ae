using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace Ozeki
{
	[OzA_NiceTypeName("Messaging")]
	[OzA_Icon("OzIcon_manufacturing/001-maintenance.svg")]
	[DataContract(Name = "OzPowerMessaging", Namespace = "Ozeki")]
	public class OzPowerMessaging : OzPowerOfC
	{
		/// <summary>
		/// Set true by StartMessaging_Init and false only by the constructor, so the setup in
		/// StartMessaging_Init runs once per instance, however often StartMessaging is called.
		/// </summary>
		bool _messagingInitialized = false;
		private bool OutboxRegisteredInEngine;
		
		/// <summary>
		/// Does nothing unless C.MessagingMode is Mod_Execute_Normal. The first call performs the
		/// one-time setup; every call then reopens the submit path, and in Out connection mode
		/// registers this instance with the delivery engine as a destination.
		/// </summary>
		public void StartMessaging()
		{
			if(C.MessagingMode != OzMessagingModeType.Mod_Execute_Normal) return;
			if(!_messagingInitialized) StartMessaging_Init();
			
			// sendIfIdle returns at once while this flag is set, and StopMessaging sets it, so
			// clearing it here is what lets this instance pull messages again after a stop.
			C.Busy.BusyFlag_In_EngineToC = false;
			if(C.ConnectionMode == OzConnectionMode.Out)
				MessagingConnectionUp();
		}
		
		/// <summary>
		/// The order matters: createQueueManager blocks until the queues exist, and
		/// resetDeliveryStateInOutbox reads Qm.Out, which would fail if it ran first.
		/// </summary>
		private void StartMessaging_Init()
		{
			// SetBusy and ClearBusy are paired with the same label, so the busy mark covers the
			// whole setup including the blocking wait inside createQueueManager.
			C.Busy.SetBusy("Messaging setup");
			_messagingInitialized = true;
			OutboxRegisteredInEngine = false;
			
			createQueueManager();
			resetMPM_Out_Log();
			resetMPM_In_Log();
			resetDeliveryStateInOutbox();
			GetReadyForSubmit();
			
			C.Busy.ClearBusy("Messaging setup");
		}
		
		private void resetDeliveryStateInOutbox()
		{
			// Runs in parallel over every task in the outbox; the per-task work is a single field
			// write, so the tasks do not depend on each other.
			Parallel.ForEach(Qm.Out.Select().Query(), (OzMessageDeliveryTask task) => {
			    resetEnvelopeDeliveryState(task);
			});
		}

		/// <summary>
		/// A progress value left over from before the restart would otherwise show tasks as partly
		/// sent although nothing is in flight.
		/// </summary>
		private void resetEnvelopeDeliveryState(OzMessageDeliveryTask task)
		{
			task.Progress = 0;
		}
		
		/// <summary>
		/// The busy flag is raised before the mode checks, so even when the later checks return
		/// early this instance stops pulling batches in sendIfIdle. Only in Out connection mode
		/// does it also unregister from the delivery engine.
		/// </summary>
		public void StopMessaging()
		{
			if(C == null) return;
			C.Busy.BusyFlag_In_EngineToC = true;
			
			if(C.MessagingMode != OzMessagingModeType.Mod_Execute_Normal) return;
			if(C.MessageThread == null) return;

			if(C.ConnectionMode == OzConnectionMode.Out)
				MessagingConnectionDown();
		}

		
		/// <summary>
		/// Swaps the addressing of the original: the reply comes from C.ID as both connection and
		/// address, and goes to the original message's FromConnection and FromAddress. Returns the
		/// new task's ID as produced by Out.
		/// </summary>
		public string Reply(OzMessage messageToReply, string replyText)
		{
			OzMessage answer = new OzMessage()
			{
				FromConnection = C.ID,
				FromAddress = C.ID,
				ToConnection = messageToReply.FromConnection,
				ToAddress = messageToReply.FromAddress,
				Text = replyText
			};
			
			return Out(answer);
		}

		/// <summary>
		/// Leaves both the target connection and the target address empty, so
		/// tryToDetermineToConnection does nothing and the destination is left entirely to
		/// OzRouter.
		/// </summary>
		public string Out(string messageText)
		{
			OzMessage m = new OzMessage(C.ID, C.ID, "", "", messageText);
			return Out(m);
		}

		public string Out(string fromAddress, string toConnectionID, string toAddress, string messageText)
		{
			OzMessage m = new OzMessage(C.ID, fromAddress, toConnectionID, toAddress, messageText);
			return Out(m);
		}
		
		/// <summary>
		/// Leaves ToConnection empty, so when toAddress names a known connection,
		/// tryToDetermineToConnection later fills it in and the message goes straight to that
		/// connection.
		/// </summary>
		public string Out(string fromAddress, string toAddress, string messageText)
		{
			OzMessage m = new OzMessage(C.ID, fromAddress, string.Empty, toAddress, messageText);
			return Out(m);
		}
		
		/// <summary>
		/// The task ID is returned even when an OnSubmitRequest handler cancels the submit or the
		/// task is only buffered, so an ID from here does not prove the message reached the outbox.
		/// </summary>
		public string Out(OzMessage message)
		{
			if(String.IsNullOrEmpty(message.FromConnection)) message.FromConnection = C.ID;
			OzMessageDeliveryTask messageDeliveryTask = new OzMessageDeliveryTask(message);
			Out(messageDeliveryTask);
			return messageDeliveryTask.ID;
		}
		
		/// <summary>
		/// Unlike Out for a single task, a batch does not raise OnSubmitRequest, so handlers cannot
		/// cancel individual tasks. The whole batch runs on C's main thread under a single
		/// "Queuing" busy mark, and each task is either buffered by storeForLater_Out or queued at
		/// once.
		/// </summary>
		public void Out(IEnumerable<OzMessageDeliveryTask> messageDeliveryTaskList)
		{
			if(messageDeliveryTaskList == null) return;
			// Count() walks the sequence just for this log line; the sequence is walked again
			// inside the main-thread job.
			if(C.Config.CanLogMessagingEvents)
				OzLogger.Log(C.LogSource, LogLevel.Debug, "Batch submit of "+messageDeliveryTaskList.Count().ToString()+" messages");
			
			C.RunOnMainThreadSync("OzC/Out", () => {
			    C.Busy.SetBusy("Queuing");
			    {
					foreach(OzMessageDeliveryTask m in messageDeliveryTaskList)
					{
						// storeForLater_Out returns true both when it buffers the task and when it
						// rejects it because every bucket is full, so in either case the task must
						// not also be queued here.
						if(!storeForLater_Out(m))
						{
							OutImmediately(m, true);
						}
					}
			    }
			    C.Busy.ClearBusy("Queuing");
			});
		}
		
		#region Statistics
		private int counter1;
		private int counter2;

		public void ResetCounters()
		{
			counter1 = 0;
			counter2 = 0;
		}
		
		public string GetCounters()
		{
			StringBuilder o = new StringBuilder();
			o.AppendLine("Counter1: "+string.Format("{0:#,0.####}", counter1/1000.0d)+" sec");
			o.AppendLine("Counter2: "+string.Format("{0:#,0.####}", counter2/1000.0d)+" sec");
			return "";
		}
		#endregion
		
		/// <summary>
		/// Steps in order: OnSubmitRequest handlers may set cancel.Value to stop the submit,
		/// store-for-later may take the task, and only otherwise is it routed and queued on C's
		/// main thread.
		/// </summary>
		public void Out(OzMessageDeliveryTask messageDeliverTask)
		{
			OzRefBool cancel = new OzRefBool();
			CallOnSubmitRequest(messageDeliverTask, cancel);
			if(cancel.Value) return;
			
			if(storeForLater_Out(messageDeliverTask)) return;
			
			C.RunOnMainThreadSync("OzC/Out", () => {
			    OutImmediately(messageDeliverTask, true);
			});
		}
		
		/// <summary>
		/// As Out(task); with storeForLater false a task that is due later is not put aside again
		/// but sent now (a scheduled job that has come due).
		/// </summary>
		public void Out(OzMessageDeliveryTask messageDeliverTask, bool storeForLater)
		{
			// With storeForLater true the call behaves exactly like Out(task).
			if (storeForLater)
			{
				Out(messageDeliverTask);
				return;
			}
			// OnSubmitRequest handlers can still cancel this path; only the store-for-later
			// buffering is skipped.
			OzRefBool cancel = new OzRefBool();
			CallOnSubmitRequest(messageDeliverTask, cancel);
			if(cancel.Value) return;

			C.RunOnMainThreadSync("OzC/Out", () => {
			    OutImmediately(messageDeliverTask, true);
			});
		}

		/// <summary>
		/// Pipeline for a single task: enable delivery history when message details are logged, let
		/// out-interceptors consume it, fill in missing To and From connections, postpone it if its
		/// send time lies ahead, then route it. synchronized true means the caller already runs
		/// where QueueForDelivery_synced may run directly.
		/// </summary>
		private void OutImmediately(OzMessageDeliveryTask task, bool synchronized = false)
		{
			task.Message.DeliveryHistoryEnabled = C.Config.CanLogMessageDetails;
			string interceptedby;
			// The first out-interceptor that returns true consumes the message; it is then neither
			// routed nor counted in QueuedCount.
			if(isOutIntercepted(task, out interceptedby)){
				if(C.Config.CanLogMessagingEvents)
					OzLogger.Log(C.LogSource, LogLevel.Debug, "Message intercepted by "+interceptedby+". "+task.ToString());
				return;
			}
			
			tryToDetermineToConnection(task);
			tryToDetermineFromConnection(task);
			
			OzMessageDeliveryTask messageDeliveryTask = task;
			// Both tests must hold to postpone: a TimeToSend later than now but not later than
			// OzMessage.MessageCreateDateWithOffset still goes on to immediate queuing.
			if(messageDeliveryTask.Message.TimeToSend > DateTime.Now) {
				if(messageDeliveryTask.Message.TimeToSend > OzMessage.MessageCreateDateWithOffset)
				{ // Send it later
					QueueForFutureDelivery(messageDeliveryTask);
					return;
				}
			}
			
			// Interlocked is needed because dequeueParallel calls OutImmediately from several
			// thread-pool threads at once.
			Interlocked.Increment(ref QueuedCount);
			
			QueueForDelivery(messageDeliveryTask, synchronized);
		}
		
		private void tryToDetermineToConnection(OzMessageDeliveryTask messageDeliveryTask)
		{
			if(!string.IsNullOrEmpty(messageDeliveryTask.Message.ToConnection)) return;
			
			string targetC = messageDeliveryTask.Message.ToAddress;
			if(string.IsNullOrEmpty(targetC)) return;
			if(!targetC.Contains("@")) targetC += "@localhost";
			if(!OzConnectionManager.Instance.ContainsKey(targetC)) return;
			
			if(C.Config.CanLogMessagingEvents)
				OzLogger.Log(C.LogSource, LogLevel.Debug, "Addressed connection found in system: "+targetC+". Message will be routed directly to it.");
			
			messageDeliveryTask.Message.ToConnection = targetC;
		}

		/// <summary>
		/// Out(OzMessage) already sets this, but tasks from the batch Out, from the buffers and
		/// from scheduling reach OutImmediately without passing through it.
		/// </summary>
		private void tryToDetermineFromConnection(OzMessageDeliveryTask task)
		{
			if(String.IsNullOrEmpty(task.Message.FromConnection))
				task.Message.FromConnection = C.ID;
		}
		
		/// <summary>
		/// The task waits in Qm.Out_Submit_Postponed until processScheduledInOutbox finds its
		/// TimeToSend has passed and queues it again.
		/// </summary>
		private void QueueForFutureDelivery(OzMessageDeliveryTask messageDeliveryTask)
		{
			LogMessageEvent(messageDeliveryTask, "Message queued for future delivery at "+C.ID+" ("+messageDeliveryTask.Message.TimeToSend+")");
			Qm.Out_Submit_Postponed.Add(messageDeliveryTask);
		}

		#region StoreForLater
		/// <summary>
		/// Immediate tries to queue a task at once unless the system is overloaded; StoreForLater
		/// is entered as soon as one task is buffered and makes every later submission join the
		/// buffer too, until loadNextBucketToOutbox empties it.
		/// </summary>
		public enum OzAddMode
		{
			Immediate,
			StoreForLater
		}

		/// <summary>
		/// Used three ways: as the outbox count above which the system counts as overloaded, as the
		/// count above which buffered buckets are not loaded, and as the size of one bucket.
		/// </summary>
		public const int MaxOutboxSize = 10000;

		/// <summary>
		/// More jobs than this waiting on C.MessageThread also counts as overload in
		/// isSystemOverloaded.
		/// </summary>
		const int storeForLater_ThreadMessageCount_On = 250;
		const int storeForLater_BatchSize = OzPowerMessaging.MaxOutboxSize;
		public int QueuedCount = 0;
		public OzAddMode StoreForLater_AddMode = OzAddMode.Immediate;

		/// <summary>
		/// Buckets are checked before each add, so up to 100 full buckets of 10,000 tasks each,
		/// 1,000,000 tasks, can wait in the queue; the next task after that is rejected.
		/// </summary>
		const int storeForLater_MaxBuckets = 100;
		
		/// <summary>
		/// Guards _outgoingBatchBuffer, _outgoingBatchQueue, StoreForLater_AddMode and
		/// StoredForlaterOut; every read or write of them in this class happens inside this lock.
		/// </summary>
		private object _storeForLaterLock;
		/// <summary>
		/// The bucket currently being filled; once it reaches MaxOutboxSize it moves to
		/// _outgoingBatchQueue and a new empty list takes its place.
		/// </summary>
		private List<OzMessageDeliveryTask> _outgoingBatchBuffer;
		private Queue<List<OzMessageDeliveryTask>> _outgoingBatchQueue;

		/// <summary>
		/// Incremented once per buffered task and reduced by a whole bucket's count when
		/// loadNextBucketToOutbox takes one, so it tracks how many outgoing tasks are held in the
		/// buffers.
		/// </summary>
		public int StoredForlaterOut;
		public int StoredForlaterIn;

		/// <summary>
		/// Called from the constructor, so the lock object exists before any Out overload can reach
		/// storeForLater_Out; locking a null object throws.
		/// </summary>
		void storeForLater_Setup()
		{
			StoreForLater_AddMode = OzAddMode.Immediate;
			_storeForLaterLock = new object();
			_outgoingBatchBuffer = new List<OzMessageDeliveryTask>(storeForLater_BatchSize);
			_outgoingBatchQueue = new Queue<List<OzMessageDeliveryTask>>();
	    }
		
		/// <summary>
		/// Returns false when the caller should queue the task now, and true when the task has been
		/// taken, either buffered or rejected. In Immediate mode the task is buffered only if
		/// isSystemOverloaded reports overload; in StoreForLater mode it is buffered without that
		/// check.
		/// </summary>
		bool storeForLater_Out(OzMessageDeliveryTask messageDeliverTask)
		{
			lock (_storeForLaterLock)
			{
				if (StoreForLater_AddMode == OzAddMode.Immediate)
				{
					// poor man's load balancing 
					if (!isSystemOverloaded())
						return false;
				}

				if (_outgoingBatchQueue.Count < storeForLater_MaxBuckets)
		        {
		            _outgoingBatchBuffer.Add(messageDeliverTask);
		            StoredForlaterOut++;
	                // Example: adding the 10,000th task to the current bucket moves that bucket to
	                // the queue and starts a new empty one of the same capacity.
	                if (_outgoingBatchBuffer.Count >= OzPowerMessaging.MaxOutboxSize)
	                {
	                    _outgoingBatchQueue.Enqueue(_outgoingBatchBuffer);
	                    _outgoingBatchBuffer = new List<OzMessageDeliveryTask>(OzPowerMessaging.MaxOutboxSize);
	                }
				    // Switching mode here keeps later submissions in the buffer even after the
				    // overload has eased, until the buffers are drained.
				    if (StoreForLater_AddMode != OzAddMode.StoreForLater)
				    {
					    StoreForLater_AddMode = OzAddMode.StoreForLater;
				    }
				    return true;
				}
			}
			// Buffer overflow, all buckets are full
			rejectUnQueuableTask(messageDeliverTask);
            // True here as well tells the caller the task was consumed: it has been rejected with
            // a submit report rather than buffered, so it must not be sent.
            return true;
        }

		/// <summary>
		/// Example: with Qm.Out.Count at 10,001 the system is overloaded; at exactly 10,000 it is
		/// not, unless C.MessageThread has more than 250 queued jobs.
		/// </summary>
		bool isSystemOverloaded()
		{
			if (Qm.Out.Count > MaxOutboxSize)
				return true;
			OzThreadModule thread = C.MessageThread;
			if (thread != null && thread.QueueSize > storeForLater_ThreadMessageCount_On)
				return true;
			return false;
		}

		/// <summary>
		/// The rejected task never went through OzRouter, so attachEmptyRoutingResult gives it a
		/// complete routing result before SubmitRejected reports it with the outbox-limit reason.
		/// </summary>
		private void rejectUnQueuableTask(OzMessageDeliveryTask task)
		{
			OzSubmitReport submitReport = new OzSubmitReport(C.ID, OzSubmitReport.SubmitStatusType.Rejected, "", "The outbox size limit is exceeded.");
			task.Message.AddSubmitReport(submitReport);
			attachEmptyRoutingResult(task);
			SubmitRejected(task, submitReport, C);
		}

		/// <summary>
		/// Fills every role of the routing result with C itself, a Drop action and rule "None", so
		/// code reading the routing result of a rejected task finds values set rather than empty
		/// fields.
		/// </summary>
		private void attachEmptyRoutingResult(OzMessageDeliveryTask task)
		{
			task.RoutingResult.Routed = true;
			task.RoutingResult.Action = OzRoutingAction.Drop;
			task.RoutingResult.FromConnectionID = C.ID;
			task.RoutingResult.From = C;
			task.RoutingResult.ThroughConnectionID = C.ID;
			task.RoutingResult.Through = C;
			task.RoutingResult.SelectedConnectionID = C.ID;
			task.RoutingResult.Selected = C;
			task.RoutingResult.RuleID = "None";
			task.RoutingResult.RuleName = "None";
		}

        /// <summary>
        /// Does nothing in Immediate mode or while the outbox holds more than MaxOutboxSize tasks;
        /// otherwise hands loadNextBucketToOutbox to C.MessageThread under a fixed job name.
        /// </summary>
        public void storeForLater_loadNextBatch()
        {
            if (StoreForLater_AddMode == OzAddMode.Immediate)
                return;
			if (Qm.Out.Count > MaxOutboxSize)
                return;

            C.MessageThread.RunJobSyncSingleTon("OzC/storeForLater_LoadStoredMessagesToOutbox", this.loadNextBucketToOutbox);
		}
		
		/// <summary>
		/// Under the lock it takes the oldest full bucket or, if none is queued, the partly filled
		/// buffer; the tasks are sent after the lock is released, so new submissions can keep
		/// buffering while a bucket is being sent.
		/// </summary>
		void loadNextBucketToOutbox()
		{
			List<OzMessageDeliveryTask> messages = null;
			lock (_storeForLaterLock)
			{
				// Nothing is buffered any more, so the mode returns to Immediate and new tasks go
				// straight to the outbox again.
				if (!hasPendingOutgoingMessagesUnsafe())
				{
					StoreForLater_AddMode = OzAddMode.Immediate;
					return;
				}
				// Checked again under the lock because the outbox may have filled between
				// scheduling this job and running it.
				if (Qm.Out.Count > MaxOutboxSize)
				{
					return;
				}

				if (!_outgoingBatchQueue.TryDequeue(out messages))
				{
					// Example: no full bucket queued and 300 tasks in the buffer; those 300 are
					// taken, a fresh list replaces the buffer, the mode returns to Immediate and
					// StoredForlaterOut drops by 300.
					messages = _outgoingBatchBuffer;
					_outgoingBatchBuffer = new List<OzMessageDeliveryTask>(OzPowerMessaging.MaxOutboxSize);
                    StoreForLater_AddMode = OzAddMode.Immediate;
				}
                StoredForlaterOut -= messages.Count;
            }
			dequeue(messages);
		}

		/// <summary>
		/// Reads both buffers without locking, so callers must already hold _storeForLaterLock, as
		/// loadNextBucketToOutbox does.
		/// </summary>
		private bool hasPendingOutgoingMessagesUnsafe()
		{
			if (_outgoingBatchQueue.Count > 0) return true;
			if (_outgoingBatchBuffer.Count > 0) return true;
			return false;
		}

		void dequeue(List<OzMessageDeliveryTask> messages)
		{
			C.Busy.SetBusy("Queuing");
			dequeueParallel(messages);
			C.Busy.ClearBusy("Queuing");
		}

		void dequeueLinear(List<OzMessageDeliveryTask> messages)
		{
			foreach (OzMessageDeliveryTask msg in messages)
			{
				OutImmediately(msg, true);
			}
		}

		/// <summary>
		/// Runs OutImmediately with synchronized true on several thread-pool threads at once, so
		/// QueueForDelivery_synced runs on those threads instead of C's main thread. The
		/// destination queues are sorted a single time, after the whole bucket is in.
		/// </summary>
		void dequeueParallel(List<OzMessageDeliveryTask> messages)
		{
			Parallel.ForEach(messages,
				(OzMessageDeliveryTask msg) => {
				    OutImmediately(msg, true);
				}
			);
			Qm.Out.SortQualifiedDestinationQueues();
		}
    #endregion
		
		/// <summary>
		/// Registration is silently ignored while InterceptionAllowed is false.
		/// </summary>
		public void RegisterOutInterceptor(OzMessageInterceptor func)
		{
			if(!InterceptionAllowed) return;
			lock(_outInterceptors)
			{
				_outInterceptors.Add(func);
			}
		}

		public void UnregisterOutInterceptor(OzMessageInterceptor func)
		{
			if(!InterceptionAllowed) return;
			lock(_outInterceptors)
			{
				_outInterceptors.Remove(func);
			}
		}
		
		/// <summary>
		/// The unlocked Count test skips the lock when no out-interceptors are registered; the
		/// count is tested again under the lock.
		/// </summary>
		private bool isOutIntercepted(OzMessageDeliveryTask msg, out string by)
		{
			by = null;
			if(_outInterceptors.Count == 0) return false;
			lock(_outInterceptors)
			{
				return isOutInterceptedWithoutLock(msg, out by);
			}
		}
		
		/// <summary>
		/// Stops at the first interceptor returning true and reports its Name. An exception from
		/// any interceptor is logged and counts as interception, so OutImmediately drops the
		/// message.
		/// </summary>
		private bool isOutInterceptedWithoutLock(OzMessageDeliveryTask msg, out string by) {
			by = null;
			try
			{
				bool res=false;
				if(_outInterceptors.Count == 0) return false;
				foreach(OzMessageInterceptor iter in _outInterceptors)
				{
					res |= iter.Func(msg);
					if(res)
					{
						by = iter.Name;
						break;
					}
				}
				return res;
			} catch(Exception ex) {
				OzLogger.Log(C.LogSource, LogLevel.Error, "Error while processing OUT intercepted message. "+ex.Message);
				return true;
			}
		}
		
		/// <summary>
		/// Without synchronized the call is marshalled to C's main thread and waited for;
		/// processScheduledInOutbox uses this default.
		/// </summary>
		private void QueueForDelivery(OzMessageDeliveryTask routedEnv, bool synchronized = false)
		{
			if (synchronized)
			{
			    QueueForDelivery_synced(routedEnv);
			}
			else
			{
                C.RunOnMainThreadSync("OzC/QueueForDelivery", () => {
                    QueueForDelivery_synced(routedEnv);
                });
			}
		}

        /// <summary>
        /// Rescheduled runs first, so an expired task goes to Qm.Deleted and a task due well in the
        /// future goes to Qm.Out_Submit_Postponed before any routing. A routing exception is
        /// recorded in the task's log and delivery history and not passed on to the caller.
        /// </summary>
        private void QueueForDelivery_synced(OzMessageDeliveryTask task)
        {
            if (Rescheduled(task))
                return;

            task.Progress = 0;
            if (Qm == null) {
                LogMessageEvent(task, "Message dropped. No queue manager is present.");
                return;
            }
            string extraMessage = "";
            if (task.Message.DelayAfter > 0)
                extraMessage = " Delay requested in messages afer it is sent. Requested delay is "+task.Message.DelayAfter+" seconds.";

            LogMessageEvent(task, "Message request for delivery by "+C.ID + extraMessage, false);

			try {
				RouteMessageAndAddToOutbox(task);
			} catch(Exception ex) {
                LogMessageEvent(task, "Message routing failed. "+ex.Message+" at "+C.ID);
			}
		}

        /// <summary>
        /// OzRouter may return several routed tasks for one message. An empty result leads to
        /// rejection; otherwise each routed task is queued according to its routing action and
        /// registered at its destination. Returns true if at least one routed task reached the
        /// outbox.
        /// </summary>
        private bool RouteMessageAndAddToOutbox(OzMessageDeliveryTask task)
        {
            List<OzMessageDeliveryTask> routedTasks = OzRouter.RouteMessage(C, task);
            if (rejectUnroutableMessage(task, routedTasks))
                return false;

            bool queued = false;
            foreach (OzMessageDeliveryTask routedTask in routedTasks)
            {
                bool queuedAtDestination = queueNewlyRoutedEnvelope(routedTask);
                // Registration happens for every routed task, including those that
                // queueNewlyRoutedEnvelope dropped or did not queue.
                RegisterAtDestination(routedTask);

                queued |= queuedAtDestination;
            }

            return queued;
        }

        /// <summary>
        /// Returns true when routing produced no task, after rejecting the message with the reason
        /// "did not go through routing", so the submitter receives a rejection instead of silence.
        /// </summary>
        private bool rejectUnroutableMessage(OzMessageDeliveryTask task, List<OzMessageDeliveryTask> routedTasks)
        {
            if (routedTasks.Count == 0)
            {
                if (task.Message == null)
                {
                    LogMessageEvent(task, "Dropped at " + C.ID + ". The message '" + task.Message + "' did not go through routing.");
                    return true;
                }

                // The monitor is told the task was created before SubmitRejected reports the
                // rejection to it, the same created-then-outcome order queueNewlyRoutedEnvelope
                // keeps.
                OzMessageDeliveryEngineMonitor.Instance.ReportMessageCreated(task, C);
                OzSubmitReport submitReport = new OzSubmitReport(C.ID, OzSubmitReport.SubmitStatusType.Rejected, "", "The message did not go through routing.");
                task.Message.AddSubmitReport(submitReport);
                SubmitRejected(task, submitReport, C);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Drop rejects the routed task through DropUnDeliverableTask. Copy and Move queue it after
        /// reporting it as created; an unknown action is treated like Move.
        /// </summary>
        private bool queueNewlyRoutedEnvelope(OzMessageDeliveryTask routedTask)
        {
            switch (routedTask.RoutingResult.Action)
            {
                case OzRoutingAction.Drop:
                    {
                        string s = "Dropped. Routing rule '" + routedTask.RoutingResult.RuleName + "' filtered this message, message added to not sent queue.";
                        OzMessageDeliveryEngineMonitor.Instance.ReportMessageCreated(routedTask, C);
                        DropUnDeliverableTask(routedTask, s);
                        return false;
                    }

                case OzRoutingAction.Copy:
                    // Qm queues are looked up by task ID (see removeTaskFromOutbox and
                    // SubmitProgressSync), so a copy gets new task and message IDs to stay
                    // distinct from the original.
                    routedTask.CreateNewID();
                    routedTask.Message.CreateNewID();
                    OzMessageDeliveryEngineMonitor.Instance.ReportMessageCreated(routedTask, C);
                    return queueNewlyRoutedEnvelopeToOutbox(routedTask);

                case OzRoutingAction.Move:
                default:
                    OzMessageDeliveryEngineMonitor.Instance.ReportMessageCreated(routedTask, C);
                    return queueNewlyRoutedEnvelopeToOutbox(routedTask);
            }
        }

        /// <summary>
        /// Each routed task is checked for scheduling and deliverability on its own before
        /// Qm.Out.Add. A task that fails isTaskDeliverable has already been rejected inside that
        /// check, so false here needs no further handling.
        /// </summary>
        private bool queueNewlyRoutedEnvelopeToOutbox(OzMessageDeliveryTask routedTask)
        {
            if (routedTask.RoutingResult.Through != null)
                LogMessageEvent(routedTask, "Routed. Rule: '" + routedTask.RoutingResult.RuleName + "' To: '" + routedTask.RoutingResult.Through.Name + "'.", false);
            if (Rescheduled(routedTask))
            {
                LogMessageEvent(routedTask, "Reschedulded at " + C.ID);
                return false;
            }
            if (!isTaskDeliverable(routedTask))
                return false;

            Qm.Out.Add(routedTask);
            return true;
        }

        /// <summary>
        /// An empty list instead of null when the queue manager has not been created or has been
        /// disposed.
        /// </summary>
        public List<string> GetQualifiedDestinations() {
        	if(Qm == null) return new List<string>();
        	return Qm.Out.GetQualifiedDestinations();
        }

		/// <summary>
		/// Registering as a source at a destination calls RegisterAsSource on that destination's
		/// Msg, so its sendIfIdle starts pulling from this outbox. Returns null when the routed
		/// task has no Through; for an OzC_Any it registers at every possible destination not yet
		/// in Registrations.
		/// </summary>
		public List<OzC> RegisterAtDestination(OzMessageDeliveryTask task)
		{
			OzC targetC = task.RoutingResult.Through;
			if(targetC == null) return null;
			if(targetC is OzC_Any) return registerAtAnyCAsSource(targetC as OzC_Any);
			// Target is defined, not Any.
			registerAtCAsSource(targetC);
			return new List<OzC>(){ targetC };
		}
		
		/// <summary>
		/// Returns just the destinations newly registered by this call, an empty list if all were
		/// registered already, and null when the engine has no destination list.
		/// </summary>
		private List<OzC> registerAtAnyCAsSource(OzC_Any anyC)
		{
			lock(Registrations)
			{
				if(OzMessageDeliveryEngine.Instance.Destinations == null) return null;
				List<OzC> RegisteredC = new List<OzC>();
				IEnumerable<OzC> possibleC = anyC.selectAllPossibleDestinations(OzMessageDeliveryEngine.Instance.Destinations);
				foreach(OzC c in possibleC)
				{
					if(Registrations.Contains(c.ID)) continue;
					Registrations.Add(c.ID);
					c.Msg.RegisterAsSource(C);
					RegisteredC.Add(c);
				}
				return RegisteredC;
			}
		}
		
		/// <summary>
		/// The ID is recorded under the lock before RegisterAsSource is called, so concurrent
		/// callers for the same destination register once.
		/// </summary>
		private void registerAtCAsSource(OzC destinationC)
		{
			if(destinationC == null) return;
			lock(Registrations)
			{
				if(Registrations.Contains(destinationC.ID)) return;
				Registrations.Add(destinationC.ID);
			}
			if(destinationC.Msg == null) return;
			
			destinationC.Msg.RegisterAsSource(C);
		}
		
		
		/// <summary>
		/// Mirrors RegisterAtDestination: an OzC_Any unregisters at each of its possible
		/// destinations, any other target at itself.
		/// </summary>
		public void UnregisterAtDestination(OzMessageDeliveryTask task)
		{
			OzC targetC = task.RoutingResult.Through;
			if(targetC == null) return;
			
			if(targetC is OzC_Any) 
				unregisterAtAnyCAsSource(targetC as OzC_Any);
			else
				unregisterAtCAsSource(targetC);
		}

		/// <summary>
		/// IDs not in Registrations are skipped, so unregistering twice has no effect on the
		/// destination.
		/// </summary>
		private void unregisterAtAnyCAsSource(OzC_Any anyC)
		{
			lock(Registrations)
			{
				IEnumerable<OzC> possibleC = anyC.selectAllPossibleDestinations(OzMessageDeliveryEngine.Instance.Destinations);
				foreach(OzC c in possibleC)
				{
					if(!Registrations.Contains(c.ID)) continue;
					Registrations.Remove(c.ID);
					c.Msg.UnRegisterAsSource(C);
				}
			}
		}
		
		/// <summary>
		/// The ID is removed under the lock and UnRegisterAsSource is called after it is released,
		/// the same order as registration.
		/// </summary>
		private void unregisterAtCAsSource(OzC destinationC)
		{
			if(destinationC == null) return;
			lock(Registrations)
			{
				if(!Registrations.Contains(destinationC.ID)) return;
				Registrations.Remove(destinationC.ID);
			}
			
			destinationC.Msg.UnRegisterAsSource(C);
		}
		

		/// <summary>
		/// Keys unknown to OzConnectionManager are skipped. The helper methods lock Registrations
		/// again; C# locks are re-entrant on the same thread, so the nested lock does not block.
		/// </summary>
		public void RegisterAsSourceAtQualifiedDestinations(List<string> qualifiedDestinations)
		{
			lock(Registrations)
			{
				foreach(string key in qualifiedDestinations)
				{
					OzC registeredConnection = OzConnectionManager.Instance[key];
					if(registeredConnection == null) continue;
					
					if(registeredConnection is OzC_Any) 
					{
						registerAtAnyCAsSource(registeredConnection as OzC_Any);
					}
					else
					{
						registerAtCAsSource(registeredConnection);
					}
				}
			}
		}
		
		/// <summary>
		/// Called by a destination through popAMessageList to take up to maximum tasks addressed to
		/// it from this outbox. The tasks taken are counted in the outgoing per-minute log; null
		/// means nothing was taken.
		/// </summary>
		public OzMessageDeliveryTask[] GetMessagesForSubmission(OzC destinationToUse, int maximum)
		{
			OzMessageDeliveryTask[] messageList = Qm.Out.PopMessagesForSubmission(destinationToUse, maximum);
			if(messageList == null) return null;

			registerInMPM_Out_Log(messageList.Length);
			
			return messageList;
		}
		
		
		#region Request submission jobs
		
		public void GetReadyForSubmit()
		{
		}
		
		/// <summary>
		/// Pulls and submits one batch. readySignaled is cleared first so a later
		/// ReadyForNext_In_Message can schedule the next round. The busy flag stays set from here
		/// until a ReadyForNext job clears it, so only one batch is taken at a time.
		/// </summary>
		private void sendIfIdle()
		{
			OzMessageDeliveryTask[] tasks = null;
			OzThreadPerformanceManager.Instance.Measure("Msg/part1", () => {
	            readySignaled = false;
				if(C.Busy.BusyFlag_In_EngineToC) return;
				C.Busy.BusyFlag_In_EngineToC = true;

				// Example: BatchSize 50, WindowSize 20 and 5 tasks still under submit give a
				// maximum of 15; the default WindowSize of 1 with nothing under submit gives 1.
				int maximum = Math.Min(C.BatchSize, WindowSize) - underSubmitCount;
				tasks = popAMessageList(maximum);
				// With nothing to send the flag is cleared and, if any source is registered,
				// ReadyForNext_In_Message queues another sendIfIdle, so an idle instance keeps
				// polling its sources with a 50 ms pause per round.
				if(tasks == null) {
					Thread.Sleep(50);
					C.Busy.BusyFlag_In_EngineToC = false;
					stopTimer();
					readyForNextIfSourceRegistered();
					return;
				}
			});
			OzThreadPerformanceManager.Instance.Measure("Msg/part2", () => {
			    if (tasks == null) return;
			    // The tasks are added to underSubmitTasks and the submit timer started before any
			    // task is handed over, so a result reported during submission finds its task
			    // there.
			    startTimer(tasks);
				foreach(OzMessageDeliveryTask task in tasks) {
					submitNextMessage(task);
				}
			});
		}

		void readyForNextIfSourceRegistered()
		{
			if(RegisteredSources.Count == 0) return;
			ReadyForNext_In_Message();
		}

		int roundRobin = 0;
		/// <summary>
		/// Runs under the RegisteredSources lock so the list cannot change while the round-robin
		/// index walks it. If every source is busy it returns null without taking anything.
		/// </summary>
		private OzMessageDeliveryTask[] popAMessageList(int maximum)
		{
			lock(RegisteredSources)
			{
				if(RegisteredSources.Count == 0) return null;
				OzC source = getNextSource();
				
				if(source.Busy.IsBusySource())
				{
					OzC firstSource = source;
					// Example with sources A, B, C and roundRobin 0: B is tried first; if busy, C,
					// then A, and the loop stops on reaching B again. If the source it stopped on
					// is still busy, nothing is taken.
					do {
						source = getNextSource();
					} while(source != firstSource && source.Busy.IsBusySource());
					if(source.Busy.IsBusySource()){
						return null;
					}
				}
	
				OzMessageDeliveryTask[] messageListToForward = source.Msg.GetMessagesForSubmission(C, maximum);
				if(messageListToForward == null || messageListToForward.Length == 0){
					return null;
				}
				// The forwarded tasks are reported to the monitor with the source and this C
				// before they are submitted.
				OzMessageDeliveryEngineMonitor.Instance.ReportMessageForwarded(messageListToForward.ToArray(), source, C);
				
				return messageListToForward;
			}
		}
		
		/// <summary>
		/// Advances before reading, wrapping to 0 when the index reaches Count. With three sources
		/// the index goes 0→1, 1→2, 2→0; an index left past the end after a removal also wraps to
		/// 0.
		/// </summary>
		private OzC getNextSource()
		{
			roundRobin++;
			if(roundRobin >= RegisteredSources.Count)
				roundRobin = 0;
			return RegisteredSources[roundRobin];
		}
		
		int lastTick = 0;
		/// <summary>
		/// Returns the current TickCount and the milliseconds since the previous call; a gap of
		/// more than 60,000 ms in either direction, including a TickCount wrap, is shown as 0.
		/// </summary>
		public string GetTimeDebugInformation()
		{
			int now = System.Environment.TickCount;
			int deltat = now - lastTick;
			if(Math.Abs(deltat) > (1000*60))
				deltat = 0;
			lastTick = now;
			return " at "+now+" ("+deltat+")";
		}
		
		/// <summary>
		/// Sources whose outboxes this instance pulls from; also the lock object for
		/// popAMessageList and the register methods.
		/// </summary>
		public List<OzC> RegisteredSources;
		
		/// <summary>
		/// Runs on C's main thread; a source already in the list is ignored. Adding one triggers
		/// sendIfIdle at once so waiting messages do not wait for the next ReadyForNext.
		/// </summary>
		public void RegisterAsSource(OzC c)
		{
			C.RunOnMainThreadSync("OzC/Msg/RegisterAsSource", () => {
					lock(RegisteredSources)
					{
						if(RegisteredSources.Contains(c)) return;
						RegisteredSources.Add(c);
					}
	
					sendIfIdle();
				});
		}
		
		public void UnRegisterAsSource(OzC c)
		{
			C.RunOnMainThreadSync("OzC/Msg/UnRegisterAsSource", () => {
					lock(RegisteredSources)
					{
						if(!RegisteredSources.Contains(c)) return;
						RegisteredSources.Remove(c);
					}
				});
		}
		
		/// <summary>
		/// Each stage is timed under its own performance label. The task is counted in the incoming
		/// per-minute log, stamped with its start tick and expected timeout, offered to
		/// in-interceptors, and handed to C.In only if no interceptor took it.
		/// </summary>
		private void submitNextMessage(OzMessageDeliveryTask task)
		{
			// limit send batch speed
			OzThreadPerformanceManager.Instance.Measure("Msg/part2/limitspeed", () => {
				registerInMPM_In_Log(1);
				OzConnectionManager.SubmitStarted(C);
			});

			// prepare
			OzThreadPerformanceManager.Instance.Measure("Msg/part2/prepare", () => {
				// rejectTaskIfExpired compares these two values later; SafeIn stamps the tick
				// again right before C.In.
				task.SubmitStartedTick = System.Environment.TickCount;
				task.ExpectedTimeToSubmitInSec = C.SubmitTimeoutInSec();
				if(C.Config.CanLogMessageDetails)
				{
					task.RoutingResult.From.Msg.LogMessageEvent(task, "Sending. Route: "+task.RoutingResult.RuleName+","+task.RoutingResult.SelectedConnectionID);
				}
				if(C.Config.CanLogMessagingEvents)
				{
					LogMessageEvent(task, "Received by "+ C.ID, false);
					string debuglog = "Received. "+task.Message.ToStringShort(C).ToFakeSingleLine()+ " Task ID: "+task.ID;
					OzLogger.Log(C.LogSource, LogLevel.Debug, debuglog);
				}
			});

			bool submitCancelled = false;
			OzThreadPerformanceManager.Instance.Measure("Msg/part2/intercept", () =>
			{
				// process interception
				submitCancelled = processInInterception(task);
				if (submitCancelled)
					return;
			});

			OzThreadPerformanceManager.Instance.Measure("Msg/part2/send", () => {
				// submit
				if (submitCancelled)
					return;
				submitNextMessage_Now(task);
			});
		}

		/// <summary>
		/// An intercepted message is reported as accepted, which removes it from underSubmitTasks
		/// and lets the next batch start, although C.In never sees it.
		/// </summary>
		private bool processInInterception(OzMessageDeliveryTask task)
		{
			string interceptedby;
			if (!isInIntercepted(task, out interceptedby))
			{
				return false;
			}

			if (C.Config.CanLogMessagingEvents)
			{
				OzLogger.Log(C.LogSource, LogLevel.Debug, "Message intercepted by " + interceptedby + ". " + task.ToString());
			}
			ReportSubmitAccepted(task);
			return true;
		}

		/// <summary>
		/// A result not listed here leaves the task in underSubmitTasks until a report arrives or
		/// the submit timer expires it.
		/// </summary>
		void submitNextMessage_Now(OzMessageDeliveryTask task)
		{
			// Ignored means a send failure or a duplicate, and it is rejected here, as is Failed (a
			// send that failed). Rejected means the connection has already reported the result itself,
			// so nothing more is done.
			// Processed and Done are the connections' names for a message taken (text files, GPS,
			// Modbus ...); a connection that reported the submit itself is not reported twice
			// (ReportSubmitAccepted's guard).
			switch (SafeIn(task))
			{
				case OzProcResult.Accepted:
				case OzProcResult.Success:
				case OzProcResult.Processed:
				case OzProcResult.Done:
					ReportSubmitAccepted(task);
					break;
				case OzProcResult.Ignored:
				case OzProcResult.Failed:
					ReportSubmitRejected(task);
					break;
				case OzProcResult.Rejected:
					break;
			}
		}
		
		/// <summary>
		/// Exceptions from C.In never reach the caller: they become a Rejected submit report plus a
		/// delivery-history entry and return Ignored, which submitNextMessage_Now turns into a
		/// rejection.
		/// </summary>
		private OzProcResult SafeIn(OzMessageDeliveryTask task)
		{
			try
			{
	            // A task already in Submitted status is not passed to C.In a second time.
	            if (task.Message.DeliveryStatus == OzMessageDeliveryStatus.Submitted)
	            {
					string dropMessage = "Message dropped, because it is already in submitted status.";
					task.Message.AddToDeliveryHistory(dropMessage);
					OzLogger.Log(C.LogSource, LogLevel.Error, dropMessage + " " + task.ToString());
	                return OzProcResult.Ignored;
	            }

				task.SubmitStartedTick = Environment.TickCount;
				return C.In(task);
			} catch(Exception ex)
			{
				string faultMessage = "Error while processing message (In) at "+C.ID+". "+ex.Message;
				OzSubmitReport submitReport = new OzSubmitReport(C.ID, OzSubmitReport.SubmitStatusType.Rejected, faultMessage);
				task.Message.AddSubmitReport(submitReport);
				task.Message.AddToDeliveryHistory(faultMessage);
				OzLogger.Log(C.LogSource, LogLevel.Error, faultMessage);
				return OzProcResult.Ignored;
			}
		}
		
		#endregion
		
		/// <summary>
		/// With append false the interceptor goes to the front of the list and is asked before all
		/// others; the first one returning true wins.
		/// </summary>
		public void RegisterInInterceptor(OzMessageInterceptor func, bool append = true)
		{
			if(!InterceptionAllowed) return;
			lock(_inInterceptors)
			{
				if(append)
					_inInterceptors.Add(func);
				else
					_inInterceptors.Insert(0, func);
			}
		}

		/// <summary>
		/// Same rules as for out-interceptors: the first true result wins, and an exception counts
		/// as interception, so the message is reported accepted without reaching C.In.
		/// </summary>
		private bool isInIntercepted(OzMessageDeliveryTask msg, out string by)
		{
			by = null;
			if(_inInterceptors.Count == 0) return false;
			lock(_inInterceptors)
			{
				try
				{
					bool res=false;
					if(_inInterceptors.Count == 0) return false;
					foreach(OzMessageInterceptor iter in _inInterceptors)
					{
						res |= iter.Func(msg);
						if(res)
						{
							by = iter.Name;
							break;
						}
					}
					return res;
				} catch(Exception ex) {
					OzLogger.Log(C.LogSource, LogLevel.Error, "Error while processing IN intercepted message. "+ex.Message);
					return true;
				}
			}
		}
		
		#region Submit Result
		private List<OzMessageDeliveryTask> underSubmit;
		/// <summary>
		/// Kept equal to underSubmitTasks.Count under underSubmitLock; sendIfIdle subtracts it from
		/// the batch limit.
		/// </summary>
		private int underSubmitCount = 0;//Should be verified always
		private int outstandingMessageCount;
		/// <summary>
		/// Accepted and Rejected count reports that passed the stopTimer guard, so duplicate
		/// reports for one task are counted once.
		/// </summary>
		public uint Accepted = 0;
		public uint Rejected = 0;
		/// <summary>
		/// Set when a ReadyForNext job is queued and cleared when sendIfIdle starts, so a burst of
		/// results queues one job instead of many.
		/// </summary>
		private bool readySignaled = false;
		/// <summary>
		/// Tasks handed out by sendIfIdle and still waiting for a result; created together with the
		/// timer on the first batch.
		/// </summary>
		List<OzMessageDeliveryTask> underSubmitTasks = null;
		/// <summary>
		/// One 10-second timer shared by all tasks under submit; SubmitTimeout_Elapsed checks which
		/// of them have expired.
		/// </summary>
		System.Timers.Timer submitTimeout = null;
		private object underSubmitLock;
		
		/// <summary>
		/// stopTimer returns true only if this task was under submit here and removes it, so a
		/// second report for the same task returns at once. The report used is the one passed in,
		/// else the message's own, else a new Submitted report referencing the task ID.
		/// </summary>
		public void ReportSubmitAccepted(OzMessageDeliveryTask task, OzSubmitReport report = null)
		{
			if(!stopTimer(task))
				return;
			
			Accepted++;

			// -2 is one of the values rejectTaskIfExpired skips, so a reported task is no longer
			// checked for timeout.
			task.SubmitStartedTick = -2;
			
			
			if(report == null)
				report = task.Message.SubmitReport;
			if(report == null) 
			{
				report = new OzSubmitReport(C.ID, OzSubmitReport.SubmitStatusType.Submitted, task.ID);
				task.Message.AddSubmitReport(report);
			}
			
			if (!C.IsDelayedSubmitConnectionWithProgressUpdates())
				task.Progress = storeForLater_MaxBuckets; // 100% progress
			OzItemManager iman = task.M.GetItemManager() as OzItemManager;
			if(iman != null) iman.MasterUpdate(task);
			
			SubmitAcceptedIntercepted(task);
			// SubmitAccepted is private but is called on the originating instance's Msg, which C#
			// allows between instances of the same class.
			task.RoutingResult.From.Msg.SubmitAccepted(C, task, report);
			finalizeSubmitResult(task, "accepted");
		}

		/// <summary>
		/// Same guard and report choice as ReportSubmitAccepted; a missing report becomes a
		/// Rejected report saying C's ID rejected the message.
		/// </summary>
		public void ReportSubmitRejected(OzMessageDeliveryTask task, OzSubmitReport report = null)
		{
			if(!stopTimer(task))
				return;

			Rejected++;

			task.SubmitStartedTick = -2;

			if(report == null)
				report = task.Message.SubmitReport;
			if(report == null) 
			{
				report = new OzSubmitReport(C.ID, OzSubmitReport.SubmitStatusType.Rejected, "", C.ID + " rejected the message.");
				task.Message.AddSubmitReport(report);
			}
			
			OzItemManager iman = task.M.GetItemManager() as OzItemManager;
			if(iman != null) iman.MasterUpdate(task);
			LogMessageEvent(task, "Rejected at "+C.ID+".");
			SubmitRejectedIntercepted(task, report.StatusMessage);
			task.RoutingResult.From.Msg.SubmitRejected(task, report, C);
			finalizeSubmitResult(task, "rejected");
		}
		
		/// <summary>
		/// The result text is not used; the only effect is to prepare the next batch.
		/// </summary>
		private void finalizeSubmitResult(OzMessageDeliveryTask task, string result)
		{
			ReadyForNext_In_Message();
		}
		
		/// <summary>
		/// Skips the request when C has no message thread, is not connected, or a request is
		/// already pending. The queued job clears the busy flag that sendIfIdle set and pulls the
		/// next batch.
		/// </summary>
		public void ReadyForNext_In_Message()
		{
			if(C.MessageThread == null) 
			{
				return;
			}

			if (C.ConnectionState != (byte)ConnectionState.Connected)
			{
				return;
			}

			if (readySignaled)
			{
				return;
			}
			readySignaled = true;
			
			C.MessageThread.RunJobSyncSingleTon(
				"OzC/Msg/ReadyForNext_In_Message", () =>
				{
					C.Busy.BusyFlag_In_EngineToC = false;
					sendIfIdle();
				}
			);
		}
		
		/// <summary>
		/// The timer and task list are created lazily on the first batch; each later batch is added
		/// to the same list and underSubmitCount follows its size.
		/// </summary>
		private void startTimer(OzMessageDeliveryTask[] taskList)
		{
			lock(underSubmitLock)
			{
				if(submitTimeout == null)
				{
					submitTimeout = new System.Timers.Timer(10000);
					submitTimeout.Elapsed += this.SubmitTimeout_Elapsed;
					underSubmitTasks = new List<OzMessageDeliveryTask>();
				}
				underSubmitTasks.AddRange(taskList);
				underSubmitCount = underSubmitTasks.Count;
				submitTimeout.Start();
			}
		}
		
		/// <summary>
		/// System.Timers.Timer raises Elapsed on a thread-pool thread. The timer is stopped during
		/// the check and started again only if tasks remain and no timeout caused a disconnect.
		/// </summary>
		void SubmitTimeout_Elapsed(object sender, ElapsedEventArgs e)
		{
			submitTimeout.Stop();
			if(timeToCheckShouldIContinue())
				submitTimeout.Start();
		}
		
		/// <summary>
		/// Returns true only when the given task was under submit and has now been removed. Without
		/// a task, or before the first batch created the timer, it returns false, so report methods
		/// do nothing for tasks not started here.
		/// </summary>
		private bool stopTimer(OzMessageDeliveryTask task = null)
		{
			if(submitTimeout == null) return false;
			submitTimeout.Stop();
			if(task == null) return false;
			if(underSubmitTasks == null) return false;
			lock(underSubmitLock)
			{
				if(!underSubmitTasks.Contains(task))
					return false;
				underSubmitTasks.Remove(task);
				underSubmitCount = underSubmitTasks.Count;
				return true;
			}
		}
		
		/// <summary>
		/// Used on connect and disconnect through Reset_C_ConnectDisconnect. Iterates a copy
		/// because ReportSubmitRejected and returnTaskToOutbox remove tasks from the list; the lock
		/// is re-entrant, so those calls can lock it again.
		/// </summary>
		public void UnderSubmitCleanup()
		{
			if(underSubmitLock == null) return;
			if(underSubmitTasks == null) return;
			if(underSubmitTasks.Count == 0) return;
			lock(underSubmitLock)
			{
				foreach(OzMessageDeliveryTask task in underSubmitTasks.ToArray())
				{
					if (task.SubmitStartedTick != 0) // rejected after submit
                    {
                        OzLogger.Log(C.LogSource, LogLevel.Warning, "Submit cleanup. The message delivery was not acknowledged (submit timeout). "+task.ToString());
                        OzSubmitReport submitReport = new OzSubmitReport(C.ID, OzSubmitReport.SubmitStatusType.Rejected, "", C.ID + " rejected the message due to submit cleanup.");
                        ReportSubmitRejected(task, submitReport);
                    }
                    else // return to outbox
                    {
                        OzLogger.Log(C.LogSource, LogLevel.Warning, "Submit cleanup. The message delivery has not started (returning to outbox). " + task.ToString());
						returnTaskToOutbox(task);
					}
				}
			}
		}

		/// <summary>
		/// The task leaves underSubmitTasks and is submitted again through the originating
		/// instance's Out, so it passes submit-request handlers, store-for-later and routing once
		/// more.
		/// </summary>
		private void returnTaskToOutbox(OzMessageDeliveryTask task)
		{
			LogMessageEvent(task, "Returning to outbox, due to connection offline "+C.ID+".");
			stopTimer(task);
			task.RoutingResult.From.Msg.Out(task);
		}
		
		/// <summary>
		/// Once one task has expired, markExpired stays true and every remaining task in the
		/// snapshot is rejected without its own time check. C is then disconnected and, on its main
		/// thread after a 3-second wait, reconnected; returning false keeps the timer stopped.
		/// </summary>
		private bool timeToCheckShouldIContinue()
		{
			lock(underSubmitLock)
			{
				OzMessageDeliveryTask[] tasks = underSubmitTasks.ToArray();
				bool markExpired = false;
				foreach(OzMessageDeliveryTask task in tasks)
				{
					markExpired = rejectTaskIfExpired(task, markExpired);
				}
				if(markExpired)
				{
					OzLogger.Log(C.LogSource, LogLevel.Error, "Connection is going to be disconnected, because no response was received.");
					C.Disconnect();
					C.RunOnMainThreadSync(
						"OzPowerMessaging_4_In_5_SubmitTimeout/markExpired", () =>
						{
							Thread.Sleep(3000);
							OzLogger.Log(C.LogSource, LogLevel.Warning, "Connection is going to be reconnected, because it was disconnected due to submit timeout.");
							C.Connect();
						}
					);
					return false;
				}
				return underSubmitTasks.Count > 0;
			}
		}
		
		/// <summary>
		/// Returns markExpired unchanged for tasks with a sentinel tick (0, -1, -2, -3). Example:
		/// started at tick 100,000 with 30 s expected, checked at 131,000: 31,000 &gt; 30,000, so
		/// the task is rejected. When markExpired is already true, the time check is skipped and
		/// the logged timeout is C.SubmitTimeoutInSec().
		/// </summary>
		private bool rejectTaskIfExpired(OzMessageDeliveryTask task, bool markExpired)
		{
			int timeout = C.SubmitTimeoutInSec();
			if(!markExpired) {
				if(task.SubmitStartedTick == 0 ||
					task.SubmitStartedTick == -1 ||
					task.SubmitStartedTick == -2 ||
					task.SubmitStartedTick == -3) return false;

				timeout = task.ExpectedTimeToSubmitInSec;
				if(!(Math.Abs(task.SubmitStartedTick - System.Environment.TickCount) > timeout * 1000)) return false;
			}
			
			// -3 is set before the report so a later timer pass skips this task.
			task.SubmitStartedTick = -3;
			OzLogger.Log(C.LogSource, LogLevel.Warning, "Submit timeout ("+timeout+" sec). The message delivery was not acknowledged. "+task.ToString());
			OzSubmitReport submitReport = new OzSubmitReport(C.ID, OzSubmitReport.SubmitStatusType.Rejected, "", C.ID + " rejected the message due to submit timeout. (" + timeout + " sec).");
			ReportSubmitRejected(task, submitReport);
			return true;
		}

		/// <summary>
		/// Runs on the originating instance, so C here is the sender, and submittedTo is the
		/// instance that accepted the task. The report gets the accepting ID and is added to the
		/// message before the monitor and the report-thread work see it.
		/// </summary>
		private void SubmitAccepted(OzC submittedTo, OzMessageDeliveryTask task, OzSubmitReport submitReport)
		{
			string taskID = task.ID;
			if(task.Message == null) return;
			updateSubmitReport(task, submittedTo, ref submitReport, OzSubmitReport.SubmitStatusType.Submitted);
			OzMessageDeliveryEngineMonitor.Instance.ReportMessageSubmitAccepted(task, submitReport, C, submittedTo);
			C.RunOnReportThreadSync("OzC/SubmitAccepted", () => {
				submitAcceptedSync(submittedTo, taskID, task, submitReport);
			});
		}

		private void submitAcceptedSync(OzC submittedTo, string taskID, OzMessageDeliveryTask taskCopy, OzSubmitReport submitReport)
		{
			try
			{
				if(C.Config.CanLogMessagingEvents)
					LogMessageEvent(taskCopy, "Submit accepted at "+submittedTo.ID+"."+getSubmitReference(taskCopy));
				// In CleanupOnSubmitReport mode accepted tasks are not kept, so later delivery
				// reports for them find nothing in Out_Submit_Accepted and only reach C's general
				// report processing.
				if(C.MessagingCleanupMode() != OzCleanupModeType.CleanupOnSubmitReport)
					Qm.Out_Submit_Accepted.Add(taskCopy);
				if(!SubmitAcceptedIntercepted(taskCopy))
					C.ProcessSubmitAccepted(taskCopy);
				taskCopy.CallOnTaskSubmitted();
			} catch(Exception ex) {
				OzLogger.Log(C.LogSource, LogLevel.Warning, "Error while processing submit accepted event. "+ex.ToString()+" Message: "+taskCopy.ToString());
			}
		}

		private string getSubmitReference(OzMessageDeliveryTask taskCopy)
		{
			OzSubmitReport report = taskCopy.Message.SubmitReport;
			if(report == null) return "";
			return " Submit reference: "+report.SubmitReference;
		}

		/// <summary>
		/// A missing report becomes one with the given status and "No reference available"; ref
		/// passes the new report back to the caller.
		/// </summary>
		private void updateSubmitReport(OzMessageDeliveryTask taskCopy, OzC submittedTo, ref OzSubmitReport submitReport, OzSubmitReport.SubmitStatusType status)
		{
			if(submitReport == null)
				submitReport = new OzSubmitReport(C.ID, status, "No reference available", "");
			submitReport.SubmittedToConnection = submittedTo.ID;
			taskCopy.Message.AddSubmitReport(submitReport);
		}

		/// <summary>
		/// Ignored while InterceptionAllowed is false; unregistering is not gated by that flag.
		/// </summary>
		public void RegisterSubmitAcceptedInterceptor(Func<OzMessageDeliveryTask, bool> func)
		{
			if(!InterceptionAllowed) return;
			lock(_submitAcceptedInterceptors)
			{
				_submitAcceptedInterceptors.Add(func);
			}
		}

		public void UnregisterSubmitAcceptedInterceptor(Func<OzMessageDeliveryTask, bool> func)
		{
			lock(_submitAcceptedInterceptors)
			{
				if(!_submitAcceptedInterceptors.Contains(func)) return;
				_submitAcceptedInterceptors.Remove(func);
			}
		}

		/// <summary>
		/// Unlike in- and out-interceptors, every registered function runs and the results are
		/// ORed, so one true result suppresses ProcessSubmitAccepted without stopping the others
		/// from running.
		/// </summary>
		private bool SubmitAcceptedIntercepted(OzMessageDeliveryTask msg)
		{
			if(_submitAcceptedInterceptors.Count == 0) return false;
			lock(_submitAcceptedInterceptors)
			{
				bool res=false;
				if(_submitAcceptedInterceptors.Count == 0) return false;
				foreach(Func<OzMessageDeliveryTask, bool> iter in _submitAcceptedInterceptors)
				{
					res |= iter(msg);
				}
				return res;
			}
		}

		/// <summary>
		/// The progress is written on C's report thread, then the task is updated in whichever of
		/// Out_Submit_Accepted and Qm.Out holds its ID.
		/// </summary>
		public void SubmitPorgress(OzMessageDeliveryTask task, int progress)
		{
			OzMessageDeliveryTask taskCopy = task;
			C.RunOnReportThreadSync("OzC/SubmitPorgress", () => {
				taskCopy.Progress = progress;
				SubmitProgressSync(taskCopy);
			});
		}

		private void SubmitProgressSync(OzMessageDeliveryTask task)
		{
			try
			{
				if(Qm.Out_Submit_Accepted.ContainsKey(task.ID))
					Qm.Out_Submit_Accepted.UpdateItem(task);
				if(Qm.Out.ContainsKey(task.ID))
					Qm.Out.UpdateItem(task);
				C.ProcessSubmitProgress(task);
			} catch(Exception ex) {
				OzLogger.Log(C.LogSource, LogLevel.Warning, "Error while processing submit process event. "+ex.ToString()+" Message: "+task.ToString());
			}
		}

		/// <summary>
		/// Ensures a report exists and informs the monitor at once; on the report thread the
		/// rejection is processed and the task is then removed from Qm.Out by ID.
		/// </summary>
		public void SubmitRejected(OzMessageDeliveryTask task, OzSubmitReport submitReport, OzC throughConnection)
		{
			string taskID = task.ID;
			updateSubmitRejectedReport(task, ref submitReport, OzSubmitReport.SubmitStatusType.Rejected);
			OzMessageDeliveryEngineMonitor.Instance.ReportMessageSubmitRejected(task, submitReport, C, throughConnection);
			C.RunOnReportThreadSync("OzC/SubmitRejected", () => {
				submitRejectedSynced(taskID, task, submitReport);
				removeTaskFromOutbox(taskID);
			});
		}

		private void removeTaskFromOutbox(string taskID)
		{
			if(!Qm.Out.ContainsKey(taskID)) return;
			Qm.Out.Remove(taskID, true);
		}

		/// <summary>
		/// The log line names ToConnection when set: with it empty it reads "Submit rejected.
		/// &lt;status&gt;". A copy is kept in Out_Submit_Rejected only when C asks for both submit
		/// reports and not-sent storage and the message asks for a delivery or submit report.
		/// </summary>
		private void submitRejectedSynced(string taskID, OzMessageDeliveryTask taskCopy, OzSubmitReport submitReport)
		{
			try
			{
				taskCopy.Progress = 0;
				if(C.Config.CanLogMessagingEvents)
				{
					if(!string.IsNullOrEmpty(taskCopy.Message.ToAddress) || !string.IsNullOrEmpty(taskCopy.Message.ToConnection))
					{
						string logMessage = "Submit rejected at "+taskCopy.Message.ToConnection+". "+submitReport.StatusMessage;
						if(string.IsNullOrEmpty(taskCopy.Message.ToConnection))
							logMessage = "Submit rejected. "+submitReport.StatusMessage;
						LogMessageEvent(taskCopy, logMessage, true, LogLevel.Warning);
					}
				}
				if(C.IsSubmitReportRequested() && C.IsNotSentMessageStorageRequested())
				{
					if(taskCopy.Message.IsDeliveryReportRequested || taskCopy.Message.IsSubmitReportRequested)
						Qm.Out_Submit_Rejected.Add(taskCopy);
				}
				if(!SubmitRejectedIntercepted(taskCopy, submitReport.StatusMessage))
					C.ProcessSubmitRejected(taskCopy);
				taskCopy.CallOnTaskSubmitFailed();
			} catch(Exception ex) {
				OzLogger.Log(C.LogSource, LogLevel.Warning, "Error while processing submit rejected event. "+ex.ToString()+" Message: "+taskCopy.ToString());
			}
		}

		private void updateSubmitRejectedReport(OzMessageDeliveryTask taskCopy, ref OzSubmitReport submitReport, OzSubmitReport.SubmitStatusType status)
		{
			if(submitReport == null)
				submitReport = new OzSubmitReport(C.ID, status, "No reference available", "");
			taskCopy.Message.AddSubmitReport(submitReport);
		}

		public void RegisterSubmitRejectedInterceptor(Func<OzMessageDeliveryTask, string, bool> func)
		{
			if(!InterceptionAllowed) return;
			lock(_submitRejectedInterceptors)
			{
				_submitRejectedInterceptors.Add(func);
			}
		}

		public void UnregisterSubmitRejectedInterceptor(Func<OzMessageDeliveryTask, string, bool> func)
		{
			lock(_submitRejectedInterceptors)
			{
				if(!_submitRejectedInterceptors.Contains(func)) return;
				_submitRejectedInterceptors.Remove(func);
			}
		}

		/// <summary>
		/// Every rejected-interceptor runs with the status message as reason; any true result
		/// suppresses C.ProcessSubmitRejected.
		/// </summary>
		private bool SubmitRejectedIntercepted(OzMessageDeliveryTask msg, string reason)
		{
			if(_submitRejectedInterceptors.Count == 0) return false;
			lock(_submitRejectedInterceptors)
			{
				bool res=false;
				if(_submitRejectedInterceptors.Count == 0) return false;
				foreach(Func<OzMessageDeliveryTask, string, bool> iter in _submitRejectedInterceptors)
				{
					res |= iter(msg, reason);
				}
				return res;
			}
		}
		#endregion

		#region Delivery
		/// <summary>
		/// The monitor is informed before the report is processed, whether processing happens
		/// inline (useThread false) or on C's report thread.
		/// </summary>
		public void Delivered(string taskID, OzDeliveryReport deliveryReport, OzC throughConnection, bool useThread = true)
		{
			OzMessageDeliveryEngineMonitor.Instance.ReportMessageDelivered(taskID, deliveryReport, C, throughConnection);

			if (!useThread)
			{
				deliveredSynced(taskID, deliveryReport);
			}
			else
			{
				C.RunOnReportThreadSync(
					"OzC/Delivered", () =>
					{
						deliveredSynced(taskID, deliveryReport);
					});
			}
		}

		/// <summary>
		/// C.ProcessDeliveryReport_Success runs for every report, but per-task handling needs the
		/// task in Out_Submit_Accepted. The task's final handling waits until
		/// isDeliveryReportingComplete, while CallOnTaskDelivered fires for every report received,
		/// including single parts.
		/// </summary>
		private void deliveredSynced(string taskID, OzDeliveryReport deliveryReport)
		{
			try
			{
				string deliveryStateMessage = null;
				if (C.Config.CanLogMessagingEvents && C.logDeliveryEvents())
				{
					deliveryStateMessage = "Delivery report received with delivered status. '" + deliveryReport + "'";
					OzLogger.Log(C.M.LogSource, LogLevel.Debug, deliveryStateMessage);
				}
				C.ProcessDeliveryReport_Success(deliveryReport);
				
				#region find delivery task
				if(!Qm.Out_Submit_Accepted.ContainsKey(taskID)) return;
				OzMessageDeliveryTask remoteTask = Qm.Out_Submit_Accepted[taskID];
				#endregion
				
				remoteTask.Message.AddToDeliveryReportList(deliveryReport);

				if(C.Config.CanLogMessageDetails)
				{
					LogMessageEvent(remoteTask, deliveryStateMessage, false);
				}

				if (isDeliveryReportingComplete(remoteTask))
                {
                    #region intercept
                    if (!DeliveredIntercepted(remoteTask))
                    {
                        C.ProcessDelivered(remoteTask);
                    }
                    #endregion

                    cleanupDelivered(remoteTask);
                }
				remoteTask.CallOnTaskDelivered();
			} catch(Exception ex) {
				OzLogger.Log(C.LogSource, LogLevel.Warning, "Error while processing delivered event. "+ex.ToString()+" Message: "+taskID);
			}
		}

		/// <summary>
		/// Describes the latest delivery report, falling back to the message ID when none has
		/// arrived.
		/// </summary>
		private string deliveryReportInfo(OzMessageDeliveryTask remoteTask)
		{
			if (remoteTask.Message == null)
			{
				return remoteTask.Message.ID;
			}
			List<OzDeliveryReport> deliveryReports = remoteTask.Message.GetDeliveryReportListCopy();
			if (deliveryReports.Count > 0)
			{
				return deliveryReports[deliveryReports.Count - 1].ToString();
			}
			return remoteTask.Message.ID;
		}

		/// <summary>
		/// These lists are created in createInterceptors and double as their own lock objects.
		/// </summary>
		private List<Func<OzMessageDeliveryTask, bool>> _submitAcceptedInterceptors;
		private List<Func<OzMessageDeliveryTask, string, bool>> _submitRejectedInterceptors;
		private List<Func<OzMessageDeliveryTask, bool>> _deliveredInterceptors;
		public void RegisterDeliveredInterceptor(Func<OzMessageDeliveryTask, bool> func)
		{
			if(!InterceptionAllowed) return;
			lock(_deliveredInterceptors)
			{
				_deliveredInterceptors.Add(func);
			}
		}
		
		/// <summary>
		/// All delivered-interceptors run and their results are ORed; a true result suppresses
		/// C.ProcessDelivered, but cleanupDelivered still runs.
		/// </summary>
		private bool DeliveredIntercepted(OzMessageDeliveryTask msg)
		{
			if(_deliveredInterceptors.Count == 0) return false;
			lock(_deliveredInterceptors)
			{
				bool res=false;
				if(_deliveredInterceptors.Count == 0) return false;
				foreach(Func<OzMessageDeliveryTask, bool> iter in _deliveredInterceptors)
				{
					res |= iter(msg);
				}
				return res;
			}
		}

		/// <summary>
		/// Same threading choice as Delivered; the monitor is informed first.
		/// </summary>
		public void DeliveryFailed(string taskID, OzDeliveryReport deliveryReport, OzC throughConnection, bool useThread = true)
		{
			OzMessageDeliveryEngineMonitor.Instance.ReportMessageDeliveryFailed(taskID, deliveryReport, C, throughConnection);

			if (!useThread)
			{
				deliveryFailedSync(taskID, deliveryReport);
			}
			else
			{
				C.RunOnReportThreadSync(
					"OzC/Undelivered", () =>
					{
						deliveryFailedSync(taskID, deliveryReport);
					});
			}
		}

		/// <summary>
		/// Exactly one report is added per call: the given one, or a NotDelivered report dated now
		/// when none was given, so multipart counting still advances. No interceptor is consulted
		/// on this path.
		/// </summary>
		private void deliveryFailedSync(string taskID, OzDeliveryReport deliveryReport)
		{
			try
			{
				if (C.Config.CanLogMessagingEvents && C.logDeliveryEvents())
				{
					string deliveryStateMessage = "Delivery report received with failed status. '" + deliveryReport + "'";
					OzLogger.Log(this.C.M.LogSource, LogLevel.Debug, deliveryStateMessage);
				}
				C.ProcessDeliveryReport_Failed(deliveryReport);

				#region find task by reported id
				if(!Qm.Out_Submit_Accepted.ContainsKey(taskID)) return ;
				OzMessageDeliveryTask remoteTask = Qm.Out_Submit_Accepted[taskID];
				#endregion

				if (deliveryReport != null)
					remoteTask.Message.AddToDeliveryReportList(deliveryReport);
				appendDeliverFailedReportIfNotPresent(ref deliveryReport, remoteTask);
				LogMessageEvent(remoteTask, "Delivery failed at "+C.ID + ". '"+ deliveryReportInfo(remoteTask) + "'.", false);
				
				if (isDeliveryReportingComplete(remoteTask))
                {
					C.ProcessUndelivered(remoteTask);
					cleanupUndelivered(remoteTask);
				}
			} catch(Exception ex) {
				OzLogger.Log(C.LogSource, LogLevel.Warning, "Error while processing delivery failed event. "+ex.ToString()+" Message: "+taskID);
			}
		}

		/// <summary>
		/// ref lets the caller see the synthesized report; a given report is left untouched because
		/// it was added already.
		/// </summary>
		private void appendDeliverFailedReportIfNotPresent(ref OzDeliveryReport deliveryReport, OzMessageDeliveryTask taskInAcceptedQueue)
		{
			if (deliveryReport != null)
				return;
			deliveryReport = new OzDeliveryReport();
			deliveryReport.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.NotDelivered;
			deliveryReport.DeliveryDate = OzDateTime.Now;
			taskInAcceptedQueue.Message.AddToDeliveryReportList(deliveryReport);
		}

		/// <summary>
		/// Only CleanupOnDeliveryReport mode removes a finished task from Out_Submit_Accepted; in
		/// other modes it stays until the timed queue cleanup.
		/// </summary>
		protected void cleanupDelivered(OzMessageDeliveryTask task)
		{
			if(C.MessagingCleanupMode() != OzCleanupModeType.CleanupOnDeliveryReport)
                return;
            removeMessageFromQueue(task);
		}

		protected void cleanupUndelivered(OzMessageDeliveryTask task)
		{
			if(C.MessagingCleanupMode() != OzCleanupModeType.CleanupOnDeliveryReport)
                return;
            removeMessageFromQueue(task);
		}

        /// <summary>
        /// A message without a PduCount tag of 2 or more is complete on its first report; a
        /// multipart message needs reports for all its parts.
        /// </summary>
        private bool isDeliveryReportingComplete(OzMessageDeliveryTask task)
        {
            if(!isMultipart(task)) return true;
            if(allPartsAcknowledged(task)) return true;
            return false;
        }
                
        /// <summary>
        /// int.Parse throws on a tag that is not a number; the callers' try blocks catch it and log
        /// a warning, leaving the task in place.
        /// </summary>
        private bool isMultipart(OzMessageDeliveryTask task)
        {
            if(!task.Message.Tags.ContainsTag("PduCount")) return false;
            if(int.Parse(task.Message.Tags.GetTag("PduCount")) < 2) return false;
            return true;
        }
        
        /// <summary>
        /// Example with PduCount 3: reports Delivered and NotDelivered count 2, not complete; a
        /// third Delivered makes 3 and completes it. Reports with any other status are not counted,
        /// so three reports of which one is intermediate still count 2.
        /// </summary>
        private bool allPartsAcknowledged(OzMessageDeliveryTask task)
        {
            int numberOfPdus = int.Parse(task.Message.Tags.GetTag("PduCount"));
            List<OzDeliveryReport> reportList = task.Message.GetDeliveryReportListCopy();
            if(reportList.Count < numberOfPdus) return false;
            
            int count = 0;
            foreach(OzDeliveryReport iter in reportList)
            {
                if(iter.DeliveryStatus == OzDeliveryReport.DeliveryStatusType.Delivered ||
                	iter.DeliveryStatus == OzDeliveryReport.DeliveryStatusType.NotDelivered)
                    count++;
            }
            if(count >= numberOfPdus) return true;
            return false;
        }
        
        /// <summary>
        /// Removal is by task ID from Out_Submit_Accepted.
        /// </summary>
        private void removeMessageFromQueue(OzMessageDeliveryTask task)
        {
            if(C.Config.CanLogMessagingEvents)
                OzLogger.Log(C.LogSource, LogLevel.Debug, "Message was successfully processed. No further jobs are neccessary. Removing it from the Sent queue. " + task.ToString());

            Qm.Out_Submit_Accepted.Remove(task.ID);
        }
        #endregion
        
        /// <summary>
        /// Does nothing outside the two cleanup-on-report modes.
        /// </summary>
        protected void cleanupSubmitAccepted(OzMessageDeliveryTask task)
        {
        	if(C.MessagingCleanupMode() != OzCleanupModeType.CleanupOnDeliveryReport &&
        	   C.MessagingCleanupMode() != OzCleanupModeType.CleanupOnSubmitReport)
                return;
            removeMessageFromQueueIfPossibleAfterSubmit(task);
        }

		protected void cleanupSubmitRejected(OzMessageDeliveryTask task)
        {
			if(C.MessagingCleanupMode() != OzCleanupModeType.CleanupOnDeliveryReport &&
			   C.MessagingCleanupMode() != OzCleanupModeType.CleanupOnSubmitReport)
                return;
            removeMessageFromQueueIfPossibleAfterSubmit(task);
		}
		
		/// <summary>
		/// Removal also requires CleanupOnSubmitReport mode, so in CleanupOnDeliveryReport mode
		/// this returns without removing; a ReportWithReferencedMessage delivery report method
		/// keeps the task as well.
		/// </summary>
		private void removeMessageFromQueueIfPossibleAfterSubmit(OzMessageDeliveryTask task)
		{
            if(C.IsDeliveryReportRequested() == OzDeliveryReportMethod.ReportWithReferencedMessage ||
               C.MessagingCleanupMode() != OzCleanupModeType.CleanupOnSubmitReport)
                return;
            removeMessageFromQueue(task);
		}
		
		#region Queue cleanup
		/// <summary>
		/// Entry point for periodic upkeep; the work runs only when isCleanupPossible allows it.
		/// </summary>
		public void Cleanup()
		{
			if(!isCleanupPossible()) return;
			cleanupSafe();
		}

		/// <summary>
		/// An In-mode instance must be connected; messaging must run in normal mode, C must be
		/// started and C.Msg set.
		/// </summary>
		private bool isCleanupPossible()
        {
            if(C.MessagingMode != OzMessagingModeType.Mod_Execute_Normal) return false;
            if(C.ConnectionMode == OzConnectionMode.In && C.ConnectionState != (byte)ConnectionState.Connected) return false;
            if(!C.IsStarted()) return false;
            if(C.Msg == null) return false;
            return true;
        }
        
        private bool cleanupInProgressFlag = false;
        /// <summary>
        /// The flag turns away a second cleanup while one is running. Exceptions are logged and
        /// swallowed, so the busy mark and the flag are both reset afterwards.
        /// </summary>
        private void cleanupSafe()
        {
            if(cleanupInProgressFlag) return;
            cleanupInProgressFlag = true;

            C.Busy.SetBusy("Cleaning up");
 			try
			{
				doCleanup();
			} catch(Exception ex) {
				OzLogger.Log(new OzLogSource[]{OzFeatureCommunication.Instance.LogSource, C.LogSource}, LogLevel.Warning, "Exception while cleaning up at "+C.ID+", "+ex.Message);
			}
			C.Busy.ClearBusy("Cleaning up");
            cleanupInProgressFlag = false;
        }
        
        /// <summary>
        /// The outbox deliverability check runs on every cleanup, C.PerformCleanup next, and the
        /// expiry sweep of all queues at most every 9 minutes.
        /// </summary>
        private void doCleanup()
        {
			checkOldOutboxTasksIfDeliveryIsStillPossible();
			C.PerformCleanup();
			cleanQueuesIfTimeIsUp();
        }

		#region Checking old outbox - check if message is deliverable after a time
		/// <summary>
		/// Needs a non-empty outbox and a non-empty destination list. Each task is checked with
		/// dropOldMessageIfDeliveryNotPossible, which rejects undeliverable ones itself.
		/// </summary>
		private void checkOldOutboxTasksIfDeliveryIsStillPossible()
		{
		   	if(C.ConnectionMode == OzConnectionMode.In && C.ConnectionState != (byte)ConnectionState.Connected)
        		return;
        	if(!isOutboxReady()) return;

			List<OzMessageDeliveryTask> outboxTasks = Qm.Out.Select().Query();
			if(outboxTasks.Count == 0) return;
			OzLogger.Log(C.LogSource, LogLevel.Debug, "Cleaning up outbox with "+outboxTasks.Count+" items");

			OzC[] availableDestinations = getAvailableDestinationList();
			if(availableDestinations.Length == 0) return;
			
			foreach(OzMessageDeliveryTask routedTask in outboxTasks)
			    dropOldMessageIfDeliveryNotPossible(routedTask, availableDestinations);
		}

		private bool isOutboxReady()
		{
			if(Qm == null) return false;
			if(Qm.Out == null) return false;
			if(Qm.Out.Count == 0) return false;
			return true;
		}

        /// <summary>
        /// AddedToOutboxTimeStamp doubles as the time of the last check, limiting checks to one per
        /// task per 30 seconds. Example: a task added at time t is skipped by a cleanup at t+20 s,
        /// checked at t+40 s, and its stamp becomes t+40 s.
        /// </summary>
        private bool dropOldMessageIfDeliveryNotPossible(OzMessageDeliveryTask routedTask, OzC[] availableDestinations)
        {
        	int statusDetailsExpireTimeInSec = 30;

			if(routedTask.AddedToOutboxTimeStamp.AddSeconds(statusDetailsExpireTimeInSec) > OzDateTime.Now) return false;
			
			routedTask.AddedToOutboxTimeStamp = OzDateTime.Now;
			
			return isTaskDeliverable(routedTask, availableDestinations) == false; 
		}

        /// <summary>
        /// With DisableTaskDeliverableChecking set every task counts as deliverable and nothing is
        /// dropped.
        /// </summary>
        private bool isTaskDeliverable(OzMessageDeliveryTask routedTask, OzC[] availableDestinations = null)
        {
			if (DisableTaskDeliverableChecking)
			{
				return true;
			}
			return isTaskDeliverableCheck(routedTask, availableDestinations);
        }

		public bool DisableTaskDeliverableChecking = false;

        /// <summary>
        /// The Through connection itself must be connected, an OzC_Any included; for an OzC_Any at
        /// least one of its possible destinations must also be connected. Failing either test
        /// rejects the task through DropUnDeliverableTask, so a false result means the task is
        /// already rejected.
        /// </summary>
        private bool isTaskDeliverableCheck(OzMessageDeliveryTask routedTask, OzC[] availableDestinations)
        {
			OzC targetConnection = routedTask.RoutingResult.Through;
			if (!isConnectionReadyForDelivery(targetConnection))
			{
				string s = "Message is not deliverable. The target connection " + routedTask.RoutingResult.ThroughConnectionID + " is not connected. Sent by " + C.ID;
				DropUnDeliverableTask(routedTask, s);
				return false;
			}
			if(targetConnection is OzC_Any)
			{
				if(availableDestinations == null) 
					availableDestinations = getAvailableDestinationList();

				IEnumerable<OzC> possibleDestinations = (targetConnection as OzC_Any).selectAllPossibleDestinations(availableDestinations);
				foreach(OzC c in possibleDestinations)
				{
					if(isConnectionReadyForDelivery(c)) return true;
				}
				
				string s = "Message is not deliverable. No possible connections for delivery are connected. Using "+routedTask.RoutingResult.ThroughConnectionID + ". Sent by "+C.ID;
				DropUnDeliverableTask(routedTask, s);
				return false;
			}
			return true;
        }
        		
		private bool isConnectionReadyForDelivery(OzC conn)
        {
			if(conn == null) return false;
			if(conn.ConnectionState != (byte)ConnectionState.Connected) return false;
		
			return true;
        }

		/// <summary>
		/// The rejection goes through SubmitRejected, which also removes the task from Qm.Out on
		/// the report thread.
		/// </summary>
		public void DropUnDeliverableTask(OzMessageDeliveryTask routedTask, string msg)
        {
			LogMessageEvent(routedTask, msg);
			routedTask.Progress = 0;
			OzSubmitReport submitReport = new OzSubmitReport(C.ID, OzSubmitReport.SubmitStatusType.Rejected, "", msg);
			routedTask.Message.AddSubmitReport(submitReport);
			SubmitRejected(routedTask, submitReport, C);
        }
        
        /// <summary>
        /// Cached copy of the engine's destination list and the TickCount when it was last taken.
        /// </summary>
        OzC[] _availableDestinationList = null;
        int _availableDestinationListRefresh = 0; //Timestamp of the list
        
        private OzC[] getAvailableDestinationList()
        {
        	if(shouldUpdateAvailableDestList())
        		_availableDestinationList = OzMessageDeliveryEngine.Instance.Destinations;
        	return _availableDestinationList;
        }
        
		/// <summary>
		/// The cache is refreshed when empty, when the engine's LastDestinationListUpdate is
		/// greater than the stored stamp, or when the two values differ by more than 60*60; each
		/// refresh stores the current TickCount.
		/// </summary>
		private bool shouldUpdateAvailableDestList()
		{
			int now = Environment.TickCount;
			if(_availableDestinationList == null) { _availableDestinationListRefresh = now; return true; }

			int served = OzMessageDeliveryEngine.Instance.LastDestinationListUpdate;
			if(_availableDestinationListRefresh < served) { _availableDestinationListRefresh = now; return true; }

			if((Math.Abs(_availableDestinationListRefresh - served)) > (60 * 60))
				{ _availableDestinationListRefresh = now; return true; }
			
			return false;
		}
        
        /// <summary>
        /// LastQueuCleaning starts at DateTime.MinValue, so the first call always cleans; later
        /// calls clean at most every 9 minutes.
        /// </summary>
        private void cleanQueuesIfTimeIsUp()
        {
            if(Qm == null) return;
			if(OzDateTime.Now - LastQueuCleaning < new TimeSpan(0,9,0)) return;
			cleanQueues();
			LastQueuCleaning = OzDateTime.Now;
        }
        
		DateTime LastQueuCleaning;
		
		bool _folderCleanupInProgress = false;
        /// <summary>
        /// Requires auto-clean enabled and a cleanup mode other than KeepForever. Exceptions are
        /// swallowed without logging, and the flag is reset afterwards.
        /// </summary>
        private void cleanQueues()
        {
			if(C.Config.Cleanup == null) return;
			if(!C.Config.Cleanup.EnableAutoClean) return;
			if(C.MessagingCleanupMode() == OzCleanupModeType.KeepForever) return;
			if(_folderCleanupInProgress) return;
			
			_folderCleanupInProgress = true;
			try
			{
				cleanQueuesSafe();
			}catch
			{
			}
			_folderCleanupInProgress = false;
		}
		
		/// <summary>
		/// The same expiry rule applies to all seven queues, in this order.
		/// </summary>
		private void cleanQueuesSafe()
		{
			cleanQueue(Qm.In);
			cleanQueue(Qm.Out);
			cleanQueue(Qm.Out_Submit_Accepted);
			cleanQueue(Qm.Out_Submit_Accepted_Delivered);
			cleanQueue(Qm.Out_Submit_Accepted_DeliveryFailed);
			cleanQueue(Qm.Out_Submit_Rejected);
			cleanQueue(Qm.Deleted);
		}
		
		/// <summary>
		/// Age is measured from the message's CreateDate. Example: with a ValidityTime of 7 days,
		/// every task whose message was created more than 7 days ago is removed from q.
		/// </summary>
		private void cleanQueue(OzQueue q)
		{
			TimeSpan validityPeriod = C.Config.Cleanup.ValidityTime;
            DateTime cutoffTime = OzDateTime.Now - validityPeriod;
			List<OzMessageDeliveryTask> expired = q.Select().Where(x => x.Message.CreateDate < cutoffTime).Query();
			if(expired.Count == 0) return;
			OzLogger.Log(C.LogSource, LogLevel.Warning, "Removing "+expired.Count.ToString()+" expired messages from queue "+q.Name+". Validity time: "+C.Config.Cleanup.ValidityTime);

			q.Remove(expired);
		}
		#endregion
		#endregion
		#region Control table
		/// <summary>
		/// This instance contributes no rows to the control table.
		/// </summary>
		public override List<OzControlTableItem> GetControlTableItems(OzHttpRequestParams r)
		{
			return new List<OzControlTableItem>();
		}
		#endregion
		
		#region Throughput counters
		/// <summary>
		/// Timestamps of tasks this instance started submitting to C; mpmCleaned_In is the time of
		/// the last prune.
		/// </summary>
		private DateTime mpmCleaned_In;
		private LinkedList<DateTime> mpmLog_In;

		void resetMPM_In_Log()
		{
			if(mpmLog_In == null)
				mpmLog_In = new LinkedList<DateTime>();
			
			mpmCleaned_In = OzDateTime.Now;
			lock(mpmLog_In) mpmLog_In.Clear();				
		}
		/// <summary>
		/// Prunes, then appends count entries carrying the same timestamp.
		/// </summary>
		public void registerInMPM_In_Log(int count)
		{
            lock (mpmLog_In)
            {
                cleanMPM_In_Log();
                DateTime now = OzDateTime.Now;
                for(int i=0; i<count; i++)
                    mpmLog_In.AddLast(now);
            }
		}

		/// <summary>
		/// Runs at most every 10 seconds, and callers hold the lock. If the newest entry is more
		/// than 15 s older than the prune time, the whole log is cleared so an idle period reads as
		/// zero rather than as an old burst. Example: last entry 20 s old, log cleared.
		/// </summary>
		void cleanMPM_In_Log()
		{
			if(mpmCleaned_In.AddSeconds(10) > OzDateTime.Now) return;
			mpmCleaned_In = OzDateTime.Now;
			if(mpmLog_In == null) return;
			if(mpmLog_In.Count == 0) return;
			
			// Cleaning up the entire queue every N second
			if((mpmCleaned_In - mpmLog_In.Last.Value).TotalSeconds > 15)
			{
				mpmLog_In.Clear();
				return;
			}

			DateTime validityLimit = OzDateTime.Now.AddMinutes(-5); // 5 min window
			while(mpmLog_In.First != null && mpmLog_In.First.Value < validityLimit)
				mpmLog_In.RemoveFirst();
		}

		public void MPM_In_Refresh()
		{
			if (mpmLog_In == null) return;
            lock (mpmLog_In)
            {
				cleanMPM_In_Log();
			}
		}

		/// <summary>
		/// Rate over the span between oldest and newest entry. Example: 120 entries spanning 30,000
		/// ms give 120 / 30,000 × 60,000 = 240 per minute. One entry returns 1; entries all sharing
		/// one timestamp return their count.
		/// </summary>
		public double MPM_In()
		{
			if(mpmLog_In == null) return 0;
            lock (mpmLog_In)
            {
                int count = mpmLog_In.Count;
                if(count == 0)
                    return 0;
                if(count == 1)
                    return 1;
                DateTime first = mpmLog_In.First.Value;
                DateTime last = mpmLog_In.Last.Value;
                if(first >= last) { return count; }
                TimeSpan d = last - first; //Difference
                double ms = d.TotalMilliseconds;
                if (ms <= 0)
                    return count;
                return (count/ms) * 60 * 1000;
            }
		}
		#endregion

		#region Messages per minute
		/// <summary>
		/// Timestamps of tasks destinations took from this outbox, recorded in
		/// GetMessagesForSubmission.
		/// </summary>
		private DateTime mpmCleaned_Out;
		private LinkedList<DateTime> mpmLog_Out;

		void resetMPM_Out_Log()
		{
			if(mpmLog_Out == null)
				mpmLog_Out = new LinkedList<DateTime>();
			
			mpmCleaned_Out = OzDateTime.Now;
            lock (mpmLog_Out)
            {
                mpmLog_Out.Clear();
            }
		}
		
		public void registerInMPM_Out_Log(int count)
		{
			lock(mpmLog_Out)
			{
				cleanMPM_Out_Log();
				DateTime now = OzDateTime.Now;
				for(int i=0; i<count; i++)
					mpmLog_Out.AddLast(now);
			}
		}

		/// <summary>
		/// Locks mpmLog_Out itself; callers already hold that lock, and re-entry on the same thread
		/// does not block.
		/// </summary>
		void cleanMPM_Out_Log()
        {
            lock (mpmLog_Out)
            {
            	if(mpmCleaned_Out.AddSeconds(10) > OzDateTime.Now) return;
				mpmCleaned_Out = OzDateTime.Now;
				if(mpmLog_Out == null) return;
				if(mpmLog_Out.Count == 0) return;
	
				// Cleaning up the entire queue every N second
				if((mpmCleaned_Out - mpmLog_Out.Last.Value).TotalSeconds > 15)
				{
					mpmLog_Out.Clear();
					return;
				}
	
				DateTime validityLimit = OzDateTime.Now.AddMinutes(-5); // 5 min window
				while(mpmLog_Out.First != null && mpmLog_Out.First.Value < validityLimit)
					mpmLog_Out.RemoveFirst();
            }
        }

		public void MPM_Out_Refresh()
		{
			if (mpmLog_Out == null) return;
            lock (mpmLog_Out)
            {
				cleanMPM_Out_Log();
			}
		}
		
		/// <summary>
		/// Same formula as MPM_In, applied to the outgoing log.
		/// </summary>
		public double MPM_Out()
		{
			if(mpmLog_Out == null) return 0;
            lock (mpmLog_Out)
            {
                int count = mpmLog_Out.Count;
                if(count == 0)
                    return 0;
                if(count == 1)
                    return 1;
                DateTime first = mpmLog_Out.First.Value;
                DateTime last = mpmLog_Out.Last.Value;
                if(first >= last) { return count; }
                TimeSpan d = last - first; //Difference
                double ms = d.TotalMilliseconds;
                if (ms <= 0)
                    return count;
                return (count/ms) * 60 * 1000;
            }
		}
		#endregion

		#region Postponed sendings
        /// <summary>
        /// Turns away a new Schedule call while a scheduling job is queued or running; cleared at
        /// the end of scheduleOnMyThread.
        /// </summary>
        private bool scheduleInProgressFlag = false;
		DateTime LastScheduling;
		/// <summary>
		/// Needs C connected and a message thread; the work runs on C.MessageThread.
		/// </summary>
		public void Schedule()
		{
			if(C.ConnectionState != (byte)ConnectionState.Connected) return;
			if(scheduleInProgressFlag) return;
			if(C.MessageThread == null) return;
			scheduleInProgressFlag = true;
			C.MessageThread.RunJobSync(
				"OzC/"+C.ID+"/schedule", scheduleOnMyThread
			);
		}
		
		private void scheduleOnMyThread()
		{
			C.Busy.SetBusy("Scheduling");
 			try
			{
				doschedule();
			} catch(Exception ex) {
				OzLogger.Log(new OzLogSource[]{OzFeatureCommunication.Instance.LogSource, C.LogSource}, LogLevel.Warning, "Exception while cleaning up at "+C.ID+", " + ex.Message);
			}
			C.Busy.ClearBusy("Scheduling");
			scheduleInProgressFlag = false;
		}
		
        private void doschedule()
        {
			processScheduledIfTimeIsUp();
        }
        
		/// <summary>
		/// LastScheduling starts at DateTime.MinValue, so the first run always processes; later
		/// runs at most once per minute.
		/// </summary>
		private void processScheduledIfTimeIsUp()
        {
            if(Qm == null) return;
			if(OzDateTime.Now - LastScheduling < new TimeSpan(0,1,0)) return;
			processScheduled();
			LastScheduling = OzDateTime.Now;
        }
        
        private void processScheduled()
        {
        	processScheduledInOutbox();
        	processScheduledInInbox();
        }
        
        /// <summary>
        /// Postponed tasks whose TimeToSend has passed are queued again through QueueForDelivery on
        /// C's main thread, then removed from the postponed queue without raising queue events.
        /// </summary>
        private void processScheduledInOutbox()
        {
			OzQueue scheduled = Qm.Out_Submit_Postponed;
			if(scheduled == null) return;
			DateTime time = OzDateTime.Now;
			List<OzMessageDeliveryTask> matched = scheduled.Select().Where(x => x.Message != null && x.Message.TimeToSend < time).Query();
			if(matched.Count == 0) return;
			foreach(OzMessageDeliveryTask iter in matched)
				QueueForDelivery(iter);
			Qm.Out_Submit_Postponed.RemoveWithoutEvent(matched);
        }
        
        /// <summary>
        /// Postponed incoming tasks whose time has passed are moved back into Qm.In.
        /// </summary>
        private void processScheduledInInbox()
        {
			if(Qm == null) return;
			if(Qm.In_Processing_Postponed == null) return;
			DateTime time = OzDateTime.Now;
			List<OzMessageDeliveryTask> matched = Qm.In_Processing_Postponed.Select().Where(x => x.Message != null && x.Message.TimeToSend < time).Query();
			Qm.In.Add(matched);
			Qm.In_Processing_Postponed.RemoveWithoutEvent(matched);
        }

		/// <summary>
		/// Returns true when the task has been diverted. Example: ValidUntil 2 minutes ago moves it
		/// to Qm.Deleted, while 30 s ago still lets it through. A TimeToSend 30 s ahead is sent
		/// now; 5 minutes ahead goes to Qm.Out_Submit_Postponed, provided it is also a minute past
		/// OzMessage.MessageCreateDateWithOffset.
		/// </summary>
		private bool Rescheduled(OzMessageDeliveryTask task)
        {
			if(task == null || task.Message == null) return false;
			DateTime now = OzDateTime.Now;
			if(task.Message.ValidUntil < now.AddMinutes(-1))
			{
				if(task.Message.ValidUntil.Year > 1970) // Earlier values mean the validity period is not defined
				{
					OzMessageDeliveryTask earlyQueuedTask = task;
					LogMessageEvent(earlyQueuedTask, "Validity period expired, message added to deleted queue at "+C.ID+".");
					Qm.Deleted.Add(earlyQueuedTask);
					return true;
				}
			}
			if(task.Message.TimeToSend >= now.AddMinutes(1))
				if(task.Message.TimeToSend >= OzMessage.MessageCreateDateWithOffset.AddMinutes(1))
			{
				OzMessageDeliveryTask deliveryTaskToBeSentLater = task;
				LogMessageEvent(deliveryTaskToBeSentLater, "Envelope scheduled to be sent on '" + task.Message.TimeToSend + "'. Added to scheduled queue of "+C.ID+".");
				Qm.Out_Submit_Postponed.Add(deliveryTaskToBeSentLater);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Settles everything still under submit and restarts both per-minute logs, so figures and
		/// pending tasks from before the change do not carry over.
		/// </summary>
		public void Reset_C_ConnectDisconnect()
		{
			UnderSubmitCleanup();
			resetMPM_Out_Log();
			resetMPM_In_Log();
		}

		#endregion
		
		#region Intercept routine
		/// <summary>
		/// Gates registration of all interceptor kinds; interceptors already registered keep
		/// running when it is set false.
		/// </summary>
		public bool InterceptionAllowed = true;
		
		/// <summary>
		/// Both lists double as their own lock objects.
		/// </summary>
		private List<OzMessageInterceptor> _outInterceptors;
		private List<OzMessageInterceptor> _inInterceptors;
		
		/// <summary>
		/// IDs of destinations where this instance is registered as a source; also the lock for the
		/// registration methods.
		/// </summary>
		public List<string> Registrations;
		
		/// <summary>
		/// Limits, together with C.BatchSize, how many tasks may be under submit at once; the
		/// constructor sets it to 1.
		/// </summary>
		public int WindowSize;
		#endregion

        #region Timing Log statistics
		const bool _logSubmitTimingQueuing = false;
		const bool _logSubmitTimingIntoMessages = false;
        #endregion
		
		#region Constructor + additional small code
		/// <summary>
		/// Creates every lock object and list before any Out or register call can use them; the
		/// queue manager is created later by StartMessaging.
		/// </summary>
		public OzPowerMessaging()
		{
   			_messagingInitialized = false;
			WindowSize = 1;
			underSubmitLock = new object();
			Registrations = new List<string>();
			RegisteredSources = new List<OzC>();
			storeForLater_Setup();
			createInterceptors();
		}

		private void createInterceptors()
		{
			_outInterceptors = new List<OzMessageInterceptor>();
			_inInterceptors = new List<OzMessageInterceptor>();
			_submitAcceptedInterceptors = new List<Func<OzMessageDeliveryTask, bool>>();
			_submitRejectedInterceptors = new List<Func<OzMessageDeliveryTask, string, bool>>();
			_deliveredInterceptors = new List<Func<OzMessageDeliveryTask, bool>>();
		}
		#endregion
		#region Events / CallEvents
		
		public event EventHandler<OzEventArgs<OzMessageDeliveryTask, OzRefBool>> OnSubmitRequest;
		/// <summary>
		/// A handler cancels the submit by setting cancel.Value; the Out overloads check it after
		/// this call.
		/// </summary>
		public void CallOnSubmitRequest(OzMessageDeliveryTask task, OzRefBool cancel)
		{
            OnSubmitRequest.Raise(this, new OzEventArgs<OzMessageDeliveryTask, OzRefBool>(task, cancel));
		}

		/*
		 * Should be used when the connection stack handled the message without any error.
		 * Sending is finished.
		 * In case of traditional messaging connection, considered as Submit Ok.
		 */
		public event EventHandler<OzEventArgs<OzMessageDeliveryTask>> OnSubmitSuccess;

		/*
		* Transmission is finished successfully, delivery report is ready to deliver (still waiting for delivery report in)
		*/
		public void CallOnSubmitSuccess(OzMessageDeliveryTask job, string message = "")
		{
			CallOnSubmitSuccess(new OzEnvelopeDeliveryArgs(job, "", message));
		}
		
		public void CallOnSubmitSuccess(List<OzMessageDeliveryTask> jobs)
		{
			foreach(OzMessageDeliveryTask job in jobs)
				CallOnSubmitSuccess(new OzEnvelopeDeliveryArgs(job));
		}

        /// <summary>
        /// Raises OnSubmitSuccess, moves the task from Qm.Out to Out_Submit_Accepted, fires its
        /// completion callback, and then reports acceptance with a fresh Submitted report unless
        /// the task has no originating instance. Exceptions after the move are logged, not
        /// rethrown.
        /// </summary>
        public void CallOnSubmitSuccess(OzEnvelopeDeliveryArgs args)
		{
			OzMessageDeliveryTask job = args.DeliveryTask;
		
			OnSubmitSuccess.Raise(this, new OzEventArgs<OzMessageDeliveryTask>(job));
			Qm.MoveTask(Qm.Out, Qm.Out_Submit_Accepted, job);
			try
			{
				args.DeliveryTask.CallOnTaskCompleted();
				OzSubmitReport submitReport = new OzSubmitReport(C.ID, OzSubmitReport.SubmitStatusType.Submitted, "");
				if (args.DeliveryTask.RoutingResult.From == null)
				{
					return;
				}
				ReportSubmitAccepted(args.DeliveryTask, submitReport);
			} catch(Exception ex) {
				OzLogger.Log(C.M.LogSource, LogLevel.Error, ex.Message);
			}
		}
		
		/*
		 * Failed from connection code to send to physical or logical destination.
		 */
		public event EventHandler<OzEventArgs<OzMessageDeliveryTask, string>> OnSubmitFailed;
		public void CallOnSubmitFailed(OzMessageDeliveryTask job, string reason, string message = "")
		{
			CallOnSubmitFailed(new OzEnvelopeDeliveryArgs(job, reason, message));
		}
		
		public void CallOnSubmitFailed(List<OzMessageDeliveryTask> jobs, string reason)
		{
			foreach(OzMessageDeliveryTask job in jobs)
				CallOnSubmitFailed(job, reason);
		}

		/*
		* Failed to send message from connection stack, because of connection error
		*/
		public void CallOnSubmitFailed(OzEnvelopeDeliveryArgs args)
		{
			OzMessageDeliveryTask job = args.DeliveryTask;
		
			OnSubmitFailed.Raise(this, new OzEventArgs<OzMessageDeliveryTask, string>(job, args.Result));
			// The three result texts are matched exactly and case-sensitively; those tasks move to
			// the postponed queue, and any other text moves the task to Out_Submit_Rejected. Both
			// paths then report a rejection.
			if(args.Result == "Time restriction." || args.Result == "Connection error." || args.Result == "Credit limit.")
		    {
				Qm.MoveTask(Qm.Out, Qm.Out_Submit_Postponed, job);
		    }
			else
			{
				Qm.MoveTask(Qm.Out, Qm.Out_Submit_Rejected, job);
			}

			try
			{
				args.DeliveryTask.CallOnTaskCompleted();
				OzSubmitReport submitReport = new OzSubmitReport(C.ID, OzSubmitReport.SubmitStatusType.Rejected, args.Result);
				if (args.DeliveryTask.RoutingResult.From == null)
				{
					return;
				}
				ReportSubmitRejected(args.DeliveryTask, submitReport);
			} catch(Exception ex) {
				OzLogger.Log(C.M.LogSource, LogLevel.Error, ex.Message);
			}
		}
		
		public void CallOnSubmitProgress(OzEnvelopeDeliveryArgs args, int percent)
		{
			args.DeliveryTask.Progress = percent;
			CallOnSubmitProgress(args);
		}
		
		public void CallOnSubmitProgress(OzMessageDeliveryTask job, int percent)
		{
			job.Progress = percent;
			CallOnSubmitProgress(new OzEnvelopeDeliveryArgs(job));
		}
		
		/// <summary>
		/// Progress goes to the originating instance's SubmitPorgress; a task without From is
		/// ignored and exceptions are logged as warnings.
		/// </summary>
		public void CallOnSubmitProgress(OzEnvelopeDeliveryArgs args) {
			if (args.DeliveryTask.RoutingResult.From == null)
			{
				return;
			}
			try
			{
				args.DeliveryTask.RoutingResult.From.Msg.SubmitPorgress(args.DeliveryTask, args.DeliveryTask.Progress);
			}
			catch (Exception ex)
			{
				string m_ = "Could not report porgress. " + ex.Message;
				OzLogger.Log(C.LogSource, LogLevel.Warning, m_);
			}
		}
		#endregion
		#region Qm
		private OzQManager _qm = null;
		/// <summary>
		/// Null until createQueueManager runs and again after disposeQm.
		/// </summary>
		public OzQManager Qm { get { return _qm; } }

		/// <summary>
		/// The handler is attached before Setup so the load event cannot be missed; if Setup raises
		/// it synchronously, WaitOne returns at once because the ManualResetEvent stays set. When a
		/// queue manager already exists the method returns without waiting.
		/// </summary>
		private void createQueueManager()
		{
			qmReady = new ManualResetEvent(false);
			if(_qm != null) return;
			_qm = new OzQManager();
			_qm.OnLoadCompleted += this._qm_OnLoadCompleted;
			_qm.Setup(C);
			qmReady.WaitOne();
		}

		/// <summary>
		/// Detaches itself so it runs once, creates the queues, links each queue to the manager,
		/// releases the waiting createQueueManager and reports the outbox as loaded.
		/// </summary>
		void _qm_OnLoadCompleted(object sender, EventArgs e)
		{
			_qm.OnLoadCompleted -= this._qm_OnLoadCompleted;
			_qm.CreateQueues();

			foreach (OzQueue q in _qm.Select().Query())
				q.SetQueueManager(_qm);
			qmReady.Set();
			OutboxLoaded = true;
			NotifyConnectionManagerAboutOutboxReadyStatus();
		}
		#endregion

		/// <summary>
		/// Makes AllOutboxesLoaded_RegisterAsSourceAtDestinations run its registration once.
		/// </summary>
		private bool _alreadyRegisteredAtDestinations = false;

		private ManualResetEvent qmReady;
		
		/// <summary>
		/// OutboxLoaded and ConnectionUp must both be true before the connection manager is told;
		/// both setters call NotifyConnectionManagerAboutOutboxReadyStatus, so either order of
		/// events works.
		/// </summary>
		public bool OutboxLoaded = false;
		public bool ConnectionUp = false;
		

		
		#region Messaging control code
		/// <summary>
		/// Starts C when it has no message thread and threading is not disabled, registers with the
		/// delivery engine as a destination, and requests the first batch.
		/// </summary>
		public void MessagingConnectionUp()
		{
			if(C.MessageThread == null && C.ThreadModel() != OzThreadingModel.Disabled) C.Start();

			OzMessageDeliveryEngine.Instance.RegisterDestination(C);
			
			ConnectionUp = true;
			NotifyConnectionManagerAboutOutboxReadyStatus();
			
			ReadyForNext_In_Message();
		}

		void NotifyConnectionManagerAboutOutboxReadyStatus()
		{
			if(!OutboxLoaded || !ConnectionUp) return;
			OzConnectionManager.Instance.OutboxLoaded();
		}
		
		/// <summary>
		/// Runs once and only after this outbox has loaded: it registers as a source at every
		/// destination that already has tasks waiting in the outbox, so those destinations start
		/// pulling them.
		/// </summary>
		public void AllOutboxesLoaded_RegisterAsSourceAtDestinations()
		{
			if(!OutboxLoaded || _alreadyRegisteredAtDestinations) return;
			_alreadyRegisteredAtDestinations = true;
			List<string> qualifiedDests = Qm.Out.GetQualifiedDestinations();
			RegisterAsSourceAtQualifiedDestinations(qualifiedDests);
		}
		
		public void MessagingConnectionDown()
		{
			OzMessageDeliveryEngine.Instance.UnregisterDestination(C);
		}
		#endregion
		#region Generic messaging log
		/// <summary>
		/// A task without a message is ignored. The system log line needs logIntoSyslog and
		/// messaging-event logging; the delivery-history entry depends on the message's
		/// DeliveryHistoryEnabled, set in OutImmediately.
		/// </summary>
		public void LogMessageEvent(OzMessageDeliveryTask routedTask, string logMessage, bool logIntoSyslog = true, LogLevel logLevel = LogLevel.Debug)
		{
			if((routedTask.Message == null)){
				return;
			}

			if(logIntoSyslog && C.Config.CanLogMessagingEvents)
			{
				OzLogger.Log(C.LogSource, logLevel, logMessage+ " "+routedTask.Message.ToStringShort(C).ToFakeSingleLine()+ " Task ID: "+routedTask.ID);
			}
			if(routedTask.Message.DeliveryHistoryEnabled)
			{
				routedTask.Message.AddToDeliveryHistory(logMessage);
			}
		}
		#endregion
		#region uninstall
		public override void GetReadyForUninstall()
		{
			if(Qm == null) return;
			Qm.PrepareForUninstall();
		}
		#endregion
		#region Dispose connection
		/// <summary>
		/// The queue manager is disposed before the base class disposes its own resources;
		/// afterwards Qm returns null.
		/// </summary>
		protected override void SafeDispose()
		{
			disposeQm();
			base.SafeDispose();
		}
		
		void disposeQm()
		{
			if(_qm == null) return;
			Qm.Dispose();
			_qm = null;
		}
		#endregion
	}
}
