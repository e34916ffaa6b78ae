using System;

namespace Ozeki
{
    public class OzConf_ProtocolEventArgs : EventArgs
    {
        public OzConf_P Config;

        public OzConf_ProtocolEventArgs(OzConf_P config)
        {
            Config = config;
        }
    }

    public class OzPDUPartialTransferEventArgs : OzPDUTransferEventArgs
    {
        public int Progress;

        /// <summary>
        /// Calls the empty base constructor and sets the inherited fields itself, so the event
        /// carries the progress as well.
        /// </summary>
        public OzPDUPartialTransferEventArgs(object pdu, OzP connection, int progress, string transferMessage, string transferReferenceID = "")
            : base()
        {
            PDU = pdu;
            Protocol = connection;
            Progress = progress;
            TransferMessage = transferMessage;
            TransferReferenceID = transferReferenceID;
        }
    }

    public class OzPDUTransferEventArgs : EventArgs
    {
        public object PDU;

        public OzP Protocol;

        public string TransferMessage;

        public string TransferReferenceID;

        /// <summary>
        /// Leaves every field null.
        /// </summary>
        public OzPDUTransferEventArgs() { }

        /// <summary>
        /// Protocol stays null. TransferReferenceID stays null, not "".
        /// </summary>
        public OzPDUTransferEventArgs(object pdu, string transferMessage = "")
        {
            PDU = pdu;
            TransferMessage = transferMessage;
        }

        /// <summary>
        /// TransferMessage and TransferReferenceID stay null.
        /// </summary>
        public OzPDUTransferEventArgs(object pdu, OzP connection)
        {
            PDU = pdu;
            Protocol = connection;
        }

        public OzPDUTransferEventArgs(object pdu, OzP connection, string transferMessage, string transferReferenceID = "")
        {
            PDU = pdu;
            Protocol = connection;
            TransferMessage = transferMessage;
            TransferReferenceID = transferReferenceID;
        }
    }

    public class OzConnEventArgs : EventArgs
    {
        public IOzConnectionManagement ConnHandler { get; private set; }

        public string StatusInformation;

        public OzConnEventArgs(IOzConnectionManagement connectionHandler, string statusInformation)
        {
            ConnHandler = connectionHandler;
            StatusInformation = statusInformation;
        }

        /// <summary>
        /// StatusInformation stays null.
        /// </summary>
        public OzConnEventArgs(IOzConnectionManagement connectionHandler)
        {
            ConnHandler = connectionHandler;
        }
    }

    /// <summary>
    /// This class contains the status text
    /// which provides the cause of a change in the connection state type.
    /// This class is used to provide the OnConnectionStatusTextChanged event, see OzP_Session and the IOzConnectionManagement interfaces.
    /// </summary>
    public class OzConnStateTextArgs : EventArgs
    {
        /// <summary>
        /// Provides the reason of the connection state change event.
        /// </summary>
        public string StateText { get; private set; }

        /// <summary>
        /// The text of the last state change event.
        /// </summary>
        public string PreviousState { get; private set; }

        public OzConnStateTextArgs(string stateText, string previousState)
        {
            StateText = stateText;
            PreviousState = previousState;
        }
    }
}
