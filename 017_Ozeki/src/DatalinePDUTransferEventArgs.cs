namespace Ozeki
{
    using System;
    using System.Collections.Concurrent;
    using Ozeki;

    /// <summary>Data line PDU transfer event arguments.</summary>
    public class DatalinePDUTransferEventArgs : EventArgs
    {
        /// <summary>Gets the pdu.</summary>
        /// <value>The pdu.</value>
        public OzPDULineProtocol PDU { get; private set; }

        /// <summary>Initializes a new instance of the Ozeki.DatalinePDUTransferEventArgs class.</summary>
        /// <param name="pdu">The pdu.</param>
        public DatalinePDUTransferEventArgs(OzPDULineProtocol pdu)
        {
            this.PDU = pdu;
        }
    }
}
