namespace Ozeki
{
    /// <summary>
    /// The job manager responsible for storing all instances of a dialer job.
    /// </summary>
    public class OzDialerJobManager<T> : OzItemManager<T>, IOzAppAttachment where T : OzDialerJob, new()
    {
        public OzApp OwnerApp { get; set; }

        public OzDialerJobManager(OzApp app)
        {
            OwnerApp = app;
            // Job names must be unique, because findJobForTask looks jobs up by name.
            AddConstraint_UniqueName();
            addConstraint_RejectJobUpdate();
            // The constraints are added before MakePersistent, so they are already in place when
            // the saved jobs are loaded.
            MakePersistent(app);
        }

        /// <summary>
        /// A job makes its tasks when it is saved or loaded (its HandleOnUpdated); the manager
        /// tells it so when it is added and when the stored jobs are read.
        /// </summary>
        protected override void CallOnItemAdded(T item)
        {
            item.CallOnUpdated(OzUpdateEventType.Updated);
            base.CallOnItemAdded(item);
        }

        public override void CallOnItemsLoaded(System.Collections.Generic.IEnumerable<T> items)
        {
            foreach (T item in items)
                item.CallOnUpdated(OzUpdateEventType.Loaded);
            base.CallOnItemsLoaded(items);
        }

        void addConstraint_RejectJobUpdate()
        {
            var constraint = new OzConstraint_RejectJobUpdate<T>();
            AddConstraint(constraint);
        }

        /// <summary>
        /// Returns false when the task belongs to no job here, so the caller can pass it on
        /// elsewhere.
        /// </summary>
        public bool ProcessSubmitAccepted(OzMessageDeliveryTask task)
        {
            var job = findJobForTask(task);
            if (job == null)
                return false;

            job.ProcessSubmitAccepted(task);
            return true;
        }

        public bool ProcessSubmitRejected(OzMessageDeliveryTask task)
        {
            var job = findJobForTask(task);
            if (job == null)
                return false;

            job.ProcessSubmitRejected(task);
            return true;
        }

        public bool ProcessSubmitProgress(OzMessageDeliveryTask task)
        {
            var job = findJobForTask(task);
            if (job == null)
                return false;

            job.ProcessSubmitProgress(task);
            return true;
        }

        /// <summary>
        /// A task is linked to its job only through the DialerJob_ID message tag, which holds the
        /// job name; tasks with a missing or empty tag get null.
        /// </summary>
        T findJobForTask(OzMessageDeliveryTask task)
        {
            var job_name = task.Message.Tags.GetTag("DialerJob_ID");

            if (string.IsNullOrEmpty(job_name))
                return null;

            return this[job_name];
        }
    }
}
