/*
 * Controls a Modbus relay device by writing action codes with function 0x06, using one register
 * per channel. In first refreshes ChannelCount from the configuration, then offers the text to the
 * help, system-message, multichannel switch, single switch and subscription handlers, returning
 * Error when none accepts it. Switch requests build a frame with the configured slave address and
 * send it through the device manager's protocol. Replies reach OnDataReceived and are forwarded to
 * the engine as hex text.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Ozeki.Core;


namespace Ozeki
{
	[OzA_NiceTypeName("Modbus relay device",ShortName="Relay")]
	[OzA_Icon("Relay_TypeIcon.svg")]
	[OzA_FormHeader(DescriptionLabel="Setup your Modbus relay.")]
	[DataContract(Namespace="Ozeki",Name="OzDeviceModbus_Relay")]
	[OzA_Description("The Modbus relay can be connected to a Modbus RS485 or Modbus TCP line. It can be used to switch devices on or off.")]
	public class OzDeviceModbus_Relay : OzC_ModbusDev,
	                                    IOzMH_SwitchControllerMultichannel, IOzMH_SwitchController
	{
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
		/// The channel becomes the low byte of the register address, and the action goes in the
		/// high data byte: isOpen true sends 1 and false sends 2. For example, slave 1, channel 2,
		/// true gives 01 06 00 02 01 00.
		/// </summary>
		public static byte[] getModifyChannelData(byte slaveID, byte channel, bool isOpen)
		{
			byte act = isOpen ? (byte)1 : (byte)2;
			return new byte[]{ slaveID, 0x06, 0x00, channel, act, 0x00 };
		}
		/// <summary>
		/// The toggle, latch, momentary and delay builders differ only in the action code, 3 to 6;
		/// the delay builder also carries its delay in the low data byte.
		/// </summary>
		public static byte[] getToggleChannelData(byte slaveID, byte channel)
		{
			return new byte[]{ slaveID, 0x06, 0x00, channel, 3, 0x00 };
		}
		public static byte[] getLatchChannelData(byte slaveID, byte channel)
		{
			return new byte[]{ slaveID, 0x06, 0x00, channel, 4, 0x00 };
		}
		public static byte[] getMomentalyChannelData(byte slaveID, byte channel)
		{
			return new byte[]{ slaveID, 0x06, 0x00, channel, 5, 0x00 };
		}
		public static byte[] getDelayChannelData(byte slaveID, byte channel, byte delay)
		{
			return new byte[]{ slaveID, 0x06, 0x00, channel, 6, delay };
		}


		/// <summary>
		/// Private view of the stored config as the relay type; the setter casts back to the base
		/// config type before storing.
		/// </summary>
		[OzA_Form("Config",TabPage="General")]
		OzConfigOfModbusRelay ConfigOfC
		{
			get
			{
				return (OzConfigOfModbusRelay) base.Config;
			}
			set
			{
				base.Config = (OzConf_C) value;
			}
		}
		protected override void CreateDefaultConfig()
		{
			Config = new OzConfigOfModbusRelay();
		}


		public byte ChannelCount{ get; private set; }
		public bool State{ get; set;}

		public override OzProcResult In(OzMessageDeliveryTask task)
		{
			// Refreshed on every message before any handler runs, so the handlers see the channel
			// count from the current configuration; the value is truncated to a byte.
			ChannelCount = (byte)ConfigOfC.IntChannelCount;
			string cmdText = task.Message.Text;
			if (OzMH_Help.In(this,cmdText, task.Message) == OzProcResult.Processed)
					return OzProcResult.Processed;
			if (OzMH_SystemMessages.In(this,cmdText, task.Message) == OzProcResult.Processed)
					return OzProcResult.Processed;
			if (OzMH_SwitchControllerMultichannel.In(this,cmdText, task.Message) == OzProcResult.Processed)
					return OzProcResult.Processed;
			if (OzMH_SwitchController.In(this,cmdText, task.Message) == OzProcResult.Processed)
					return OzProcResult.Processed;
			if (OzMH_SubscriptionHandler.In(this,task) == OzProcResult.Processed)
					return OzProcResult.Processed;

			return OzProcResult.Error;
		}
		public override string GetHelpMsg()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.AppendLine("****************************");
			sb.AppendLine("*  Multi channel relay");
			sb.AppendLine("****************************");
			sb.AppendLine(OzMH_SwitchControllerMultichannel.GetHelp());

			sb.AppendLine();
			sb.AppendLine("****************************");
			sb.AppendLine("*  Single channel relay");
			sb.AppendLine("****************************");
			sb.AppendLine(OzMH_SwitchController.GetHelp());

			sb.AppendLine();			
			sb.Append(OzMH_SubscriptionHandler.GetHelp());

			return "<PRE>" + sb.ToString() + "</PRE>";
		}



		//SwitchControllerMultichannel
		#region SwitchControllerMultichannel implementation
		public void SendSwitchOnOffMultichannel(byte channel, bool state, OzMessage msg)
		{
			SubscribeForResponse(msg);
			// Sent directly over DeviceManager.Protocol, without the outbound log line that
			// SendSwitchOnOff writes.
			OzPDU pdu = new OzPDU(getModifyChannelData((byte)ConfigOfC.IntAddress,channel,state));
			DeviceManager.Protocol.SendData(pdu);
		}
		public bool GetState(byte channel, OzMessage msg)
		{
			SubscribeForResponse(msg);
			return false;
		}


		#endregion

		#region SwitchController implementation
		public void SendSwitchOnOff (bool state, OzMessage msg)
		{
			if (CanLogCommunication)
			{
				OzLogger.Log(LogSource, LogLevel.Debug, "Set to " + (state?"ON":"OFF"));
			}

			// State records the requested value before the frame is sent; it is not a state read
			// back from the device.
			State = state;
			// The single-channel switch always drives channel 1.
			byte[] command = getModifyChannelData((byte)ConfigOfC.IntAddress,1,state);
			if (CanLogCommunication)
			{
				OzLogger.Log(LogSource, LogLevel.Debug, "<-- " + CyneTraStrings.ToHexString(command));
			}
			OzPDU pdu = new OzPDU(command);
			DeviceManager.Protocol.SendData(pdu);
		}
		#endregion

	}//EndClass
}//EndNamespace
