/*
 * Reports whether an extension can take a call, with an optional error code and reason phrase.
 * Routing turns a positive error code into the error response.
 */
namespace Ozeki.VoIP
{
    public class ExtensionStatusResult
    {
        public ExtensionStatus Status { get; set; }
        public string ReasonPhrase { get; set; }
        public int ErrorCode { get; set; }

        public ExtensionStatusResult()
        {
            Status = ExtensionStatus.Available;
        }

        /// <summary>
        /// Busy sets code 486 and NotFound sets 404. Other statuses leave the code at 0, for which
        /// routing creates no response of its own.
        /// </summary>
        public ExtensionStatusResult(ExtensionStatus status)
        {
            Status = status;
            switch (status)
            {
                case ExtensionStatus.Busy:
                    ErrorCode = 486;
                    break;
                case ExtensionStatus.NotFound:
                    ErrorCode = 404;
                    break;
            }
        }
    }
}
