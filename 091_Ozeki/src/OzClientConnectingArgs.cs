namespace Ozeki
{
    public class OzClientConnectingArgs : OzConnEventArgs
    {
        /// <summary>
        /// Defaults to true, so connecting goes ahead unless a handler sets it to false.
        /// </summary>
        public bool ContinueConnecting { get; set; }

        public OzClientConnectingArgs(OzP client)
            : base(client)
        {
            ContinueConnecting = true;
        }
    }
}
