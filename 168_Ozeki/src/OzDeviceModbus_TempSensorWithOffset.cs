/*
 * Drives a Modbus temperature sensor that has a settable offset. Text commands that reach In are
 * offered in turn to the help, system, offset, analog-sensor, slave-ID and subscription handlers.
 * The public read and set methods each subscribe the requesting message, build a six-byte request
 * addressed to the configured slave address and send it through the device manager's protocol.
 * Replies arrive in OnDataReceived and go to the engine as a hex string.
 */
using System;
using System.Text;

namespace Ozeki

{
    [OzA_NiceTypeName("Temperature sensor with offset", ShortName = "Temperature")]
    [OzA_Description(@"DS18B20 sensor measures the temperature to two decimal places and supports the temperature offset setting.
                       The sensor can sense temperature from -55 to +125 °C.
                       You can receive fresh measurements every 2 seconds in the form of digital signals.")]
    [OzA_Icon("TemperatureControllerTypeIcon.svg")]
    [OzA_FormHeader(DescriptionLabel = "Setup your Modbus temperature sensor.")]
    [System.Runtime.Serialization.DataContract(Name = "OzDeviceModbus_TempSensorWithOffset", Namespace = "Ozeki")]
    public class OzDeviceModbus_TempSensorWithOffset : OzC_ModbusDev, IOzMH_TempSensorWithOffset, IOzMH_TempSensor, IOzMH, IOzMH_AnalogSensor, IOzMH_SetSlaveID, IOzMH_Help
    {
        /// <summary>
        /// Every received frame is reported as handled. The reply goes to the engine as hex text,
        /// and also to the debug log when communication logging is on.
        /// </summary>
        protected override bool OnDataReceived(byte[] bytes)
        {
            if (CanLogCommunication)
            {
                OzLogger.Log(LogSource, LogLevel.DEBUG, "--> " + CyneTraStrings.ToHexString(bytes));
            }
            Out_ToEngine(CyneTraStrings.ToHexString(bytes));
            return true;
        }

        /// <summary>
        /// Each request is six bytes: slave address, Modbus function code, then a two-byte register
        /// address and a two-byte count or value, high byte first.
        /// </summary>
        public static byte[] GetTemperatureData(byte slaveID)
        {
            return new byte[] { slaveID, 4, 0, 1, 0, 1 };
        }

        public static byte[] GetTemperatureOffsetData(byte slaveID)
        {
            return new byte[] { slaveID, 3, 0, 4, 0, 1 };
        }

        public static byte[] SetTemperatureOffsetData(byte slaveID, int offset)
        {
            // The offset goes out as a 16-bit big-endian value and bits above 16 are dropped. For
            // example, 300 gives 0x01, 0x2C, and -5 gives 0xFF, 0xFB in two's complement.
            byte b1 = (byte)(offset >> 8);
            byte b2 = (byte)offset;
            return new byte[] { slaveID, 6, 0, 4, b1, b2 };
        }

        /// <summary>
        /// The frame is addressed to the old slave ID, which the device still answers to. The new
        /// ID fills the low byte of the written value, with a zero high byte.
        /// </summary>
        public static byte[] SetSlaveIDData(byte oldSlaveID, byte newSlaveID)
        {
            return new byte[] { oldSlaveID, 6, 0, 0, 0, newSlaveID };
        }

        public static byte[] GetSlaveIDData(byte slaveID)
        {
            return new byte[] { slaveID, 3, 0, 0, 0, 1 };
        }

        [OzA_Form("Config", TabPage = "General")]
        public new OzConfigOfModbusTempSensorWithOffset Config
        {
            get => (OzConfigOfModbusTempSensorWithOffset)base.Config;
            set => base.Config = value;
        }

        protected override void CreateDefaultConfig()
        {
            Config = new OzConfigOfModbusTempSensorWithOffset();
        }

        /// <summary>
        /// Handlers are tried in a fixed order, and the first one that reports Processed ends the
        /// search. Help and system messages are therefore checked before the sensor commands. A
        /// command no handler takes returns NOPROCESS.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            string command = task.Message.Text;

            if (OzMH_Help.In(this, command, task.Message) == OzProcResult.Processed)
                return OzProcResult.Processed;

            if (OzMH_SystemMessages.In(this, command, task.Message) == OzProcResult.Processed)
                return OzProcResult.Processed;

            if (OzMH_TempSensorWithOffset.In(this, command, task.Message) == OzProcResult.Processed)
                return OzProcResult.Processed;

            if (OzMH_AnalogSensor.In(this, command, task.Message) == OzProcResult.Processed)
                return OzProcResult.Processed;

            if (OzMH_SetSlaveID.In(this, command, task.Message) == OzProcResult.Processed)
                return OzProcResult.Processed;

            if (OzMH_SubscriptionHandler.In(this, task) == OzProcResult.Processed)
                return OzProcResult.Processed;

            return OzProcResult.NOPROCESS;
        }

        /// <summary>
        /// Joins each handler's help under a banner, wrapped in PRE tags so line breaks and
        /// alignment survive when shown as HTML.
        /// </summary>
        public override string GetHelpMsg()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("****************************");
            sb.AppendLine("*  Temperature sensor");
            sb.AppendLine("****************************");
            sb.AppendLine(CyneTraStrings.Trim(OzMH_TempSensorWithOffset.GetHelp()));
            sb.AppendLine();

            sb.AppendLine("****************************");
            sb.AppendLine("*  Analog sensor");
            sb.AppendLine("****************************");
            sb.AppendLine(CyneTraStrings.Trim(OzMH_AnalogSensor.GetHelp()));
            sb.AppendLine();

            sb.AppendLine("****************************");
            sb.AppendLine("*  Set slave ID");
            sb.AppendLine("****************************");
            sb.AppendLine(CyneTraStrings.Trim(OzMH_SetSlaveID.GetHelp()));
            sb.AppendLine();

            sb.Append(OzMH_SubscriptionHandler.GetHelp());

            return "<PRE>" + sb.ToString() + "</PRE>";
        }

        public void ReadTemperature(OzMessage msg)
        {
            SubscribeForResponse(msg);
            // The configured address is cast to a byte; in the default unchecked context values
            // above 255 wrap, so 257 becomes 1.
            byte[] cmd = GetTemperatureData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(cmd);
        }

        public void ReadTemperatureOffset(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] cmd = GetTemperatureOffsetData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(cmd);
        }

