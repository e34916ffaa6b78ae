/*
 * Builds the Arduino protocol stack by pushing layers in order: newline framing, line protocol,
 * line transport, then an OzProtocolWithQ_Arduino queue layer whose DeviceManager the stack takes
 * over. Before connecting, it adjusts an underlying OzSerialPort: it shares the port's log source,
 * sets a reconnect gap and forces handshake off, reopening the port only if that setting changed.
 * IsArduinoProtocol recognises this stack when the input text contains "c=linksetup".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;


namespace Ozeki
{
    public class OzPortProtocolArduino : OzProtocolStackWithDeviceManager
    {
        OzP_LineTransport LineTransport;

        protected override OzConnectionState PerformConnect()
        {
            reconfigureProtocolBellow();
            return base.PerformConnect();
        }
       
        /// <summary>
        /// Does anything only when the layer two below is an OzSerialPort. The port is saved,
        /// closed and reopened only when its handshake was not already None.
        /// </summary>
        private void reconfigureProtocolBellow()
        {
            if (LayerBelow == null) return;
            if (LayerBelow.LayerBelow == null) return;
            if (! (LayerBelow.LayerBelow is OzSerialPort)) return;
            OzSerialPort comPort = (OzSerialPort)LayerBelow.LayerBelow;
            M.LogSource = comPort.LogSource;
            LayerBelow.M.LogSource = comPort.LogSource;
            comPort.ReconnectGap = 100;
            if (comPort.Configuration.HandShake == Handshake.None) return;
            comPort.Configuration.HandShake = Handshake.None;
            OzPortManager.Instance.UpdateItem(comPort);
            comPort.ClosePort();
            comPort.OpenPort();

        }

        public static bool IsArduinoProtocol(List<object> inputPDUs, string inputAsString)
        {
            // Only the text is checked; the PDU list is not used.
            return inputAsString.Contains("c=linksetup");
        }

        public override string Name
        {
            get { return "Arduino stack"; }
        }

        public override string ToString()
        {
            return "Arduino stack";
        }

        public static OzPortProtocolArduino Create()
        {
            return new OzPortProtocolArduino();
        }

        public OzPortProtocolArduino()
        {
            InitArduino();

        }

        public OzPortProtocolArduino(OzConf_P conf)
        {
            // Config is set before InitArduino because the queue layer is built from it.
            Config = conf;
            InitArduino();
        }



        private void InitArduino()
        {
            var etx = new OzP_Etx(new OzConf_P_Etx("\n"));
            etx.Config.CanLogCommunication = false;
            Push(etx);

           
            var lineProt = new OzP_LineProtocol(new OzConf_P_Etx("\n"));
            lineProt.M.LogSource = M.LogSource;
            lineProt.Config.CanLogCommunication = true;
            Push(lineProt);





            var lineTrConf = new OzConf_P_LineTransport();
         
            LineTransport = new OzP_LineTransport(lineTrConf);
            LineTransport.LogFormatter = new OzLogFormatter_PlainText();

            Push(LineTransport);

            var comPort = new OzProtocolWithQ_Arduino(Config);


            Push(comPort);

            // The stack's device manager is the one the queue layer creates.
            DeviceManager = comPort.DeviceManager;
          
           
        }

    }

    
}
