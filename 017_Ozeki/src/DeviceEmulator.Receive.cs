namespace Ozeki
{
    using System;

    public partial class DeviceEmulator
    {
        /// <summary>Virtual serial port on data received from the PC.</summary>
        /// <param name="sender">Origin of the event.</param>
        /// <param name="e">      The data the PC sent: line protocol text, one PDU per line.</param>
        protected virtual void VirtualSerialPort_OnDataReceivedFromPC(object sender, OzPDUTransferEventArgs e)
        {
            OzPDUString data = e.PDU as OzPDUString;
            if (data == null)
            {
                return;
            }

            foreach (string line in data.Str.Split('\n'))
            {
                string text = line.Trim('\r');
                if (text.Length == 0)
                {
                    continue;
                }

                OzPDULineProtocol pdu = new OzPDULineProtocol();
                if (!pdu.Decode(text))
                {
                    continue;
                }

                this.Pdu = pdu;
                this.OnPDUReceived(pdu);
            }
        }
    }
}
