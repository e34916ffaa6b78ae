namespace Ozeki.VoIP
{
    /// <summary>
    /// Dial plan result that makes the router return Redirection; both constructors build a
    /// temporary-move redirection.
    /// </summary>
    public class RedirectDestination : IDialplanResult
    {
        public RoutingResultType Type
        {
            get { return RoutingResultType.ClientRedirection; }
        }

        /// <summary>
        /// Reason phrase to be used in the SIP packet.
        /// </summary>
        public string ReasonPhrase { get; set; }

        /// <summary>
        /// SIP redirection info.
        /// </summary>
        public RedirectionInfo RedirectionInfo { get; set; }

        public RedirectDestination(SIPAddress target)
        {
            RedirectionInfo = new RedirectionInfo(RedirectionType.MovedTemporarily, target);
        }

        public RedirectDestination(string target)
        {
            RedirectionInfo = new RedirectionInfo(RedirectionType.MovedTemporarily, target);
        }
    }
}
