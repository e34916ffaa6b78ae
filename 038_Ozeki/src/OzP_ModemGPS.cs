/*
 * Top protocol layer for the modem's GPS. On connect it sends $GPS_START down the stack and
 * reports itself connected at once. On disconnect it sends $GPS_STOP before the base disconnect
 * runs. It accepts every item from below and nothing from above.
 */
namespace Ozeki
{
    internal class OzP_ModemGPS : OzP
    {
        public override bool IsSupportedDataTypeFromAbove(object data)
        {
            return false;
        }

        public override bool IsSupportedDataTypeFromBelow(object data)
        {
            return true;
        }

        public override string ToString()
        {
            return "Modem GPS";
        }

        protected override OzConnectionState PerformConnect()
        {
            sendCommand_GPS_START();
            return OzConnectionState.Connected;
        }

        protected override void PerformDisconnect()
        {
            sendCommand_GPS_STOP();
            base.PerformDisconnect();
        }

        private void sendCommand_GPS_START()
        {
            OzPDUString pdu = new OzPDUString("$GPS_START");
            string dummy;
            // The send result is discarded, so Connected is reported whatever the layer below does
            // with the command.
            SendDataToLayerBelow(pdu, out dummy);
        }

        private void sendCommand_GPS_STOP()
        {
            OzPDUString pdu = new OzPDUString("$GPS_STOP");
            string dummy;
            SendDataToLayerBelow(pdu, out dummy);
        }
    }
}
