/*
 * Drives a Modbus digital counter by building raw request frames for its holding registers and
 * sending them through the device manager's protocol. Text commands reach In, which tries the
 * help, system-message, digital-counter, slave-ID, serial-port and subscription handlers in turn
 * and returns Error if none claims the text. Most public Read and Set methods subscribe the
 * requesting message, build a frame with the static helpers and the configured slave address, and
 * send it through sendDevCmd. Replies arrive in OnDataReceived and are forwarded to the engine as
 * hex text without being decoded.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Ozeki.Core;

namespace Ozeki
{
    [OzA_NiceTypeName("Modbus digital counter",ShortName="Digital counter")]
    [OzA_FormHeader(DescriptionLabel="Setup your modbus digital counter.")]
    [DataContract(Namespace="Ozeki",Name="OzDeviceModbus_DigitalCounter")]
	public class OzDeviceModbus_DigitalCounter : OzC_ModbusDev, 
		                                      IOzMH_Help, 
											  IOzMH_DigitalCounter,
											  IOzMH_SetSlaveID,
											  IOzMH_SerialPortParams
	{
		/// <summary>
		/// Incoming bytes are logged with an inbound arrow only when communication logging is on;
		/// they are then forwarded as hex, and the method always returns true whatever the bytes
		/// contain.
		/// </summary>
		protected override bool OnDataReceived(byte[] bytes )
		{
			if (CanLogCommunication)
			{
				OzLogger.Log(LogSource, LogLevel.Debug, "--> " + CyneTraStrings.ToHexString(bytes));
			}
			Out_ToEngine(CyneTraStrings.ToHexString(bytes));
			return true;
		}
		
		
		/// <summary>
		/// Frame layout shared by the builders below: slave ID, function code, then the register
		/// offset and a count or value, each as a big-endian 16-bit pair, with no CRC appended.
		/// Function 0x01 reads coils; for example slave 1, offset 0x0102, length 2 gives 01 01 01
		/// 02 00 02.
		/// </summary>
		public static byte[] ReadCoilStatus(byte slaveID, int offset, int length)
		{
			return new byte[]{ slaveID, 0x01, (byte)(offset >> 8), (byte)offset, (byte)(length >> 8),(byte)length };
		}
		
		/// <summary>
		/// Function 0x03 reads holding registers; only the low 16 bits of offset and length are
		/// used.
		/// </summary>
		public static byte[] ReadHoldingRegisters(byte slaveID, int offset, int length)
		{
			return new byte[]{ slaveID, 0x03, (byte)(offset >> 8), (byte)offset, (byte)(length >> 8),(byte)length };
		}
		
		/// <summary>
		/// Function 0x06 writes one holding register. The value is split into high then low byte,
		/// so 300 becomes 01 2C, and anything above 65535 loses its upper bits.
		/// </summary>
		public static byte[] WriteSingleHoldingRegisters(byte slaveID, int offset, int value)
		{
			return new byte[]{ slaveID, 0x06, (byte)(offset >> 8), (byte)offset, (byte)(value >> 8),(byte)value };
		}

		/// <summary>
		/// Same frame as above, but the caller supplies the two data bytes directly; the tag
		/// setters use it to pack two characters into one register.
		/// </summary>
		public static byte[] WriteSingleHoldingRegisters(byte slaveID,int offset, byte hiByte, byte loByte)
		{
			return new byte[]{ slaveID, 0x06, (byte)(offset >> 8), (byte)offset, hiByte, loByte};
		}
		
		/// <summary>
		/// Function 0x10 writes consecutive registers. The register count is the byte count rounded
		/// up to whole 16-bit registers, so 5 bytes give count 3 and byte count 5. The byte count
		/// is a single byte and wraps at 256 or more values.
		/// </summary>
		public static byte[] WriteMultipleHoldingRegisters(byte slaveID,int offset, byte[] values)
		{
			int lg = values.Length / 2;
			if(values.Length % 2 != 0)
			{
				lg++;
			}
			var cmd = new List<byte>();
			cmd.AddRange(new byte[]{ 
				slaveID, 
				0x10,   //Cmd: Write; length bytes follow
				(byte)(offset >> 8), (byte)offset,
				(byte)(lg >> 8), (byte)lg,
				(byte)values.Length
			});
			cmd.AddRange(values);
			return cmd.ToArray();
		}
		
		/// <summary>
		/// The getter cast assumes base.Config holds the counter's config type, which
		/// CreateDefaultConfig sets up.
		/// </summary>
		[OzA_Form("Config",TabPage="General")]
        public OzConfigOfModbusDigitalCounter Config
		{
			get
			{
				return (OzConfigOfModbusDigitalCounter) base.Config;
			}
			set
			{
				base.Config = value;
			}
		}
		protected override void CreateDefaultConfig()
		{
			Config = new OzConfigOfModbusDigitalCounter();
		}

		/// <summary>
		/// Each handler gets the raw text in turn, and the first that reports Processed ends the
		/// search.
		/// </summary>
		public override OzProcResult In(OzMessageDeliveryTask task)
		{
			string cmdText = task.Message.Text;

			if (OzMH_Help.In(this,cmdText, task.Message) == OzProcResult.Processed)
					return OzProcResult.Processed;
			if (OzMH_SystemMessages.In(this,cmdText, task.Message) == OzProcResult.Processed)
					return OzProcResult.Processed;
			if (OzMH_DigitalCounter.In(this,cmdText,task.Message) == OzProcResult.Processed)
					return OzProcResult.Processed;
			if (OzMH_SetSlaveID.In(this,cmdText,task.Message) == OzProcResult.Processed)
					return OzProcResult.Processed;
			if (OzMH_SerialPortParams.In(this,cmdText,task.Message) == OzProcResult.Processed)
					return OzProcResult.Processed;
			if (OzMH_SubscriptionHandler.In(this,task) == OzProcResult.Processed)
					return OzProcResult.Processed;


			return OzProcResult.Error;
		}
		public override string GetHelpMsg()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine("****************************");
            sb.AppendLine("*  Digital counter");
            sb.AppendLine("****************************");
			sb.AppendLine(OzMH_DigitalCounter.GetHelp());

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

			return "<PRE>" + sb.ToString() + "</PRE>";
		}




		public void ReadDiagnosticsTimerState(OzMessage msg)
		{
			SubscribeForResponse(msg);
			byte[] dat = ReadHoldingRegisters((byte)ConfigOfCModbusDev.IntAddress,6,1);
			sendDevCmd(dat);
		}
		public void ReadAllInputStates(OzMessage msg)
		{
			SubscribeForResponse(msg);
			byte[] dat = ReadHoldingRegisters((byte)ConfigOfCModbusDev.IntAddress,7,1);
			sendDevCmd(dat);
		}
		public void ReadInputState(OzMessage msg, int inputNumber)
		{
			SubscribeForResponse(msg);
			// inputNumber counts from 1, so input 3 reads register 8 + 3 - 1 = 10; no range check
			// is made, and 0 reads register 7.
			byte[] dat = ReadHoldingRegisters((byte)ConfigOfCModbusDev.IntAddress,8+inputNumber-1,1);
			sendDevCmd(dat);
		}
		public void ReadInputDebounce(OzMessage msg, int inputNumber)
		{
			SubscribeForResponse(msg);
			// Debounce registers start at 12 + inputNumber - 1, and SetInputDebounce writes the
			// same register.
			byte[] dat = ReadHoldingRegisters((byte)ConfigOfCModbusDev.IntAddress,12+inputNumber-1,1);
			sendDevCmd(dat);
		}
		public void SetInputDebounce(OzMessage msg, int inputNumber, int value)
		{
			SubscribeForResponse(msg);
			byte[] dat = WriteSingleHoldingRegisters((byte)ConfigOfCModbusDev.IntAddress,12+inputNumber-1,value);
			sendDevCmd(dat);
		}

		public void ReadInputConfig(OzMessage msg)
		{
			SubscribeForResponse(msg);
			byte[] dat = ReadHoldingRegisters((byte)ConfigOfCModbusDev.IntAddress,16,1);
			sendDevCmd(dat);
		}
		public void SetInputConfig(OzMessage msg, int value)
		{
			SubscribeForResponse(msg);
			byte[] dat = WriteSingleHoldingRegisters((byte)ConfigOfCModbusDev.IntAddress,16,value);
			sendDevCmd(dat);
		}
		public void ReadCountersMargin(OzMessage msg)
		{
			SubscribeForResponse(msg);
			byte[] dat = ReadHoldingRegisters((byte)ConfigOfCModbusDev.IntAddress,17,1);
			sendDevCmd(dat);
		}
		public void SetCountersMargin(OzMessage msg,int inputNumber, bool preset,bool inhibition, bool selection)
		{
			int intAddr = ConfigOfCModbusDev.IntAddress;
		}

		public void ReadInputCountsValue(OzMessage msg,int inputNumber)
		{
			SubscribeForResponse(msg);
			// Each count is two registers long, so input n starts at 18 + (n - 1) * 2; input 2
			// reads registers 20 and 21.
			byte[] dat = ReadHoldingRegisters((byte)ConfigOfCModbusDev.IntAddress,18+(inputNumber-1)*2,2);
			sendDevCmd(dat);
		}
		public void ReadInputCountsPresentValue(OzMessage msg,int inputNumber)
		{
			SubscribeForResponse(msg);
			// Same two-register stride starting at 26: input 1 reads 26 and 27, and input 4 reads
			// 32 and 33.
			byte[] dat = ReadHoldingRegisters((byte)ConfigOfCModbusDev.IntAddress,26+(inputNumber-1)*2,2);
			sendDevCmd(dat);
		}
		public void ReadDeviceTag(OzMessage msg)
        {
			SubscribeForResponse(msg);
			// The device tag spans five registers starting at 34, the same block SetDeviceTag
			// writes.
			byte[] dat = ReadHoldingRegisters((byte)ConfigOfCModbusDev.IntAddress,34,5);
			sendDevCmd(dat);
		}
		
		public void SetDeviceTag(OzMessage msg,char[] tag)
		{
			SubscribeForResponse(msg);
			byte slv = (byte)ConfigOfCModbusDev.IntAddress;
			int cmdOfs = 34;
			// Characters are packed two per register, the first in the high byte, and each pair is
			// sent as its own write; only the low byte of each char is kept. One subscription
			// above covers all these writes. For "ABCDE", register 34 gets AB and register 35 gets
			// CD.
			for(byte i = 0;i+1<tag.Length;i+=2)
			{
				byte[] cmd = WriteSingleHoldingRegisters(slv,cmdOfs++,(byte)tag[i],(byte)tag[i+1]);
				sendDevCmd(cmd);
			}
			if(tag.Length % 2 != 0)
			{
				// An odd final character goes into the high byte with a zero low byte, so "ABCDE"
				// ends with register 36 holding E and 0.
				byte[] cmd = WriteSingleHoldingRegisters(slv,cmdOfs,(byte)tag[tag.Length-1],0);
				sendDevCmd(cmd);
			}
		}
		public void ReadInputTag(OzMessage msg, int inputNumber)
		{
			SubscribeForResponse(msg);
			// Input tags are five registers each starting at 39, so input 2 uses registers 44 to
			// 48.
			byte[] dat = ReadHoldingRegisters((byte)ConfigOfCModbusDev.IntAddress,39+(inputNumber-1)*5,5);
			sendDevCmd(dat);
		}
		public void SetInputTag(OzMessage msg, int inputNumber, char[] tag)
		{
			byte slv = (byte)ConfigOfCModbusDev.IntAddress;
			int cmdOfs = 39+(inputNumber-1)*5;
			for(byte i = 0;i+1<tag.Length;i+=2)
			{
				byte[] cmd = WriteSingleHoldingRegisters(slv,cmdOfs++,(byte)tag[i],(byte)tag[i+1]);
				// The message is subscribed once per register write, before each frame is sent.
				SubscribeForResponse(msg);
				sendDevCmd(cmd);
			}
			if(tag.Length % 2 != 0)
			{
				byte[] cmd = WriteSingleHoldingRegisters(slv,cmdOfs,(byte)tag[tag.Length-1],0);
				SubscribeForResponse(msg);
				sendDevCmd(cmd);
			}
		}

		public void ReadCountedPulsesInLastIntervalForInput(OzMessage msg, int inputNumber)
		{
			SubscribeForResponse(msg);
			// Pulse counts for the last interval start at 63, and the maximum counts below start
			// at 71, both two registers per input; input 2 reads registers 65 and 66 here.
			byte[] dat = ReadHoldingRegisters((byte)ConfigOfCModbusDev.IntAddress,63+(inputNumber-1)*2,2);
			sendDevCmd(dat);
		}
		public void ReadMaximumCountedPulsesOnTimeIntervalForInput(OzMessage msg, int inputNumber)
		{
			SubscribeForResponse(msg);
			byte[] dat = ReadHoldingRegisters((byte)ConfigOfCModbusDev.IntAddress,71+(inputNumber-1)*2,2);
			sendDevCmd(dat);
		}
		
		public void ReadSeriesNumber(OzMessage msg)
		{
			SubscribeForResponse(msg);
			// The series number occupies two registers starting at offset 0.
			byte[] dat = ReadHoldingRegisters((byte)ConfigOfCModbusDev.IntAddress,0,2);
			sendDevCmd(dat);
		}
		public void ReadFirmwareVersion(OzMessage msg)
		{
			SubscribeForResponse(msg);
			byte[] dat = ReadHoldingRegisters((byte)ConfigOfCModbusDev.IntAddress,5,1);
			sendDevCmd(dat);
		}
		public void ReadDigiRailModel(OzMessage msg)
		{
			SubscribeForResponse(msg);
			byte[] dat = ReadHoldingRegisters((byte)ConfigOfCModbusDev.IntAddress,62,1);
			sendDevCmd(dat);
		}

		public void ReadSlaveID(OzMessage msg)
		{
			SubscribeForResponse(msg);
			byte[] dat = ReadHoldingRegisters((byte)ConfigOfCModbusDev.IntAddress,03,1);
			sendDevCmd(dat);
		}
		public void SetSlaveID(OzMessage msg,byte newSlaveID)
		{
			SubscribeForResponse(msg);
			// Writes the new ID into register 3 while the frame still addresses the device by the
			// configured ID; the configuration itself is not changed here.
			byte[] dat = WriteSingleHoldingRegisters((byte)ConfigOfCModbusDev.IntAddress,03,newSlaveID);
			sendDevCmd(dat);
		}

		public void ReadBaudRate(OzMessage msg)
		{
			SubscribeForResponse(msg);
			byte[] dat = ReadHoldingRegisters((byte)ConfigOfCModbusDev.IntAddress,02,1);
			sendDevCmd(dat);
		}
		public void SetBaudRate(OzMessage msg,int value)
		{
			SubscribeForResponse(msg);
			// Maps device codes to baud rates. The loop looks up the requested rate by value and
			// writes its code to register 2, so 9600 gives code 3 and the frame slave, 06, 00 02,
			// 00 03. A rate not in the table sends nothing.
			var baudratesByDeviceValue = new Dictionary<int, int>();
			baudratesByDeviceValue[0] = 1200;
			baudratesByDeviceValue[1] = 2400;
			baudratesByDeviceValue[2] = 4800;
			baudratesByDeviceValue[3] = 9600;
			baudratesByDeviceValue[4] = 19200;
			baudratesByDeviceValue[5] = 38400;
			baudratesByDeviceValue[6] = 57600;
			baudratesByDeviceValue[7] = 115200;

			foreach(var kvp in baudratesByDeviceValue)
			{
				if(kvp.Value == value)
				{
					byte[] dat = WriteSingleHoldingRegisters((byte)ConfigOfCModbusDev.IntAddress,02,kvp.Key);
					sendDevCmd(dat);
					break;
				}
			}
		}

		public void ReadParity(OzMessage msg)
		{
			SubscribeForResponse(msg);
			byte[] dat = ReadHoldingRegisters((byte)ConfigOfCModbusDev.IntAddress,04,1);
			sendDevCmd(dat);
		}
		public void SetParity(OzMessage msg,string value)
		{
			SubscribeForResponse(msg);
			// The same lookup for parity, by exact, case-sensitive name: "even" writes 2 to
			// register 4, while "Even" or any unknown name sends nothing.
			var paritiesByParityValue = new Dictionary<int, string>();
			paritiesByParityValue[0] = "none";
			paritiesByParityValue[1] = "odd";
			paritiesByParityValue[2] = "even";
			foreach(var kvp in paritiesByParityValue)
			{
				if(kvp.Value == value)
				{
					byte[] dat = WriteSingleHoldingRegisters((byte)ConfigOfCModbusDev.IntAddress,04,kvp.Key);
					sendDevCmd(dat);
					break;
				}
			}
		}
	
		/// <summary>
		/// Common send path for this device: logs the outgoing frame with an outbound arrow when
		/// communication logging is on, wraps it in a PDU and sends it over the protocol reached
		/// through DeviceManager.
		/// </summary>
		private void sendDevCmd(byte[] command)
		{
			if (CanLogCommunication)
			{
				OzLogger.Log(LogSource, LogLevel.Debug, "<-- " + CyneTraStrings.ToHexString(command));
			}
			OzPDU pdu = new OzPDU(command);
			DeviceManager.Protocol.SendData(pdu);
		}

	}//EndClass
}//EndNamespace
