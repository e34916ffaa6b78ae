/*
 * Runs incoming messages and outgoing submit-accepted, submit-rejected, delivered and undelivered
 * events through overridable handlers on a processing thread, and parks those that fail or stay
 * pending in a queue for later passes. Each event is wrapped in an OzProcessingRequest subclass
 * that fixes its handler, queue type and log name, and the handler's result picks the success,
 * failure or pending step. Retry count, queued flag and queue name live in the message tags, so
 * they survive when a queued task is wrapped again. Queue passes walk each queue by position under
 * a per-type OzQProcProgress and restart until it is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;

namespace Ozeki
{
    /// <summary>
    /// Managed messaging can be used, when controlling the flow of messages is needed.
    /// </summary>
    [DataContract(Name = "OzC_ManagedMessaging", Namespace = "Ozeki")]
    public class OzC_ManagedMessaging : OzC
    {

        /// <summary>
        /// Retry budget stored in the Tries tag. A failure while the tag is above zero requeues the
        /// task and lowers the tag by one, so with 6 the requeues happen at counts 6 down to 1 and
        /// a failure at count 0 drops the task: one first run plus six retries.
        /// </summary>
        private const int MAX_tries = 6;
        /// <summary>
        /// Tag set to "1" when a task is added to a retry queue and to "0" when removeFromQueue
        /// takes it out; the success steps check it before removing.
        /// </summary>
        private const String TAG_Queued = "Queued";
        private const String TAG_Tries = "Tries";
        /// <summary>
        /// Tag holding the name of the queue the task was added to, which removeFromQueue uses to
        /// find that queue again.
        /// </summary>
        private const String TAG_QueueName = "QueueName";
        /// <summary>
        /// One progress object per OzQType value, filled by initProcessQLocks; each is both the
        /// lock and the pass state for its queue type.
        /// </summary>
        private Dictionary<OzQType, OzQProcProgress> QLocks;

        #region Thread for processing

        /// <summary>
        /// Thread on which new events and incoming queued tasks run their handlers through
        /// RunJobSync; created at init and stopped in SafeDispose.
        /// </summary>
        private OzThreadModule processingThread;

        #endregion

        #region MessageProcessor

        /// <summary>
        /// Entry point for a submit-accepted event: wraps the task with its overridable handler,
        /// resets the retry budget and runs it on the processing thread. The other three outgoing
        /// entry points follow the same pattern with their own request type.
        /// </summary>
        public sealed override void ProcessSubmitAccepted(OzMessageDeliveryTask task)
        {
            OzProcessingRequest_SubmitAccepted req = new OzProcessingRequest_SubmitAccepted(task, processSubmitAcceptedManaged);
            // Resetting the tag here gives each new event a full retry budget, even if the message
            // carries a count from earlier processing.
            setTryCount(req, MAX_tries);
            processManaged_Out_SubmitResult(req);
            
        }

        public sealed override void ProcessSubmitRejected(OzMessageDeliveryTask task)
        {
            OzProcessingRequest_SubmitRejected req = new OzProcessingRequest_SubmitRejected(task, processSubmitRejectedManaged);
            setTryCount(req, MAX_tries);
            processManaged_Out_SubmitResult(req);
        }

		public sealed override void ProcessDelivered(OzMessageDeliveryTask task)
		{
            OzProcessingRequest_Deivered req = new OzProcessingRequest_Deivered(task, processDeliveredManaged);
            setTryCount(req, MAX_tries);
            processManaged_Out_SubmitResult(req);
		}

		public sealed override void ProcessUndelivered(OzMessageDeliveryTask task)
		{
            OzProcessingRequest_DeliveryFailed req = new OzProcessingRequest_DeliveryFailed(task, processUndeliveredManaged);
            setTryCount(req, MAX_tries);
            processManaged_Out_SubmitResult(req);
		}

        #endregion

        #region explicit managed processing

        #region common processing logic
        /// <summary>
        /// Reads the remaining tries from the Tries tag; a missing or empty tag is first seeded
        /// with MAX_tries, and that value is returned. A non-numeric tag makes Int32.Parse throw
        /// FormatException.
        /// </summary>
        private int getTryCount(OzProcessingRequest request)
        {
            String tryCountStr = request.Task.Message.Tags.GetTag(TAG_Tries);
            if (String.IsNullOrEmpty(tryCountStr))
            {
                tryCountStr = MAX_tries.ToString();
                request.Task.Message.Tags.AddTag(TAG_Tries, tryCountStr);
            }

            return Int32.Parse(tryCountStr);
        }

        /// <summary>
        /// Stores the count as a decimal string, the form getTryCount parses back.
        /// </summary>
        private void setTryCount(OzProcessingRequest request, int trycount)
        {
            request.Task.Message.Tags.AddTag(TAG_Tries, trycount.ToString());
        }
        #endregion

        #region incoming processing logic
        /// <summary>
        /// Accepts an incoming task with a full try budget, hands it to the processing thread and
        /// returns Pending at once; the outcome is reported later through Msg by the success or
        /// failure step.
        /// </summary>
        public sealed override OzProcResult In(OzMessageDeliveryTask task)
		{
            if (Config.CanLogMessagingEvents)
            {
                OzLogger.Log(LogSource, LogLevel.Debug, "Managed messaging accepted task. " + task.ToString());
            }
            OzProcessingRequest_In req = new OzProcessingRequest_In(task, InManaged);
            setTryCount(req, MAX_tries);
            processManaged_In(req);
			return OzProcResult.Pending;
		}

        /// <summary>
        /// Used both for new incoming tasks and for tasks taken from the In queue by procFromQ.
        /// </summary>
        private void processManaged_In(OzProcessingRequest request)
        {
            processingThread.RunJobSync("OzC_ManagedMessaging/processManagedIn", () =>
            {
                processManagedInSync(request);
            });
        }

		/// <summary>
		/// An exception from the handler counts as Failed, so a throwing handler still goes through
		/// the retry accounting.
		/// </summary>
		private void processManagedInSync(OzProcessingRequest request)
        {
            try
            {
                if (Config.CanLogMessagingEvents)
                {
                    OzLogger.Log(LogSource, LogLevel.Debug, "Processing message (In). " + request.Task.ToString());

                }
                request.Ret = request.ProcessingFunc(request.Task);
            }
            catch (Exception exc)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not process message (In). " + request.Task.ToString() + " " + exc.Message);
                request.Ret = OzProcResult.Failed;

                // The early return keeps handleResultIn from running a second time for the same
                // failure.
                handleResultIn(request);

                return;
            }
            handleResultIn(request);
		}

        /// <summary>
        /// Success and Failed close this attempt, so Msg is told it may pass the next incoming
        /// message; any other result parks the task as pending without that signal.
        /// </summary>
        private void handleResultIn(OzProcessingRequest request)
        {
            switch (request.Ret)
            {
                case OzProcResult.Success: procResultSuccess(request); Msg.ReadyForNext_In_Message(); break;
                case OzProcResult.Failed: procResultFailed(request); Msg.ReadyForNext_In_Message(); break;
                default:
                    procResultPending(request); break;
            }
        }
        #endregion

        #region common success, fail, pending logic
        /// <summary>
        /// A task that came from a retry queue (Queued tag "1") is removed from it, then the submit
        /// is reported to Msg as accepted with no report object.
        /// </summary>
        private void procResultSuccess(OzProcessingRequest request)
        {
			if (IsLogMessageProcessedEvents()) {
				OzLogger.Log(LogSource, LogLevel.Trace, "Message processed successfully (" + request.EventName + "). Task ID: " + request.Task.ID);
			}

			if (request.Task.Message.Tags.GetTag(TAG_Queued) == "1") {
				removeFromQueue(request.Task);
			}

			Msg.ReportSubmitAccepted(request.Task, null);
        }

        /// <summary>
        /// The post-decrement compares the current count with zero and then stores the count minus
        /// one: with Tries at 2 the task is requeued and the tag becomes 1; at 0 it is removed and
        /// reported rejected. The log shows MAX_tries minus the remaining count, e.g. 0/6 on the
        /// first failure.
        /// </summary>
        private void procResultFailed(OzProcessingRequest request)
        {
            int tryCount = getTryCount(request);
            if (IsLogMessageProcessedEvents())
            {
                OzLogger.Log(LogSource, LogLevel.Trace, "Message processing failed (" + request.EventName + "). Try " + ( MAX_tries - tryCount).ToString() + "/" + ( MAX_tries ).ToString() + ". Task ID: " + request.Task.ID);
            }


            if (tryCount-- > 0)
            {
                addToQForLaterProcessing(request);
                // The tag lives on the task's message, so the next pass reads the lowered count
                // when procFromQ wraps the task again.
                setTryCount(request, tryCount);

                return;
            }

            // With no retries left the task leaves its queue and is reported as a rejected submit.
            String logMessage = "Message removed (" + request.EventName + "). Maximum number of tries exceeded.";
            OzLogger.Log(LogSource, LogLevel.Trace, logMessage);
            removeFromQueue(request.Task);
			OzSubmitReport report = new OzSubmitReport(this.ID, OzSubmitReport.SubmitStatusType.Rejected, "", logMessage);
			Msg.ReportSubmitRejected(request.Task, report);
		}

        /// <summary>
        /// Pending results are parked without touching the Tries tag, so repeated Pending results
        /// do not use up the retry budget.
        /// </summary>
        private void procResultPending(OzProcessingRequest request)
        {
            if (IsLogMessageProcessedEvents())
            {
                OzLogger.Log(LogSource, LogLevel.Trace, "Message processing in progress (" + request.EventName + ")");
            }
            addToQForLaterProcessing(request);

        }
        #endregion

        #region outgoing processing logic

        /// <summary>
        /// Queue passes call processManaged_Out_SyncSubmitResult directly instead of going through
        /// this method.
        /// </summary>
        private void processManaged_Out_SubmitResult(OzProcessingRequest request)
        {
            processingThread.RunJobSync("OzC_ManagedMessaging/processManaged", () =>
            {
                processManaged_Out_SyncSubmitResult(request);
            });
        }

		/// <summary>
		/// Same shape as the incoming path: exceptions become Failed, and the early return stops a
		/// second handleResultOut.
		/// </summary>
		private void processManaged_Out_SyncSubmitResult(OzProcessingRequest request)
        {
            try
            {
                request.Ret = request.ProcessingFunc(request.Task);
            }
            catch (Exception exc)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Could not process message. " + request.Task.ToString() + " " + exc.Message);
                request.Ret = OzProcResult.Failed;

                handleResultOut(request);

                return;
            }
            handleResultOut(request);
		}

        /// <summary>
        /// Unlike handleResultIn, outgoing results send no ready signal and report nothing to Msg;
        /// they only remove, requeue or drop the task.
        /// </summary>
        private void handleResultOut(OzProcessingRequest request)
        {
            switch (request.Ret)
            {
                case OzProcResult.Success: procResult_Out_Success(request); break;
                case OzProcResult.Failed: procResult_Out_Failed(request); break;
                default: procResult_Out_Pending(request); break;
            }
        }
        #endregion

        #region outgoing logic
        /// <summary>
        /// Only a task that came from a retry queue needs removing; a first-time success leaves no
        /// queue entry behind.
        /// </summary>
        private void procResult_Out_Success(OzProcessingRequest request)
        {
			if (IsLogMessageProcessedEvents())
            {
                OzLogger.Log(LogSource, LogLevel.Trace, "Message processed succefully (" + request.EventName + "). Task ID: " + request.Task.ID);
            }

			if (request.Task.Message.Tags.GetTag(TAG_Queued) == "1") {
				removeFromQueue(request.Task);
			}
        }

        /// <summary>
        /// Same try accounting as procResultFailed, but running out of tries only logs and removes
        /// the task, with no rejection report.
        /// </summary>
        private void procResult_Out_Failed(OzProcessingRequest request)
        {
            int tryCount = getTryCount(request);

            if (IsLogMessageProcessedEvents())
            {
                OzLogger.Log(LogSource, LogLevel.Trace, "Message processing failed (" + request.EventName + "). Try " + (MAX_tries - tryCount).ToString() + "/" + MAX_tries.ToString() + ". Task ID: " + request.Task.ID);
            }


            if (tryCount-- > 0)
            {
                addToQForLaterProcessing(request);
                setTryCount(request, tryCount);

                return;
            }

            {
                String logMessage = "Message removed (" + request.EventName + "). Maximum number of tries exceeded.";
                OzLogger.Log(LogSource, LogLevel.Trace, logMessage);
                removeFromQueue(request.Task);
            }
        }

        private void procResult_Out_Pending(OzProcessingRequest request)
        {
            if (IsLogMessageProcessedEvents())
            {
                OzLogger.Log(LogSource, LogLevel.Trace, "Message processing in progress (" + request.EventName + ")");
            }
            addToQForLaterProcessing(request);
        }
        #endregion

        /// <summary>
        /// Adds the task to the queue for the request's type; only when TryAdd succeeds is it
        /// tagged as queued, with that queue's name, so a refused add leaves the tags unchanged.
        /// </summary>
        private void addToQForLaterProcessing(OzProcessingRequest request)
		{
            var q = Msg.Qm.GetQueueByType(request.QueueType);
            String info;
            if (q.TryAdd(request.Task, out info))
            {
                request.Task.Message.Tags.AddTag(TAG_Queued, "1");
                request.Task.Message.Tags.AddTag(TAG_QueueName, q.Name);
            }
        }

        /// <summary>
        /// Finds the queue by the QueueName tag rather than by type; if no queue has that name,
        /// nothing changes, the Queued flag included.
        /// </summary>
        private void removeFromQueue(OzMessageDeliveryTask task)
        {
            String qname = task.Message.Tags.GetTag(TAG_QueueName);
            var q = Msg.Qm.GetQueueByName(qname);
            if (q != null)
            {
                task.Message.Tags.AddTag(TAG_Queued, "0");
                q.Remove(task);
            }
        }


        #endregion

        #region processing queue


        /// <summary>
        /// Creates one progress entry per OzQType value, None included. processQ indexes this
        /// table, so it must exist before any queue pass is requested.
        /// </summary>
        private void initProcessQLocks()
        {
            
            QLocks = new Dictionary<OzQType, OzQProcProgress>();
            foreach (OzQType qt in Enum.GetValues(typeof(OzQType)).Cast<OzQType>())
            {
                QLocks.Add(qt, new OzQProcProgress(qt));
            }
        }

        /// <summary>
        /// None is filtered out by RequestProcessingForQueue, so every other queue type gets a pass
        /// request.
        /// </summary>
        protected void RequestQueueProcessingForAllQueues()
        {
            foreach (OzQType qt in Enum.GetValues(typeof(OzQType)).Cast<OzQType>())
            {
                RequestProcessingForQueue(qt);
            }
            
        }

        /// <summary>
        /// None is skipped since it stands for no real queue.
        /// </summary>
        protected void RequestProcessingForQueue(OzQType qt)
        {
            if (qt == OzQType.None)
            {
                return;
            }

            RunOnMainThreadSync("OzC_ManagedMessaging/RequestProcessingForQueue", () =>
            { 
                processQ(qt);
            });
        }

        /// <summary>
        /// Starts a pass unless one is already running for this type. The flag is read once without
        /// the lock as a quick exit and again under the lock, so two callers that both pass the
        /// first check start only one pass. The position resets to 0 so the pass begins at the head
        /// of the queue.
        /// </summary>
        private void processQ(OzQType qt)
        {
            OzQProcProgress lockObj = QLocks[qt];

            if (lockObj.ProcInProgress)
            {
                return;
            }

            lock (lockObj)
            {
                if (lockObj.ProcInProgress)
                {
                    return;
                }

                lockObj.ProcInProgress = true;
                lockObj.QPosition = 0;
                procNextMessageInLoop(lockObj);
            }
         }

        /// <summary>
        /// One step of a pass: fetch the task at the current position, advance the position,
        /// process the task, then dispatch the next step. When no task is found at that position,
        /// the pass goes to procComplete.
        /// </summary>
        private void procNextMessage(OzQProcProgress lockObj)
        {
			var Q = Msg.Qm.GetQueueByType(lockObj.QType);
			if (Q == null)
			{
				return;
			}

			int position = lockObj.QPosition;
            OzMessageDeliveryTask task = ItemAt(Q, position);
            if (task == null)
            {
                procComplete(lockObj, Q);
                return;
            }

            // The position moves on before processing, so a task that is requeued or left pending
            // does not stop the walk at this slot.
            lockObj.QPosition++;

            procFromQ(task, lockObj.QType);
            procNextMessageInLoop(lockObj);
        }
            

        /// <summary>
        /// Asks the queue for one entry at the given position; any result count other than one
        /// yields null. With three tasks, positions 0 to 2 return a task and position 3 returns
        /// null, which ends the sweep.
        /// </summary>
        public OzMessageDeliveryTask ItemAt(OzQueue Q, int position)
        {
            var result = Q.Select().Limit(position, 1).Query();
            if (result.Count == 1)
            {
                return result[0];
            }

            return null;
        }
        
		/// <summary>
		/// Re-wraps a queued task in the request type for its queue: In tasks go back through
		/// processManaged_In onto the processing thread, outgoing ones run directly. The Tries tag
		/// is not reset, so the remaining count carries over, and None matches no case, so the task
		/// is skipped.
		/// </summary>
		private void procFromQ(OzMessageDeliveryTask task, OzQType qt)
		{
            switch (qt)
            {
                case OzQType.In: processManaged_In(new OzProcessingRequest_In(task, InManaged)); break;
                case OzQType.Out_Submit_Accepted: processManaged_Out_SyncSubmitResult(new OzProcessingRequest_SubmitAccepted(task, processSubmitAcceptedManaged)); break;
                case OzQType.Out_Submit_Rejected:processManaged_Out_SyncSubmitResult(new OzProcessingRequest_SubmitRejected(task, processSubmitRejectedManaged)); break;
                case OzQType.Out_Submit_Accepted_Delivered:processManaged_Out_SyncSubmitResult(new OzProcessingRequest_Deivered(task, processDeliveredManaged)); break;
                case OzQType.Out_Submit_Accepted_DeliveryFailed:processManaged_Out_SyncSubmitResult(new OzProcessingRequest_DeliveryFailed(task, processUndeliveredManaged)); break;
            }
		}



        /// <summary>
        /// Ends the pass only when the queue is empty. If tasks remain (retries, pending ones or
        /// new arrivals), the position resets to 0 and another sweep starts, so the pass keeps
        /// sweeping while the queue holds tasks.
        /// </summary>
        private void procComplete(OzQProcProgress lockObj, OzQueue q)
        {
            lock (lockObj)
            {
                if (q.Count > 0)
                {
                    lockObj.QPosition = 0;
                    procNextMessageInLoop(lockObj);
                    return;
                }

                lockObj.QPosition = 0;
                lockObj.ProcInProgress = false;
            }
        }


        private void procNextMessageInLoop(OzQProcProgress lockObj)
        {
            RunOnMainThreadSync("OzC_ManagedMessaging/procNextMessageInLoop", () =>
            { 
                procNextMessage(lockObj);
            });
        }



        #endregion


        #region processing logic

        /// <summary>
        /// Default incoming handler: adds the task to the In queue and reports Success. An override
        /// that returns Failed triggers retries, and any other non-Success value parks the task as
        /// pending.
        /// </summary>
        protected virtual OzProcResult InManaged(OzMessageDeliveryTask task)
		{
            Msg.Qm.In.Add(task);
			return OzProcResult.Success;
        }

        /// <summary>
        /// The four default outgoing handlers return Success for every event, so nothing is queued
        /// unless a subclass overrides them.
        /// </summary>
        protected virtual OzProcResult processSubmitAcceptedManaged(OzMessageDeliveryTask task)
        {
            return OzProcResult.Success;
        }

        protected virtual OzProcResult processSubmitRejectedManaged(OzMessageDeliveryTask task)
        {
            return OzProcResult.Success;
        }

        protected virtual OzProcResult processDeliveredManaged(OzMessageDeliveryTask task)
        {
            return OzProcResult.Success;
        }

        protected virtual OzProcResult processUndeliveredManaged(OzMessageDeliveryTask task)
        {
            return OzProcResult.Success;
        }
        #endregion

        /// <summary>
        /// Gates the Trace messages for processed, failed and pending events; the base logs them
        /// all.
        /// </summary>
        protected virtual bool IsLogMessageProcessedEvents()
        {
            return true;
        }

        #region CONSTRUCTORS

        public OzC_ManagedMessaging()
            : base() { }
        #endregion

        #region LifeCycle start

        /// <summary>
        /// Being sealed, it fixes the order: processing thread, queue lock table, then the subclass
        /// hook PerformInitLoadedOrCreated2.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            processingThread = new OzThreadModule(this.ID + " Proc");
            processingThread.Start(ThreadPriority.Normal);

            initProcessQLocks();

            PerformInitLoadedOrCreated2(createAction);
        }

        protected virtual void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
        }

        #endregion

        #region LifeCycle end

        /// <summary>
        /// Any exception from stopping the thread is swallowed, so base.SafeDispose still runs.
        /// </summary>
        override protected void SafeDispose()
        {
            try
            {
                processingThread.RequestStop();
                processingThread = null;
            }
            catch
            { }
            base.SafeDispose();
        }

        #endregion


    }


    #region Processing request
    /// <summary>
    /// Carries one event through processing. QueueType chooses the retry queue, EventName appears
    /// in the log text, and Ret holds the handler's result for the handle step.
    /// </summary>
    public class OzProcessingRequest
    {

        public OzProcResult Ret;
        public OzMessageDeliveryTask Task;
        public OzSubmitProcess ProcessingFunc;

        public OzProcessingEventType EventType;
        public String EventName;

        public OzQType QueueType;
    }

    public class OzProcessingRequest_SubmitAccepted : OzProcessingRequest
    {

        public OzProcessingRequest_SubmitAccepted(OzMessageDeliveryTask task, OzSubmitProcess processingFunc)
        {
            Task = task;
            ProcessingFunc = processingFunc;
            QueueType = OzQType.Out_Submit_Accepted;
            EventName = "Submit accepted";
            EventType = OzProcessingEventType.Submit_Accepted;
        }
    }

    public class OzProcessingRequest_Deivered : OzProcessingRequest
    {
        public OzProcessingRequest_Deivered(OzMessageDeliveryTask task, OzSubmitProcess processingFunc)
        {
            Task = task;
            ProcessingFunc = processingFunc;
            QueueType = OzQType.Out_Submit_Accepted_Delivered;
            EventName = "Delivered";
            EventType = OzProcessingEventType.Submit_Accepted_Delivered;
        }
    }


    public class OzProcessingRequest_DeliveryFailed : OzProcessingRequest
    {
        public OzProcessingRequest_DeliveryFailed(OzMessageDeliveryTask task, OzSubmitProcess processingFunc)
        {
            Task = task;
            ProcessingFunc = processingFunc;
            QueueType = OzQType.Out_Submit_Accepted_DeliveryFailed;
            EventName = "DeliveryFailed";
            EventType = OzProcessingEventType.Submit_Accepted_DeliveryFailed;
        }
    }

    public class OzProcessingRequest_SubmitRejected : OzProcessingRequest
    {

        public OzProcessingRequest_SubmitRejected(OzMessageDeliveryTask task, OzSubmitProcess processingFunc)
        {
            Task = task;
            ProcessingFunc = processingFunc;
            QueueType = OzQType.Out_Submit_Rejected;
            EventName = "SubmitRejected";
            EventType = OzProcessingEventType.Submit_Rejected;
        }
    }

    public class OzProcessingRequest_In : OzProcessingRequest
    {

        public OzProcessingRequest_In(OzMessageDeliveryTask task, OzSubmitProcess processingFunc)
        {
            Task = task;
            ProcessingFunc = processingFunc;
            QueueType = OzQType.In;
            EventName = "In";
            EventType = OzProcessingEventType.In;
        }
    }
    #endregion


    #region support object

    /// <summary>
    /// Per-queue-type pass state shared by processQ, procNextMessage and procComplete, also used as
    /// their lock object: ProcInProgress blocks a second pass, and QPosition is the index of the
    /// next task to read.
    /// </summary>
    public class OzQProcProgress
    {
        public bool ProcInProgress;
        public int QPosition;
        public OzQType QType;

        public OzQProcProgress(OzQType qType)
        {
            ProcInProgress = false;
            QPosition = 0;
            QType = qType;

        }

        
    }
    #endregion
}
