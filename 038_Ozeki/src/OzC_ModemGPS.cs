/*
 * Reads GPS fixes from a modem's serial port by building a three-layer protocol stack: the serial
 * port at the bottom, an NMEA 0183 parser above it, and the modem GPS layer on top. PerformConnect
 * builds the stack, subscribes to the top layer's events and connects. PerformDisconnect
 * unsubscribes, disconnects, disposes and clears the stack. Connection events from the top layer
 * are forwarded to the base class. Each decoded fix is both raised as GPS data and sent on as a
 * position. The stack field is the only state, and it is null before the first connect and after a
 * disconnect.
 */
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_Icon("GPSTypeIcon.svg")]
    [OzA_NiceTypeName("Modem GPS")]
    [OzA_FormHeader(DescriptionLabel = "Configure your Ozeki 4G LTE SMS Modem GPS receiver.")]
    [OzA_Description("The Modem GPS connection allows you to receive GPS coordinates from your Ozeki 4G LTE SMS Modem.", DescriptionTitle = "Wireless connections (SMS, MMS)", Order = -980)]
    [DataContract(Name = "OzC_ModemGPS", Namespace = "Ozeki")]
    internal class OzC_ModemGPS : OzC_GPSBase
    {
        private OzProtocolStack _protocolStack;

        /// <summary>
        /// Messaging-event logging is on by default. Conf_C_ModemGPS casts Config to this type, so
        /// Config must remain an OzConf_C_ModemGPS.
        /// </summary>
        protected override void CreateDefaultConfig()
        {
            Config = new OzConf_C_ModemGPS() { CanLogMessagingEvents = true };
        }

        public OzConf_C_ModemGPS Conf_C_ModemGPS => (OzConf_C_ModemGPS)Config;

        public override OzConnectionMode ConnectionMode => OzConnectionMode.Call;

        protected override void PerformConnect()
        {
            _protocolStack = createProtocolStack();
            // Handlers are attached before Connect, so a connected event or data raised while
            // connecting already reaches them.
            subscribeEvents();
            _protocolStack.Connect();
        }

        private OzProtocolStack createProtocolStack()
        {
            var result = new OzProtocolStack()
            {
                ID = ID, LogSource = base.LogSource
            };

            // Push builds the stack from the bottom up. LayerTop, whose events are subscribed, is
            // therefore the modem GPS layer, and the NMEA parser sits between it and the serial
            // port.
            var serialPort = OzSerialPortFactory.CreateSerialInstance(createSerialPortConfig());
            result.Push(serialPort);
            result.Push(typeof(OzP_NMEA0183));
            result.Push(typeof(OzP_ModemGPS));

            return result;
        }

        private OzConfigOfSerialPort createSerialPortConfig()
        {
            // Only the port name comes from configuration. The line settings are fixed: 9600 baud,
            // 8 data bits, no parity, one stop bit and no handshake.
            return new OzConfigOfSerialPort
            {
                Name = Conf_C_ModemGPS.SerialPortName, BaudRate = 9600, DataBits = 8, SlowModem = false, Parity = System.IO.Ports.Parity.None, StopBits = System.IO.Ports.StopBits.One, HandShake = System.IO.Ports.Handshake.None
            };
        }

        protected override void PerformDisconnect()
        {
            disposeProtocolStack();
        }
        private void disposeProtocolStack()
        {
            // With no stack, a disconnect before any connect, or a second disconnect, does
            // nothing.
            if(_protocolStack == null) return;

            // Handlers are removed before Disconnect, so a disconnected event raised during
            // teardown is not forwarded through protocol_OnDisconnected.
            unsubscribeEvents();
            _protocolStack.Disconnect();
            _protocolStack.Dispose();
            _protocolStack = null;
        }

        private void subscribeEvents()
        {
            _protocolStack.LayerTop.OnConnected += protocol_OnConnected;
            _protocolStack.LayerTop.OnDisconnected += protocol_OnDisconnected;
            _protocolStack.LayerTop.OnDataReceived += protocol_OnDataReceived;
            _protocolStack.LayerTop.OnSubmitSuccessful += protocol_OnSubmitSuccessful;
            _protocolStack.LayerTop.OnSubmitSuccessfulPartially += protocol_OnSubmitSuccessfulPartially;
            _protocolStack.LayerTop.OnSubmitFailed += protocol_OnSubmitFailed;
        }

        private void unsubscribeEvents()
        {
            _protocolStack.LayerTop.OnConnected -= protocol_OnConnected;
            _protocolStack.LayerTop.OnDisconnected -= protocol_OnDisconnected;
            _protocolStack.LayerTop.OnDataReceived -= protocol_OnDataReceived;
            _protocolStack.LayerTop.OnSubmitSuccessful -= protocol_OnSubmitSuccessful;
            _protocolStack.LayerTop.OnSubmitSuccessfulPartially -= protocol_OnSubmitSuccessfulPartially;
            _protocolStack.LayerTop.OnSubmitFailed -= protocol_OnSubmitFailed;
        }

        private void protocol_OnConnected(object sender, OzConnEventArgs e)
        {
            CallOnConnected();
        }

        private void protocol_OnDisconnected(object sender, OzConnEventArgs e)
        {
            CallOnDisconnected();
        }

        private void protocol_OnDataReceived(object sender, OzPDUTransferEventArgs e)
        {
            // Only PDUs of type OzGPSData are handled. Any other item from the top layer is
            // ignored.
            var data = e.PDU as OzGPSData;
            if (data != null)
            {
                CallGPSDataReceived(data);
                SendPosition(data, null);
            }
        }
        private void protocol_OnSubmitSuccessfulPartially(object sender, OzPDUPartialTransferEventArgs e)
        {
        }

        private void protocol_OnSubmitSuccessful(object sender, OzPDUTransferEventArgs e)
        {
        }

        private void protocol_OnSubmitFailed(object sender, OzPDUTransferEventArgs e)
        {
        }

        /// <summary>
        /// Shows the configured port name in the Hardware section of the details table.
        /// </summary>
        [OzA_Details_ControlTable(Name = "Port", Section = "Hardware", Label = "Port")]
        public string SerialPort => Conf_C_ModemGPS.SerialPortName;

        protected override void CreatePowers()
        {
            // The base powers are created first, then the event log and uninstall powers are
            // added.
            base.CreatePowers();

            CreatePower(typeof(OzPowerEventLog));
            CreatePower(typeof(OzPowerUninstall));
        }
    }
}
