/*
 * Drives a Modbus electricity meter. Incoming text commands pass through a fixed chain of message
 * handlers, which call back into the Read and Set methods here. Each of those methods subscribes
 * the requesting message for a response, builds a raw request frame with one of the static frame
 * builders using the slave address from the shared Modbus config, and sends it through sendDevCmd
 * to the device manager's protocol. Replies come back through OnDataReceived, which checks the
 * byte count, decodes the data as an IEEE 754 value and forwards the resulting text to the engine.
 */
using Ozeki.Common;
using Ozeki.Libs.Rtf;
using Ozeki.Log;
using Ozeki.Network.Base;
using Ozeki.Network.P2P;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using static System.BitConverter;

namespace Ozeki
{
    /// <summary>
    /// Modbus electricity meter
    /// </summary>
    [OzA_NiceTypeName("Modbus electricity meter", ShortName = "Electricity")]
    [OzA_Icon("AnalogSensorControllerTypeIcon.svg")]
    [OzA_FormHeader(DescriptionLabel = "Setup your modbus electricity meter.")]
    [DataContract(Name = "OzDeviceModbus_ElectricityMeter", Namespace = "Ozeki")]
    [OzA_Description("The Modbus electricity meter can be connected to a Modbus RS485 or Modbus TCP line. " +
        "It can be use to measures and displays various important electrical parameters.")]
    public class OzDeviceModbus_ElectricityMeter : OzC_ModbusDev, IOzMH_ElectricityMeter, IOzMH_SetSlaveID, IOzMH_SerialPortParams
    {
        /// <summary>
        /// Config
        /// </summary>
        [OzA_Form("Config", TabPage = "General")]
        public new OzConfigOfModbusElectricityMeter Config
        {
            // The cast throws InvalidCastException if the base holds a config of another type;
            // CreateDefaultConfig gives a new device a config of the matching type, so the typed
            // getter works from the start.
            get { return (OzConfigOfModbusElectricityMeter)base.Config; }
            set { base.Config = value; }
        }/////////////////////////////////

        /// <summary>
        /// Create default config
        /// </summary>
        protected override void CreateDefaultConfig()
        {
            // Runs when the device has no config yet, so a new meter starts with the electricity
            // meter config type rather than a generic one.
            Config = new OzConfigOfModbusElectricityMeter();
        }

        /////////////////////////////////////////
        // IO methods

        /// <summary>
        /// Processes the incoming message
        /// </summary>
        /// <param name="task">Message delivery task which contains the incoming Text message</param>
        /// <returns>Returns OzProcResult.Processed if the message is processed, or OzProcResult.Error if one of the message handlers reported an error</returns>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            // Every handler receives the same text and the original message. They run in this
            // fixed order, and the first one that reports Error ends processing, so handlers later
            // in the chain never see that message.
            var text = task.Message.Text.ToString();

            if (OzMH_Help.In(this, text, task.Message) == OzProcResult.Error)
                return OzProcResult.Error;

            if (OzMH_SystemMessages.In(this, text, task.Message) == OzProcResult.Error)
                return OzProcResult.Error;

            if (OzMH_ElectricityMeter.In(this, text, task.Message) == OzProcResult.Error)
                return OzProcResult.Error;

            if (OzMH_SetSlaveID.In(this, text, task.Message) == OzProcResult.Error)
                return OzProcResult.Error;

            if (OzMH_SerialPortParams.In(this, text, task.Message) == OzProcResult.Error)
                return OzProcResult.Error;

            // The subscription handler is the only one given the whole delivery task instead of
            // the extracted text.
            if (OzMH_SubscriptionHandler.In(this, task) == OzProcResult.Error)
                return OzProcResult.Error;

            // Reaching this point means no handler failed, whether or not any of them recognized
            // the text.
            return OzProcResult.Processed;
        }///////////////////////////////////////

