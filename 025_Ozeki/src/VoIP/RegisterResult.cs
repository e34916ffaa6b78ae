/*
 * Event data describing the outcome of a registration: status, reason phrase and expiry values.
 */
using System;

namespace Ozeki.VoIP
{
    public class RegisterResult : EventArgs
    {
        public RegisterStatus Status { get; set; }
        public string ReasonPhrase { get; set; }
        public int Expires { get; set; }
        public int MinExpires { get; set; }

        /// <summary>
        /// Defaults to OK with no reason phrase; Expires and MinExpires stay zero in every
        /// constructor.
        /// </summary>
        public RegisterResult()
            : this(RegisterStatus.OK, null)
        {
        }

        public RegisterResult(RegisterStatus status)
            : this(status, null)
        {
        }

        public RegisterResult(RegisterStatus status, string reasonPhrase)
        {
            Status = status;
            ReasonPhrase = reasonPhrase;
        }
    }
}
