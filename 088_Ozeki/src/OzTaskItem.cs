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
    }

    /// <summary>
    /// A stored list of tasks of type T, e.g. a business procedure and its steps.
    /// </summary>
    [DataContract(Name = "OzTaskListOf{0}", Namespace = "Ozeki")]
    public class OzTaskList<T> : OzManagedItem where T : OzTask
    {
    }
}
