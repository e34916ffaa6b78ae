/*
 * Controls a Modbus I/O module by sending single-bit read and write requests for its digital
 * inputs and outputs. Text commands pass to In, which tries the help, system-message, I/O-module
 * and subscription handlers in order and returns Error if none accepts them. The Read and Set
 * methods subscribe the requesting message, build a frame with the configured slave address and
 * send it through sendDevCmd. Replies come back through OnDataReceived and go to the engine as hex
 * text, undecoded.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Ozeki.Core;

namespace Ozeki
{
	/// <summary>
	/// Class `OzDeviceModbus_IOModule`
	/// </summary>
	[OzA_NiceTypeName("Modbus I/O module",ShortName="I/O module")]
	[OzA_FormHeader(DescriptionLabel="Setup your Modbus I/O module.")]
	[DataContract(Namespace="Ozeki",Name="OzDeviceModbus_IOModule")]
	[OzA_Description("The Modbus I/O module can be connected to a Modbus TCP line. It can be used to switch digital output on/off and detect digital inputs.")]
	public class OzDeviceModbus_IOModule : OzC_ModbusDev, IOzMH_IOModule
	{
		/// <summary>
		/// Method `OnDataReceived`
		/// </summary>
		/// <param name="bytes">byte[]</param>
		/// <returns>bool</returns>
		protected override bool OnDataReceived(byte[] bytes )
		{
			// Inbound frames are logged with a "-->" arrow only when communication logging is
			// enabled; the forwarding below happens either way.
			if (CanLogCommunication)
			{
				OzLogger.Log(LogSource, LogLevel.Debug, "--> " + CyneTraStrings.ToHexString(bytes));
			}
			Out_ToEngine(CyneTraStrings.ToHexString(bytes));
			return true;
		}
		
		public static byte[] GetDigitalInputStateData(byte slaveID, int address)
		{
			// The address is sent big-endian as two bytes, and only its low 16 bits are kept.
			byte addH = (byte)(address >> 8);
			byte addL = (byte)address;
			// Function 0x02 reads discrete inputs with a quantity of one, so the request covers
			// just this address.
			return new byte[]{ slaveID, 0x02, addH, addL, 0x00, 0x01 };
		}
		
		public static byte[] SetDigitalOutputStateData(byte slaveID, int address,bool isOn)
		{
			byte addH = (byte)(address >> 8);
			byte addL = (byte)address;
			// Function 0x05 writes a single coil: FF 00 switches it on and 00 00 switches it off.
			// For example, slave 1, address 5, on gives 01 05 00 05 FF 00.
			byte b = isOn ? (byte)0xFF : (byte)0x00;
			return new byte[]{ slaveID, 0x05, addH, addL, b, 0x00 };
		}
		
		public static byte[] GetDigitalOutputStateData(byte slaveID, int address)
		{
			byte addH = (byte)(address >> 8);
			byte addL = (byte)address;
			// Function 0x01 reads coils, here one bit at the given address.
			return new byte[]{ slaveID, 0x01, addH, addL, 0x00, 0x01 };
		}

		[OzA_Form("Config",TabPage="General")]
		public OzConfigOfModbusElectricityMeter Config
		{
			get
			{
				// The getter cast relies on base.Config holding the type that CreateDefaultConfig
				// sets.
				return (OzConfigOfModbusElectricityMeter) base.Config;
			}
			set
			{
				base.Config = value;
			}
		}
		/// <summary>
		/// Method `CreateDefaultConfig`
		/// </summary>
		protected override void CreateDefaultConfig()
		{
			Config = new OzConfigOfModbusElectricityMeter();
		}

		/// <summary>
		/// Method `In`
		/// </summary>
		/// <param name="task">OzMessageDeliveryTask</param>
		/// <returns>OzProcResult</returns>
		public override OzProcResult In(OzMessageDeliveryTask task)
		{
			string cmdText = task.Message.Text;

			if (OzMH_Help.In(this,cmdText, task.Message) == OzProcResult.Processed)
					return OzProcResult.Processed;
			if (OzMH_SystemMessages.In(this,cmdText, task.Message) == OzProcResult.Processed)
					return OzProcResult.Processed;
			if (OzMH_IOModule.In(this,cmdText, task.Message) == OzProcResult.Processed)
					return OzProcResult.Processed;
			if (OzMH_SubscriptionHandler.In(this,task) == OzProcResult.Processed)
					return OzProcResult.Processed;

			return OzProcResult.Error;
		}
		/// <summary>
		/// Method `GetHelpMsg`
		/// </summary>
		/// <returns>string</returns> 
		public override string GetHelpMsg()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.AppendLine("****************************");
			sb.AppendLine("*  I/O module");
			sb.AppendLine("****************************");
			sb.AppendLine(OzMH_IOModule.GetHelp());

			sb.AppendLine();			
			sb.Append(OzMH_SubscriptionHandler.GetHelp());

			return "<PRE>" + sb.ToString() + "</PRE>";
		}



		public void ReadDigitalInputState(int address, OzMessage msg)
		{
			SubscribeForResponse(msg);
			// The slave address is read from the configuration on every call, so a changed address
			// applies to the next request.
			byte[] dat = GetDigitalInputStateData((byte)ConfigOfCModbusDev.IntAddress,address);
			sendDevCmd(dat);
		}

		public void ReadDigitalOutputState(int address, OzMessage msg)
		{
			SubscribeForResponse(msg);
			byte[] dat = GetDigitalOutputStateData((byte)ConfigOfCModbusDev.IntAddress,address);
			sendDevCmd(dat);
		}

		public void SetDigitalOutputState(int address, bool state, OzMessage msg)
		{
			SubscribeForResponse(msg);
			byte[] dat = SetDigitalOutputStateData((byte)ConfigOfCModbusDev.IntAddress,address,state);
			sendDevCmd(dat);
		}

		private void sendDevCmd(byte[] command)
		{
			if (CanLogCommunication)
			{
				OzLogger.Log(LogSource, LogLevel.Debug, "<-- " + CyneTraStrings.ToHexString(command));
			}
			OzPDU pdu = new OzPDU(command);
			// Outbound frames are logged with "<--" before the PDU is sent over the protocol
			// reached through DeviceManager.
			DeviceManager.Protocol.SendData(pdu);
		}



	}//EndClass
}//EndNamespace
