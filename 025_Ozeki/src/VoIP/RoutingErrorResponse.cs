/*
 * Holds the SIP status code and reason phrase used when routing fails, and converts them into
 * InviteResponseArgs.
 */
namespace Ozeki.VoIP
{
    public class RoutingErrorResponse
    {
        /// <summary>
        /// SIP status code of error.
        /// </summary>
        public int StatusCode { get; private set; }

        /// <summary>
        /// Reason phrase for error.
        /// </summary>
        public string ReasonPhrase { get; private set; }

        /// <summary>
        /// Uses the enum's numeric value as the status code, with no reason phrase.
        /// </summary>
        public RoutingErrorResponse(ResponseCodes code) : this((int)code)
        {
        }

        public RoutingErrorResponse(int statusCode, string reasonPhrase = null)
        {
            // A code of zero becomes 486 with the reason "Busy Here", which replaces any phrase
            // that was passed in.
            if (statusCode == 0)
            {
                statusCode = 486;
                reasonPhrase = "Busy Here";
            }

            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
        }

        public InviteResponseArgs ToInviteResponseArgs()
        {
            var inviteResp = new InviteResponseArgs(StatusCode);
            inviteResp.ReasonPhrase = ReasonPhrase;
            return inviteResp;
        }

        /// <summary>
        /// Two responses are equal only when the status code and the reason phrase both match; a
        /// null phrase matches only null.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as RoutingErrorResponse;

            if(other == null)
            {
                return false;
            }

            if (StatusCode != other.StatusCode)
            {
                return false;
            }

            if (ReasonPhrase != other.ReasonPhrase)
            {
                return false;
            }

            return true;
        }
    }
}