        /// <summary>
        /// Gets help
        /// </summary>
        /// <returns>Retrieves the help</returns>
        public override string GetHelpMsg()
        {
            // Each section pairs a banner with the help text of one handler. The subscription help
            // is appended last without a trailing blank line.
            var sb = new StringBuilder();

            sb.AppendLine("****************************");
            sb.AppendLine("*  Electricity meter");
            sb.AppendLine("****************************");
            sb.AppendLine(OzMH_ElectricityMeter.GetHelp());
            sb.AppendLine();

            sb.AppendLine("****************************");
            sb.AppendLine("*  Set slave ID");
            sb.AppendLine("****************************");
            sb.AppendLine(OzMH_SetSlaveID.GetHelp());
            sb.AppendLine();

            sb.AppendLine("****************************");
            sb.AppendLine("*  Serial port parameters");
            sb.AppendLine("****************************");
            sb.AppendLine(OzMH_SerialPortParams.GetHelp());
            sb.AppendLine();

            sb.Append(OzMH_SubscriptionHandler.GetHelp());

            // The PRE tags keep the fixed-width banners and line breaks intact when the help is
            // shown as HTML.
            return "<PRE>" + sb.ToString() + "</PRE>";
        }///////////////////////////////////////////////

        /// <summary>
        /// Implements the IOzMH_ElectricityMeter.ReadVolt operation
        /// </summary>
        /// <param name="msg">message</param>
        public void ReadVolt(OzMessage msg)
        {
            // Subscribing before sending lets the requester receive the reply that OnDataReceived
            // forwards. The slave address is cast to a byte to fill the first frame byte. Every
            // other Read and Set method below follows the same three steps.
            SubscribeForResponse(msg);
            byte[] command = GetVoltData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }////////////////////////////////////////////////////

