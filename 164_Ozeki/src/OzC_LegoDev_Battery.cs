/*
 * Reports the Lego brick's battery level as a sensor reading. When the device is first created it
 * is bound to the battery input port. Every initialisation sets an 8-byte response size and then
 * calls the PerformInitLoadedOrCreated4 hook. The fourth byte of a reply is taken as the value and
 * offered to SendReadValue first, falling back to the polling response path. The two GetSensorData
 * overloads build the request bytes.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Battery", ShortName = "Battery")]
    [OzA_Icon("EV3_Battery_TypeIcon.svg", Mini16x16 = "EV3_Battery.svg")]
    [OzA_FormHeader(DescriptionLabel = "Configure your Lego Battery.")]
    [OzA_Description("This is the battery of the Lego brick. Using this device, you may check the battery percentage of your Lego EV3 brick.")]
    [DataContract(Name = "OzC_LegoDev_Battery", Namespace = "Ozeki")]
    public class OzC_LegoDev_Battery : OzC_LegoSensor
    {
        /// <summary>
        /// Hides the base property with a get-only version, so the port cannot be set through a
        /// reference of this type.
        /// </summary>
        public new string BrickPort
        {
            get
            {
                return base.BrickPort;
            }
        }

        public override string GetSensorMode()
        {
            return "Battery";
        }

        protected sealed override void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {
            if (createAction == OzCreateAction.Created)
            {
                ConfigOfCLegoSensor.Port = OzLegoSensorInputPort.Battery;
            }
            ResponseSize = 8;
            PerformInitLoadedOrCreated4(createAction);
        }

        protected virtual void PerformInitLoadedOrCreated4(OzCreateAction createAction)
        {
        }

        protected override bool OnDataReceived(byte[] bytes)
        {
            // A reply too short to hold the value byte is reported with -1 and "unknown" and still
            // counts as handled.
            if (bytes.Length < 4)
            {
                handleMessagePollingResponse(-1, "unknown", string.Empty);
                return true;
            }

            int value = bytes[3];
            if (SendReadValue(value.ToString(), bytes[0], GetSensorMode()))
            {
                return true;
            }
            handleMessagePollingResponse(value, value.ToString(), GetSensorMode());
            return true;

        }

        public override byte[] GetSensorData(byte index = 0)
        {
            // Unlike the other overload, no reply prefix is added; the trailing 0xE1 and index are
            // the same two bytes getPackedOutputHexString(byte) produces.
            return new byte[] { OzProtocolLego.UIREAD, OzProtocolLego.UIREAD_BATTERY, 0xE1, index };
        }

        protected override byte[] GetSensorData(byte port, byte index)
        {
            // Both arguments are ignored; 0x60 is the byte GlobalVar(0) produces.
            byte[] uiread = new byte[] { OzProtocolLego.UIREAD, OzProtocolLego.UIREAD_BATTERY, 0x60 };
            return CyneTraStrings.ConcatByteArrays(new byte[][] { OzProtocolLego.DIRECT_COMMAND_REPLY_PREFIX1, uiread});
        }
    }
}
