using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// Base class of message watcher
    /// </summary>
    [OzA_NiceTypeName("Message watcher")]
    [DataContract(Name = "OzMessageDeliveryEngineWatcher", Namespace = "Ozeki")]
    public class OzMessageDeliveryEngineWatcher : OzManagedItemWithDetails
    {
        /// <summary>
        /// On message Created event handler
        /// </summary>
        /// <param name="task">Task</param>
        /// <param name="source">Source</param>
        public virtual void OnMessageCreated(OzMessageDeliveryTask task, OzC source){}

        /// <summary>
        /// On message Forwarded event handler
        /// </summary>
        /// <param name="task">Task</param>
        /// <param name="source">Source</param>
        /// <param name="destination">Destination</param>
        public virtual void OnMessageForwardedByEngine(OzMessageDeliveryTask task, OzC source, OzC destination){}

        /// <summary>
        /// On message Submitted event handler
        /// </summary>
        /// <param name="task">Task</param>
        /// <param name="submitReport">Report</param>
        /// <param name="creatorConnection">Creator connection</param>
        /// <param name="throughConnection">Through connection</param>
        public virtual void OnMessageSubmitted(OzMessageDeliveryTask task, OzSubmitReport submitReport, OzC creatorConnection, OzC throughConnection) {}

        /// <summary>
        /// On message submit failed event handler
        /// </summary>
        /// <param name="task">Task</param>
        /// <param name="submitReport">Report</param>
        /// <param name="creatorConnection">Creator connection</param>
        /// <param name="throughConnection">Through connection</param>
        public virtual void OnMessageSubmitFailed(OzMessageDeliveryTask task, OzSubmitReport submitReport, OzC creatorConnection, OzC throughConnection) {}

        /// <summary>
        /// On message delivered event handler
        /// </summary>
        /// <param name="taskID">Task ID</param>
        /// <param name="deliveryReport">Delivery report</param>
        /// <param name="creatorConnection">Creator connection</param>
        /// <param name="throughConnection">Through connection</param>
        public virtual void OnMessageDelivered(string taskID, OzDeliveryReport deliveryReport, OzC creatorConnection, OzC throughConnection) {}

        /// <summary>
        /// On message  delivery failed event handler
        /// </summary>
        /// <param name="taskID">Task ID</param>
        /// <param name="deliveryReport">Report</param>
        /// <param name="creatorConnection">Creator connection</param>
        /// <param name="throughConnection">Through connection</param>
        public virtual void OnMessageDeliveryFailed(string taskID, OzDeliveryReport deliveryReport, OzC creatorConnection, OzC throughConnection) {}

        /// <summary>
        /// Gets an instance of a Message watcher
        /// </summary>
        public OzMessageDeliveryEngineWatcher() {}
    }
}
