/*
 * Protocol layer that sends each received PDU to the device with the matching address and connects
 * or disconnects its device manager along with the layer. By default the address is the PDU's
 * first byte as decimal text, and subclasses may override getDeviceAddress. Outgoing commands go
 * straight to the layer below and complete later through CallOnSubmitSuccessful or
 * CallOnSubmitFailed. The device manager is created at load or create time, made persistent and
 * synchronised with its source.
 */
namespace Ozeki
{
    public class OzProtocolWithQ_DeviceManager : OzProtocolWithQ
    {
        public OzDeviceManager DeviceManager;

        public override string ToString()
        {
            return "DeviceManager";
        }

        protected override OzConnectionState PerformConnect()
        {
            if (DeviceManager != null)
                DeviceManager.Connect();

            return OzConnectionState.Connected;
        }

        protected override void PerformDisconnect()
        {
            if (DeviceManager != null)
                DeviceManager.Disconnect();

            base.PerformDisconnect();
        }

        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
        {
            // Expects an OzPDU and a DeviceManager that is already set. The data is passed on to
            // the base whether or not a device handled it.
            OzPDU pdu         = data as OzPDU;
            byte[] pduBytes   = pdu.Bytes;
            string deviceAddr = getDeviceAddress(pdu);
            var dev           = DeviceManager.FindDeviceByID(deviceAddr);

            if (dev == null)
            {
                OzLogger.Log(LogSource, LogLevel.Debug, "No device handler installed for incoming pdu. " + pduBytes.ToHexString());
            }
            else
            {
                (dev as IOzManagedDevice).HandleDataReceived(pdu);
            }
            
            
            return base.ProcessDataReceivedFromLayerBelow(ref data);
        }

        protected virtual string getDeviceAddress(OzPDU pdu)
        {
            if (pdu.Bytes.Length == 0)
            {
                return string.Empty;
            }

            // For example, a first byte of 0x11 gives "17". An empty PDU gives an empty address.
            int addr = pdu.Bytes[0];
            return addr.ToString();
        }

        protected override OzProcResult sendCommand(OzPDU commandToSend, out string transferRefOrErrorMsg)
        {
            LayerBelow.SendData(commandToSend, out transferRefOrErrorMsg);
            // The result stays Pending until the layer below reports back through the submit
            // callbacks.
            return OzProcResult.Pending;
        }

        public override void CallOnSubmitFailed(object pdu, string errorMessage)
        {
            base.sendFailed(errorMessage);
        }

        public override void CallOnSubmitSuccessful(object pdu, string transferReferneceID)
        {
            base.sendSuccess();
        }

        public OzProtocolWithQ_DeviceManager()
            : base()
        {
            
        }

        public OzProtocolWithQ_DeviceManager(OzConf_P conf)
            : base(conf)
        {

        }

        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            base.PerformInitLoadedOrCreated(createAction);
            // Name is taken from config before InitDeviceManager, which uses Config.Name in the
            // persistence path.
            Name = Config.Name;

            InitDeviceManager();
        }

        protected virtual void InitDeviceManager()
        {
            DeviceManager = new OzDeviceManager(this);
            DeviceManager.MakePersistent("Communication", "Modbus", Config.Name, "dev");
            DeviceManager.SynchronizeSelectionSource();
        }
    }
}