        public void SetTemperatureOffset(OzMessage msg, int offset)
        {
            SubscribeForResponse(msg);
            byte[] cmd = SetTemperatureOffsetData((byte)ConfigOfCModbusDev.IntAddress, offset);
            sendDevCmd(cmd);
        }

        /// <summary>
        /// Sends the same request as ReadTemperature.
        /// </summary>
        public void RequestReading(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] cmd = GetTemperatureData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(cmd);
        }

        public void ReadSlaveID(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] cmd = GetSlaveIDData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(cmd);
        }

        public void SetSlaveID(OzMessage msg, byte newSlaveID)
        {
            SubscribeForResponse(msg);
            byte[] cmd = SetSlaveIDData((byte)ConfigOfCModbusDev.IntAddress, newSlaveID);
            sendDevCmd(cmd);
        }

        /// <summary>
        /// Logs the outgoing frame with a &lt;-- prefix when logging is on, matching the --&gt;
        /// prefix on replies, then wraps the raw bytes in a PDU for the device manager's protocol.
        /// </summary>
        private void sendDevCmd(byte[] command)
        {
            if (CanLogCommunication)
            {
                OzLogger.Log(LogSource, LogLevel.DEBUG, "<-- " + CyneTraStrings.ToHexString(command));
            }

            OzPDU pdu = new OzPDU(command);
            DeviceManager.Protocol.SendData(pdu);
        }
    }
}
