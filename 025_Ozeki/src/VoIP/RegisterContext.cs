using System;

namespace Ozeki.VoIP
{
    public class RegisterContext : EventArgs
    {
        /// <summary>
        /// Gets the SIP request object before the registration.
        /// </summary>
        public Request RegisterRequest { get; internal set; }
        /// <summary>
        /// Gets the response after the registration.
        /// </summary>
        public Response Response { get; internal set; }

        /// <summary>
        /// Gets a value indicates that it is an outgoing unregistrarion process.
        /// </summary>
        public bool IsUnregisterRequest { get; internal set; }

        /// <summary>
        /// Gets the registration expiration value in seconds in which the client can operate.
        /// </summary>
        public int Expires { get; internal set; }

        /// <summary>
        /// Minimum expiry value tied to this registration; left as 0 unless something sets it.
        /// </summary>
        public int MinExpires { get; internal set; }
        /// <summary>
        /// Gets the registration process error code.
        /// </summary>
        public RegError Error { get; set; }

        /// <summary>
        /// Gets the registration process error description.
        /// </summary>
        public string ErrorReason { get; set; }

        /// <summary>
        /// Registration info exposed to callers along with this context.
        /// </summary>
        public RegInfo PublicInfo { get; internal set; }
    }
}