        public void ReadCurrent(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetCurrentData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        public void ReadActivePower(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetActivePowerData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        public void ReadApparentPower(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetApparentPowerData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        public void ReadReactivePower(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetReactivePowerData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        public void ReadPowerFactor(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetPowerFactorData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        public void ReadPhaseAngle(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetPhaseAngleData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        public void ReadFrequency(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetFrequencyData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        public void ReadImportActiveEnergy(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetImportActiveEnergyData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        public void ReadExportActiveEnergy(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetExportActiveEnergyData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        public void ReadImportReactiveEnergy(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetImportReactiveEnergyData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        public void ReadExportReactiveEnergy(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetExportReactiveEnergyData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        public void ReadTotalSystemPowerDemand(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetTotalSystemPowerDemandData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        public void ReadMaximumTotalSystemPowerDemand(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetMaximumTotalSystemPowerDemandData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        public void ReadCurrentSystemPositivePowerDemand(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetCurrentSystemPositivePowerDemandData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        public void ReadMaximumSystemPositivePowerDemand(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetMaximumSystemPositivePowerDemandData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        public void ReadCurrentSystemReversePowerDemand(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetCurrentSystemReversePowerDemandData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        public void ReadMaximumSystemReversePowerDemand(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetMaximumSystemReversePowerDemandData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        public void ReadCurrentDemand(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetCurrentDemandData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        public void ReadMaximumCurrentDemand(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetMaximumCurrentDemandData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        public void ReadTotalActiveEnergy(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetTotalActiveEnergyData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        public void ReadTotalReactiveEnergy(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetTotalReactiveEnergyData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        public void ReadCurrentResettableTotalActiveEnergy(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetCurrentResettableTotalActiveEnergyData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        public void ReadCurrentResettableTotalReactiveEnergy(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetCurrentResettableTotalReactiveEnergyData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        public void ReadPulseOutput1Width(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetPulseOutput1WidthData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        /// <summary>
        /// The float is written to two holding registers in big-endian byte order; see
        /// SetPulseOutput1WidthData for the encoding.
        /// </summary>
        public void SetPulseOutput1Width(OzMessage msg, float value)
        {
            SubscribeForResponse(msg);
            byte[] command = SetPulseOutput1WidthData((byte)ConfigOfCModbusDev.IntAddress, value);
            sendDevCmd(command);
        }

        public void ReadPulse1EnergyType(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetPulse1EnergyTypeData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        public void SetPulse1EnergyType(OzMessage msg, float value)
        {
            SubscribeForResponse(msg);
            byte[] command = SetPulse1EnergyTypeData((byte)ConfigOfCModbusDev.IntAddress, value);
            sendDevCmd(command);
        }

        public void ReadDeviceSettings(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetDeviceSettingsData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        /// <summary>
        /// values is placed into the frame exactly as given, without byte swapping, so it must
        /// already hold at least four bytes in the order the meter expects.
        /// </summary>
        public void SetDeviceSettings(OzMessage msg, byte[] values)
        {
            SubscribeForResponse(msg);
            byte[] command = SetDeviceSettingsData((byte)ConfigOfCModbusDev.IntAddress, values);
            sendDevCmd(command);
        }

        public void ReadPulse1Constant(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetPulse1ConstantData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        /// <summary>
        /// Unlike the float setters, this writes a single register whose high byte is zero and
        /// whose low byte is value.
        /// </summary>
        public void SetPulse1Constant(OzMessage msg, byte value)
        {
            SubscribeForResponse(msg);
            byte[] command = SetPulse1ConstantData((byte)ConfigOfCModbusDev.IntAddress, value);
            sendDevCmd(command);
        }

        public void ReadMeasurementMode(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetMeasurementModeData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        public void SetMeasurementMode(OzMessage msg, byte value)
        {
            SubscribeForResponse(msg);
            byte[] command = SetMeasurementModeData((byte)ConfigOfCModbusDev.IntAddress, value);
            sendDevCmd(command);
        }

        public void ReadRunningTime(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetRunningTimeData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        /// <summary>
        /// The slave ID is read from holding register 0x0014, the same register SetSlaveID writes.
        /// </summary>
        public void ReadSlaveID(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetNetworkPortNodeData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        /// <summary>
        /// The new ID is sent, encoded as a float, to the current address. This method does not
        /// change ConfigOfCModbusDev.IntAddress, so later requests keep going to the configured
        /// address until the config is updated.
        /// </summary>
        public void SetSlaveID(OzMessage msg, byte newSlaveID)
        {
            SubscribeForResponse(msg);
            byte[] command = SetNetworkPortNodeData((byte)ConfigOfCModbusDev.IntAddress, newSlaveID);
            sendDevCmd(command);
        }

        /// <summary>
        /// The reply passes through OnDataReceived like any reading, so the engine receives the
        /// meter's numeric baud code, for example 2, not the rate itself.
        /// </summary>
        public void ReadBaudRate(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetNetworkBaudRateData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        /// <summary>
        /// value is a real baud rate that is looked up in reverse to find the meter's code. For
        /// example, 9600 matches key 2, and code 2 is sent as the float 2.0, bytes 40 00 00 00. A
        /// rate missing from the table sends nothing, though the subscription above has already
        /// been made.
        /// </summary>
        public void SetBaudRate(OzMessage msg, int value)
        {
            SubscribeForResponse(msg);
            Dictionary<int, int> baudRates = new Dictionary<int, int> {
                { 0, 2400 },
                { 1, 4800 },
                { 2, 9600 },
                { 5, 1200 }
            };

            foreach (var pair in baudRates)
            {
                if (pair.Value == value)
                {
                    byte[] command = SetNetworkBaudRateData((byte)ConfigOfCModbusDev.IntAddress, pair.Key);
                    sendDevCmd(command);
                    return;
                }
            }
        }

        public void ReadParity(OzMessage msg)
        {
            SubscribeForResponse(msg);
            byte[] command = GetNetworkParityData((byte)ConfigOfCModbusDev.IntAddress);
            sendDevCmd(command);
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so only these four strings select a code;
        /// "none,stopbit2" sends code 3. Any other text sends nothing after the subscription.
        /// </summary>
        public void SetParity(OzMessage msg, string value)
        {
            SubscribeForResponse(msg);
            Dictionary<int, string> parities = new Dictionary<int, string> {
                {0, "none"},
                {1, "even"},
                {2, "odd"},
                {3, "none,stopbit2"}
            };

            foreach (var pair in parities)
            {
                if (pair.Value == value)
                {
                    byte[] command = SetNetworkParityData((byte)ConfigOfCModbusDev.IntAddress, pair.Key);
                    sendDevCmd(command);
                    return;
                }
            }
        }

        /// <summary>
        /// Logs the outgoing frame in hex with a "&lt;--" marker when communication logging is on,
        /// then wraps it in an OzPDU and hands it to the device manager's protocol.
        /// </summary>
        private void sendDevCmd(byte[] command)
        {
            if (CanLogCommunication)
                OzLogger.Log(LogSource, LogLevel.Trace, "<-- " + CyneTraStrings.ToHexString(command));

            var task = new OzPDU(command);
            DeviceManager.Protocol.SendData(task);
        } // sendDevCmd

        /// <summary>
        /// Function 0x03 reads holding registers, where the meter's settings are kept. The frame is
        /// slave ID, function, register high and low byte, and register count high and low byte;
        /// here two registers at 0x000C hold one 32-bit float. The same register number with
        /// function 0x04 in GetActivePowerData addresses the separate input register table.
        /// </summary>
        public static byte[] GetPulseOutput1WidthData(byte slaveID)
        {
            return new byte[] { slaveID, 0x03, 0x00, 0x0C, 0x00, 0x02 };
        }

        /// <summary>
        /// Function 0x10 writes multiple registers: after the register and the count of two come
        /// the byte count 4 and the float. BitConverter returns bytes in host order, so on a
        /// little-endian host num[3] is the most significant byte and reversing gives big-endian.
        /// For example, 100f is 0x42C80000 and goes out as 42 C8 00 00.
        /// </summary>
        public static byte[] SetPulseOutput1WidthData(byte slaveID, float value)
        {
            var num = GetBytes(value);
            return new byte[] { slaveID, 0x10, 0x00, 0x0C, 0x00, 0x02, 0x04, num[3], num[2], num[1], num[0] };
        }

        public static byte[] GetNetworkParityData(byte slaveID)
        {
            return new byte[] { slaveID, 0x03, 0x00, 0x12, 0x00, 0x02 };
        }

        /// <summary>
        /// value is the numeric parity code, not its text. The int key from SetParity converts to
        /// float, so code 1 is sent as 1.0f, bytes 3F 80 00 00.
        /// </summary>
        public static byte[] SetNetworkParityData(byte slaveID, float value)
        {
            var num = GetBytes(value);
            return new byte[] { slaveID, 0x10, 0x00, 0x12, 0x00, 0x02, 0x04, num[3], num[2], num[1], num[0] };
        }

        public static byte[] GetNetworkPortNodeData(byte slaveID)
        {
            return new byte[] { slaveID, 0x03, 0x00, 0x14, 0x00, 0x02 };
        }

        /// <summary>
        /// The new slave ID is also written as a float, so ID 5 goes out as 40 A0 00 00 while the
        /// frame is still addressed to the old slaveID.
        /// </summary>
        public static byte[] SetNetworkPortNodeData(byte slaveID, float newSlaveID)
        {
            var num = GetBytes(newSlaveID);
            return new byte[] { slaveID, 0x10, 0x00, 0x14, 0x00, 0x02, 0x04, num[3], num[2], num[1], num[0] };
        }

        public static byte[] GetNetworkBaudRateData(byte slaveID)
        {
            return new byte[] { slaveID, 0x03, 0x00, 0x1C, 0x00, 0x02 };
        }

        public static byte[] SetNetworkBaudRateData(byte slaveID, float value)
        {
            var num = GetBytes(value);
            return new byte[] { slaveID, 0x10, 0x00, 0x1C, 0x00, 0x02, 0x04, num[3], num[2], num[1], num[0] };
        }

        public static byte[] GetPulse1EnergyTypeData(byte slaveID)
        {
            return new byte[] { slaveID, 0x03, 0x00, 0x56, 0x00, 0x02 };
        }

        public static byte[] SetPulse1EnergyTypeData(byte slaveID, float value)
        {
            var num = GetBytes(value);
            return new byte[] { slaveID, 0x10, 0x00, 0x56, 0x00, 0x02, 0x04, num[3], num[2], num[1], num[0] };
        }

        /// <summary>
        /// Register 0xF500 is read as two registers, which gives four raw bytes rather than a
        /// decoded setting.
        /// </summary>
        public static byte[] GetDeviceSettingsData(byte slaveID)
        {
            return new byte[] { slaveID, 0x03, 0xF5, 0x00, 0x00, 0x02 };
        }

        /// <summary>
        /// data is copied in the given order with no float encoding, and an array with fewer than
        /// four elements throws IndexOutOfRangeException.
        /// </summary>
        public static byte[] SetDeviceSettingsData(byte slaveID, byte[] data)
        {
            return new byte[] { slaveID, 0x10, 0xF5, 0x00, 0x00, 0x02, 0x04, data[0], data[1], data[2], data[3] };
        }

        public static byte[] GetPulse1ConstantData(byte slaveID)
        {
            return new byte[] { slaveID, 0x03, 0xF9, 0x10, 0x00, 0x01 };
        }

        /// <summary>
        /// This is a single-register write: count 1, byte count 2, then a zero high byte and value
        /// as the low byte, so only 0 to 255 can be written.
        /// </summary>
        public static byte[] SetPulse1ConstantData(byte slaveID, byte value)
        {
            return new byte[] { slaveID, 0x10, 0xF9, 0x10, 0x00, 0x01, 0x02, 0x00, value };
        }

        public static byte[] GetMeasurementModeData(byte slaveID)
        {
            return new byte[] { slaveID, 0x03, 0xF9, 0x20, 0x00, 0x01 };
        }

        public static byte[] SetMeasurementModeData(byte slaveID, byte value)
        {
            return new byte[] { slaveID, 0x10, 0xF9, 0x20, 0x00, 0x01, 0x02, 0x00, value };
        }

        /// <summary>
        /// Running time spans two holding registers starting at 0xF930.
        /// </summary>
        public static byte[] GetRunningTimeData(byte slaveID)
        {
            return new byte[] { slaveID, 0x03, 0xF9, 0x30, 0x00, 0x02 };
        }

        /// <summary>
        /// Function 0x04 reads input registers, where the measurements are kept. Each measurement
        /// is a float spanning two registers, which is why addresses step by at least two; for
        /// example, voltage is at 0x0000 and current at 0x0006.
        /// </summary>
        public static byte[] GetVoltData(byte slaveID)
        {
            return new byte[] { slaveID, 0x04, 0x00, 0x00, 0x00, 0x02 };
        }

        public static byte[] GetCurrentData(byte slaveID)
        {
            return new byte[] { slaveID, 0x04, 0x00, 0x06, 0x00, 0x02 };
        }

        public static byte[] GetActivePowerData(byte slaveID)
        {
            return new byte[] { slaveID, 0x04, 0x00, 0x0C, 0x00, 0x02 };
        }

        public static byte[] GetApparentPowerData(byte slaveID)
        {
            return new byte[] { slaveID, 0x04, 0x00, 0x12, 0x00, 0x02 };
        }

        public static byte[] GetReactivePowerData(byte slaveID)
        {
            return new byte[] { slaveID, 0x04, 0x00, 0x18, 0x00, 0x02 };
        }

        public static byte[] GetPowerFactorData(byte slaveID)
        {
            return new byte[] { slaveID, 0x04, 0x00, 0x1E, 0x00, 0x02 };
        }

        public static byte[] GetPhaseAngleData(byte slaveID)
        {
            return new byte[] { slaveID, 0x04, 0x00, 0x24, 0x00, 0x02 };
        }

        public static byte[] GetFrequencyData(byte slaveID)
        {
            return new byte[] { slaveID, 0x04, 0x00, 0x46, 0x00, 0x02 };
        }

        public static byte[] GetImportActiveEnergyData(byte slaveID)
        {
            return new byte[] { slaveID, 0x04, 0x00, 0x48, 0x00, 0x02 };
        }

        public static byte[] GetExportActiveEnergyData(byte slaveID)
        {
            return new byte[] { slaveID, 0x04, 0x00, 0x4A, 0x00, 0x02 };
        }

        public static byte[] GetImportReactiveEnergyData(byte slaveID)
        {
            return new byte[] { slaveID, 0x04, 0x00, 0x4C, 0x00, 0x02 };
        }

        public static byte[] GetExportReactiveEnergyData(byte slaveID)
        {
            return new byte[] { slaveID, 0x04, 0x00, 0x4E, 0x00, 0x02 };
        }

        public static byte[] GetTotalSystemPowerDemandData(byte slaveID)
        {
            return new byte[] { slaveID, 0x04, 0x00, 0x54, 0x00, 0x02 };
        }

        public static byte[] GetMaximumTotalSystemPowerDemandData(byte slaveID)
        {
            return new byte[] { slaveID, 0x04, 0x00, 0x56, 0x00, 0x02 };
        }

        public static byte[] GetCurrentSystemPositivePowerDemandData(byte slaveID)
        {
            return new byte[] { slaveID, 0x04, 0x00, 0x58, 0x00, 0x02 };
        }

        public static byte[] GetMaximumSystemPositivePowerDemandData(byte slaveID)
        {
            return new byte[] { slaveID, 0x04, 0x00, 0x5A, 0x00, 0x02 };
        }

        public static byte[] GetCurrentSystemReversePowerDemandData(byte slaveID)
        {
            return new byte[] { slaveID, 0x04, 0x00, 0x5C, 0x00, 0x02 };
        }

        public static byte[] GetMaximumSystemReversePowerDemandData(byte slaveID)
        {
            return new byte[] { slaveID, 0x04, 0x00, 0x5E, 0x00, 0x02 };
        }

        /// <summary>
        /// From here the register high byte is 0x01, so current demand is read at 0x0102, which is
        /// 258.
        /// </summary>
        public static byte[] GetCurrentDemandData(byte slaveID)
        {
            return new byte[] { slaveID, 0x04, 0x01, 0x02, 0x00, 0x02 };
        }

        public static byte[] GetMaximumCurrentDemandData(byte slaveID)
        {
            return new byte[] { slaveID, 0x04, 0x01, 0x08, 0x00, 0x02 };
        }

        public static byte[] GetTotalActiveEnergyData(byte slaveID)
        {
            return new byte[] { slaveID, 0x04, 0x01, 0x56, 0x00, 0x02 };
        }

        public static byte[] GetTotalReactiveEnergyData(byte slaveID)
        {
            return new byte[] { slaveID, 0x04, 0x01, 0x58, 0x00, 0x02 };
        }

        public static byte[] GetCurrentResettableTotalActiveEnergyData(byte slaveID)
        {
            return new byte[] { slaveID, 0x04, 0x01, 0x80, 0x00, 0x02 };
        }

        public static byte[] GetCurrentResettableTotalReactiveEnergyData(byte slaveID)
        {
            return new byte[] { slaveID, 0x04, 0x01, 0x82, 0x00, 0x02 };
        }

        /// <summary>
        /// Incoming frames are logged with a "--&gt;" marker. A frame too short to parse goes to
        /// the engine as raw hex and false is returned. Otherwise the decoded reading is logged,
        /// the outbox is cleared, the reading is sent to the engine, and true is returned.
        /// </summary>
        protected override bool OnDataReceived(byte[] bytes)
        {
            if (CanLogCommunication)
                OzLogger.Log(LogSource, LogLevel.Trace, "--> " + CyneTraStrings.ToHexString(bytes));

            string reading;

            if (!interpretResponse(bytes, out reading))
            {
                Out_ToEngine(CyneTraStrings.ToHexString(bytes));
                return false;
            }

            var formattedValue = String.Format("{0:0.0000}", reading);

            if (CanLogCommunication)
                OzLogger.Log(LogSource, LogLevel.Trace, "Reading: " + formattedValue);

            Msg.Qm.Out.ClearOutbox();
            Out_ToEngine(formattedValue);

            return true;
        }///////////////////////////////////////

        /// <summary>
        /// Expects a Modbus read reply laid out as slave ID, function, byte count at index 2, and
        /// then that many data bytes. It returns false only when the frame is too short, and
        /// reading stays "0" in that case.
        /// </summary>
        private bool interpretResponse(byte[] response, out string reading)
        {
            reading = "0";

            if (response.Length < 4)
                return false;

            int byteCount = response[2];

            // A reply with byte count 4 needs at least 7 bytes, 3 header bytes plus the data; any
            // bytes beyond that are ignored.
            if (response.Length < 3 + byteCount)
                return false;

            reading = interpretByType(response, byteCount);
            return true;
        }

        /// <summary>
        /// Only byte counts of 2 and 4 are decoded. Any other count yields "0", while
        /// interpretResponse still reports success.
        /// </summary>
        private string interpretByType(byte[] response, int dataLength)
        {
            if (dataLength == 2)
            {
                // The two data bytes are decoded with length 2, and the double is returned using
                // default ToString formatting without trimming.
                OzFeatureModbus.DecodeIEEE754(
                    new byte[]
                    {
                        response[3], response[4]
                    }, out double result, dataLength);

                return result.ToString();
            }
            else if (dataLength == 4)
            {
                OzFeatureModbus.DecodeIEEE754(
                    new byte[]
                    {
                        response[3], response[4], response[5], response[6]
                    }, out double result, dataLength);
                // The value is formatted to four decimals and an all-zero fraction is removed. For
                // example, 230.5 gives "230.5000", while 50 gives "50.0000" and is then shortened
                // to "50".
                var stringRes = String.Format("{0:0.0000}", result);

                if (stringRes.EndsWith(".0000"))
                {
                    return stringRes.Replace(".0000", "");
                }

                return stringRes;
            }
            else // For unexpected length just return 0
            {
                return "0";
            }
        }
    }
}
