using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A task: a stored item (a step of a task list, e.g. a business procedure's step). Its
    /// descriptions are its type's nice name and description unless a task type tells more.
    /// </summary>
    [DataContract(Name = "OzTask", Namespace = "Ozeki")]
    public class OzTask : OzManagedItem
    {
        /// <summary>
        /// One line telling what the task does.
        /// </summary>
        public virtual string ShortDescription()
        {
            return EntityDescription.NiceTypeName;
        }

        /// <summary>
        /// The longer explanation shown as the task's help.
        /// </summary>
        public virtual string LongDescription()
        {
            return EntityDescription.Description;
        }

        /// <summary>
        /// What the task works on; its list hands it over before the task runs.
        /// </summary>
        public OzContext Context;
        public string ErrorMessage;
        public OzTaskExecutionResult ExecutionResult;

        public event EventHandler OnTaskCompleted;
        public event EventHandler OnTaskFailed;

        /// <summary>
        /// The task's own work; a task with nothing to do is completed at once.
        /// </summary>
        protected virtual OzTaskExecutionMode DoExecute()
        {
            return OzTaskExecutionMode.Completed;
        }

        /// <summary>
        /// Runs the task. A task that finished within DoExecute is reported completed (or failed,
        /// if it set a failed result); a delayed one reports itself later.
        /// </summary>
        public OzTaskExecutionMode Execute()
        {
            ExecutionResult = OzTaskExecutionResult.ExecutionPending;
            OzTaskExecutionMode mode = DoExecute();
            if (mode == OzTaskExecutionMode.Completed)
            {
                if (ExecutionResult == OzTaskExecutionResult.Failed) CallOnTaskFailed();
                else CallOnTaskCompleted();
            }
            return mode;
        }

        protected void CallOnTaskCompleted()
        {
            if (ExecutionResult == OzTaskExecutionResult.ExecutionPending) ExecutionResult = OzTaskExecutionResult.ExecutionSuccess;
            OnTaskCompleted?.Invoke(this, EventArgs.Empty);
        }

        protected void CallOnTaskFailed()
        {
            ExecutionResult = OzTaskExecutionResult.Failed;
            OnTaskFailed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A stored list of tasks of type T, e.g. a business procedure and its steps.
    /// </summary>
    [DataContract(Name = "OzTaskListOf{0}", Namespace = "Ozeki")]
    public class OzTaskList<T> : OzManagedItem where T : OzTask
    {
        public List<T> Tasks = new List<T>();

        /// <summary>
        /// Handed to each task as it runs, so later tasks read what earlier ones stored.
        /// </summary>
        public OzContext Context = new OzContext();

        /// <summary>
        /// Runs the tasks in their order: the next starts when the one before has completed
        /// (at once, or when a delayed one reports); a failed task ends the run.
        /// </summary>
        public void Execute()
        {
            executeFrom(0);
        }

        private void executeFrom(int index)
        {
            if (index >= Tasks.Count) return;
            T task = Tasks[index];
            task.Context = Context;
            EventHandler completed = null;
            completed = (s, e) => { task.OnTaskCompleted -= completed; executeFrom(index + 1); };
            task.OnTaskCompleted += completed;
            task.Execute();
        }
    }
}
