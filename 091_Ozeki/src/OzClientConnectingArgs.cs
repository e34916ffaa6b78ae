/*
 * Event data for a client connection being made: ContinueConnecting starts true, and ConnHandler
 * returns the base handler cast to OzP.
 */
namespace Ozeki
{
    public class OzClientConnectingArgs : OzConnEventArgs
    {
        public bool ContinueConnecting { get; set; }

        /// <summary>
        /// The connecting client's protocol.
        /// </summary>
        public new OzP ConnHandler
        {
            get { return (OzP)base.ConnHandler; }
        }

        public OzClientConnectingArgs(OzP client)
            : base(client)
        {
            ContinueConnecting = true;
        }
    }
}
