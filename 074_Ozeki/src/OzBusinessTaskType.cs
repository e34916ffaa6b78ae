/*
 * Template for one procedure step, stored in a procedure type's task manager. Subclasses override
 * CreateTask to build the runnable task; the base CreateTask returns null and TaskExecutionMode
 * reports Done.
 */
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Ozeki
{
    [OzA_NiceTypeName("Business task")]
    [OzA_Icon("computer-pc.svg")]
    [OzA_Description("This is a step in a business procedure")]
    [DataContract(Namespace = "Ozeki", Name = "OzBusinessTaskType")]
    public class OzBusinessTaskType : OzManagedItem
    {
        #region TypeName
        [OzA_List("Task type")]
        public string TypeName => EntityDescription.NiceTypeName;
        #endregion

        #region Hint
        [OzA_List("Task hint")]
        public string Hint => ToString();
        #endregion
        public virtual OzTaskExecutionMode TaskExecutionMode()
        {
            return OzTaskExecutionMode.Done;
        }
        /// <summary>
        /// Overrides must return a non-null task, because CreateBusinessProcedureInstance sets
        /// BusinessProcedureID on the result without checking it.
        /// </summary>
        public virtual OzBusinessTask CreateTask()
        {
            return null;
        }
    }
}
