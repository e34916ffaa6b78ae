using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A user account that clients log in to over a network service (the service's
    /// authentication accepts these). Incoming messages go through In2, which subclasses override
    /// to hand them to the logged-in clients.
    /// </summary>
    [OzA_NiceTypeName("Service user")]
    [DataContract(Name = "OzC_ServiceUser", Namespace = "Ozeki")]
    public class OzC_ServiceUser : OzC
    {
        public sealed override OzProcResult In(OzMessageDeliveryTask task)
        {
            return In2(task);
        }

        /// <summary>
        /// The service (OzSrv type) whose clients log in with this user.
        /// </summary>
        protected virtual Type correspondingServiceType()
        {
            return null;
        }

        protected virtual OzProcResult In2(OzMessageDeliveryTask task)
        {
            return base.In(task);
        }
    }
}
