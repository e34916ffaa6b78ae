using System.Text;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Outcome of one routing pass. Error defaults to 404 and the state to Calling until the router
    /// sets them.
    /// </summary>
    public class RoutingResult
    {
        /// <summary>
        /// Status of routing.
        /// </summary>
        public RoutingResultStatus Status { get; private set; }

        /// <summary>
        /// SIP error to respond in case of unreachable destination.
        /// </summary>
        public RoutingErrorResponse Error { get; set; }

        /// <summary>
        /// Last state of the routing mechanism.
        /// </summary>
        public RoutingState LastRoutingState { get; set; }

        /// <summary>
        /// Destination extension.
        /// </summary>
        public IExtensionBase DestinationExtension { get; set; }

        /// <summary>
        /// Dialplan result, type of IDialplanResult.
        /// </summary>
        public IDialplanResult DialplanResult { get; set; }

        /// <summary>
        /// Extension status, used when extension not found or busy.
        /// </summary>
        public ExtensionStatusResult ExtensionStatus { get; set; }

        /// <summary>
        /// If DialplanResult is a destination the return its value, otherwise null.
        /// </summary>
        public Destination DialplanDestination => DialplanResult as Destination;

        /// <summary>
        /// The callee's dial information.
        /// </summary>
        public DialInfo CalleeDialInfo
        {
            get
            {
                if (DialplanDestination == null)
                {
                    return null;
                }

                return DialplanDestination.DialInfo;
            }
        }

        public RoutingResult(RoutingResultStatus status, IDialplanResult dialplanResult = null)
        {
            Status = status;
            DialplanResult = dialplanResult;
            Error = new RoutingErrorResponse(ResponseCodes.NotFound);
            LastRoutingState = RoutingState.Calling;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(OzA_NiceTypeName.Get(Status));

            if (DestinationExtension != null)
            {
                sb.Append("; Dest:" + DestinationExtension.ToString());
            }

            return sb.ToString();
        }
    }
}
