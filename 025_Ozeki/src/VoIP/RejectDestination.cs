namespace Ozeki.VoIP
{
    /// <summary>
    /// Dial plan result that ends routing with Reject. It defaults to 486, but the router builds
    /// its own 486 error without reading these fields.
    /// </summary>
    public class RejectDestination : IDialplanResult
    {
        /// <summary>
        /// SIP status code (480 - 606) to be used with the SIP rejection packet.
        /// </summary>
        public int StatusCode { get; set; }

        /// <summary>
        /// Reason phrase to be used in the SIP packet.
        /// </summary>
        public string ReasonPhrase { get; set; }

        public RoutingResultType Type
        {
            get { return RoutingResultType.Disconnect; }
        }

        public RejectDestination()
        {
            StatusCode = 486;
        }
    }
}
