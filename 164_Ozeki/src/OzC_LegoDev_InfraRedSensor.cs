/*
 * Configures and reads a Lego infrared sensor in Proximity, Beacon or Remote mode. Mode 1 (Beacon)
 * is handled separately throughout. It uses a 32-byte response size and its own raw request built
 * by seekBytes. Each reply is split into four channel readings, and every channel has its own
 * previous value for change filtering. In the other modes the base request, parsing and shared
 * filter state are used. Outgoing Beacon texts are reformatted with degree and centimetre units.
 */
using System;
using System.Runtime.Serialization;
using Ozeki.OZappModules;
using Ozeki;

namespace Ozeki
{
	[DataContract(Name = "OzConfigOfCLegoInfraRedSensor", Namespace = "Ozeki")]
	public class OzConfigOfCLegoInfraRedSensor : OzConfigOfCLegoSensor
	{
		[DataMember]
		[OzA_Form("IRMode", Label = "Infrared mode", Type = typeof(OzGPC_ComboBox_Enum<OzLegoInfraRedMode>), TabPage = "General", GroupBox = "Sensor mode", Popup = "Using Proximity mode allows you to measure the proximity of an object ahead of the sensor in percentage.\nWith Beacon mode, you may measure the beacon heading with the values in the range of -25 to 25 (negative value means left, positive means right). You should put the remote to Beacon mode for this operation.\nIn Remote mode, you can get the ID of the button pressed on the remote.")]
		public OzLegoInfraRedMode IRMode { get; set; }

		protected override void InitLoadedOrCreated3(OzCreateAction createAction)
		{
			if(createAction == OzCreateAction.Created)
			{
				this.IRMode = OzLegoInfraRedMode.Proximity;
			}
		}

	}

	[OzA_NiceTypeName("Infrared Sensor", ShortName = "Infra")]
	[OzA_Icon("EV3_Infrared_TypeIcon.svg", Mini16x16 = "EV3_Infrared.svg")]
	[OzA_FormHeader(DescriptionLabel = "Configure your Lego infrared sensor. Please select a sensor mode.")]
	[OzA_Description("This is the Infrared sensor of the Lego brick. It allows you to detect buttons pressed on a Lego Remote Infrared beacon, measure the beacon heading, or measure the object proximity.")]
	[DataContract(Name = "OzC_LegoDev_InfraRedSensor", Namespace = "Ozeki")]
	public class OzC_LegoDev_InfraRedSensor : OzC_LegoSensor
	{
		/// <summary>
		/// A distance equal to this marks a beacon channel with no reading, and that channel is
		/// skipped.
		/// </summary>
		private const int _invalidValue = Int32.MinValue;

		/// <summary>
		/// Last reading per beacon channel, kept apart so each channel is filtered on its own;
		/// Int32.MaxValue means no reading seen yet.
		/// </summary>
		private int _prevValue1;
		private int _prevValue2;
		private int _prevValue3;
		private int _prevValue4;

		/// <summary>
		/// The base init has already applied UpdateSensorMode and set ResponseSize to 11 before
		/// calling this, so the size chosen here is the one that stays.
		/// </summary>
		protected sealed override void PerformInitLoadedOrCreated3(OzCreateAction createAction)
		{
			if(this.Mode == 1) // Beacon mode
			{
				this.ResponseSize = 32;
			}
			else // Remote mode, Proximity
			{
				this.ResponseSize = 11;
			}

			// Resetting these markers makes the first reading of every channel after init go out
			// without filtering.
			this._prevValue1 = Int32.MaxValue;
			this._prevValue2 = Int32.MaxValue;
			this._prevValue3 = Int32.MaxValue;
			this._prevValue4 = Int32.MaxValue;

			this.PerformInitLoadedOrCreated4(createAction);
		}

		protected virtual void PerformInitLoadedOrCreated4(OzCreateAction createAction) { }


		public OzConfigOfCLegoInfraRedSensor ConfigOfIRSensor
		{
			get { return this.ConfigOfCLegoSensor as OzConfigOfCLegoInfraRedSensor; }
		}

		protected override void CreateDefaultConfig()
		{
			this.Config = new OzConfigOfCLegoInfraRedSensor();
		}

		protected override void UpdateSensorMode()
		{
			// Response size must follow the mode here too, because a config change reaches this
			// method without going through init again.
			OzLegoInfraRedMode irMode = this.ConfigOfIRSensor.IRMode;
			this.Mode = (byte) irMode;
			if(irMode == OzLegoInfraRedMode.Beacon)
			{
				this.ResponseSize = 32;
			}
			else // Remote mode, Proximity
			{
				this.ResponseSize = 11;
			}
		}

		public override string GetSensorMode()
		{
			return this.ConfigOfIRSensor.IRMode.ToString();
		}

		/// <summary>
		/// In Beacon mode "CH1 -5 20" is sent as "CH1 -5° 20 cm" while the LegoSensorValue tag
		/// keeps the raw text; text that does not split into exactly three parts is not sent at
		/// all. Unlike the base, an empty mode is not replaced by GetSensorMode.
		/// </summary>
		protected override void SendMessageWihtLegoSensorTags(string messageText, string mode)
		{
			string message = messageText;

			if(mode.Contains("Beacon"))
			{
				string[] values = messageText.Split();
				if(values.Length != 3)
					return;

				message = $"{values[0]} {values[1]}° {values[2]} cm";
			}

			OzMessage msg = new OzMessage(this.ID, this.ID, "", "", message);
			msg.Tags.AddTag("LegoSensor", "");
			msg.Tags.AddTag("LegoSensorMode", mode);
			msg.Tags.AddTag("LegoSensorValue", messageText);
			this.Msg.Out(msg);
		}

		protected override bool OnDataReceived(byte[] bytes)
		{
			if(this.Mode == 1) // Beacon mode
			{
				string mode = "Beacon";
				// Each channel takes eight bytes, with heading at 3 + 8i and distance at 7 + 8i,
				// so CH2 reads offsets 11 and 15.
				for(int i = 0; i < 4; i++)
				{
					int heading = BitConverter.ToInt32(bytes, 3 + i * 8);
					int dist = BitConverter.ToInt32(bytes, 7 + i * 8);
					string message = $"CH{i + 1} {heading} {dist}";

					// The mode tag names the channel, for example "BeaconCH2".
					string channel = mode + "CH" + (i + 1);

					if(_invalidValue != dist)
					{
						// For a read reply this returns after the first channel that has a
						// distance, so later channels in that reply are not reported.
						if(this.SendReadValue(message, bytes[0], channel))
						{
							return true;
						}

						// Heading and distance are folded into one number for the filter: heading
						// -5 and distance 20 give 95 + 20 = 115.
						int siValue = Math.Abs(heading + 100) + Math.Abs(dist);
						this.handleMessagePollingResponse(siValue, message, channel);
					}
				}
			}
			else
			{
				byte type;
				byte containedMode;
				float siValue;
				bool parsed = this.TryParseReceivedData(bytes, out type, out containedMode, out siValue);
				// A float parsed from a short or failed reply is 0, not NaN, so the parse result is
				// checked as well.
				if(!parsed || float.IsNaN(siValue))
				{
					return true;
				}

				int val = (int)siValue;
				OzLegoInfraRedMode irMode = (OzLegoInfraRedMode)containedMode;

				string mode = irMode.ToString();

				if(this.SendReadValue(val.ToString(), bytes[0], mode))
				{
					return true;
				}

				this.handleMessagePollingResponse(val, val.ToString(), mode);
			}

			return true;
		}

		protected override void handleMessagePollingResponse(float siValue, string msg, string mode)
		{
			int len = msg.Length;
			// Beacon texts start with their channel name and select that channel's stored value.
			// Proximity and Remote texts are plain numbers and fall to the base filter with its
			// shared state.
			switch(msg.Substring(0, Math.Min(3, len)))
			{
				case "CH1":
					this.MessagePolling(ref this._prevValue1, siValue, msg, mode);
					break;

				case "CH2":
					this.MessagePolling(ref this._prevValue2, siValue, msg, mode);
					break;

				case "CH3":
					this.MessagePolling(ref this._prevValue3, siValue, msg, mode);
					break;

				case "CH4":
					this.MessagePolling(ref this._prevValue4, siValue, msg, mode);
					break;

				default:
					base.handleMessagePollingResponse(siValue, msg, mode);
					break;
			}
		}

		/// <summary>
		/// Follows the same steps as the base filter, but the previous value is the per-channel
		/// field passed by reference and is compared as a truncated integer.
		/// </summary>
		private void MessagePolling(ref int preValue, float siValue, string msg, string mode)
		{
			int val = (int)siValue;
			if(preValue == Int32.MaxValue)
			{
				preValue = val;
				this._previousMsg = msg;
				this.SendMessageWihtLegoSensorTags(msg, mode);
				return;
			}

			if(!this.MessageOnEveryRead && preValue == val)
			{
				return;
			}

			if(!this.messageOnEveryPoll(msg, mode) && !this.messageIfAbove(preValue, val, msg, mode) && !this.messageIfBelow(preValue, val, msg, mode))
			{
				this.messageIfSignificantChange(preValue, val, msg, mode);
			}

			preValue = val;
			this._previousMsg = msg;
		}

		public override byte[] GetSensorData(byte index = 0)
		{
			byte mode = this.Mode;
			byte port = (byte)this.ConfigOfCLegoSensor.Port;
			if(mode == 1) // Beacon mode
			{
				return this.seekBytes(port, mode, index);
			}

			return base.GetSensorData(index);
		}

		/// <summary>
		/// The eight trailing indexes step by four from index, so index 0 gives 0, 4, 8, …, 28.
		/// </summary>
		private byte[] seekBytes(byte port, byte mode, byte index)
		{
			byte[][] bytes = new byte[13][];
			bytes[0] = OzProtocolLego.getPackedOutputHexString(0, 0);
			bytes[1] = OzProtocolLego.getPackedOutputHexString(port, 0);
			bytes[2] = OzProtocolLego.getPackedOutputHexString(33, 1);
			bytes[3] = OzProtocolLego.getPackedOutputHexString(mode, 0);
			bytes[4] = OzProtocolLego.getPackedOutputHexString(8, 0);

			for(byte i = 0; i < 8; i++)
			{
				byte temp_i = (byte)(index + 4 * i);
				bytes[5+i] = OzProtocolLego.getPackedOutputHexString(temp_i);
			}

			byte[] seekBytes = CyneTraStrings.ConcatByteArrays(bytes);

			return CyneTraStrings.ConcatByteArrays(OzProtocolLego.INPUTDEVICE_READYRAW, seekBytes);
		}

		/// <summary>
		/// In Beacon mode the public GetSensorData returns the request without a prefix, while this
		/// overload prepends DIRECT_COMMAND_REPLY_PREFIX4.
		/// </summary>
		protected override byte[] GetSensorData(byte port, byte index)
		{
			byte mode = this.Mode;
			if(mode == 1) // Beacon mode
			{
				byte[] seekBytes = this.seekBytes(port, mode, index);
				return CyneTraStrings.ConcatByteArrays(OzProtocolLego.DIRECT_COMMAND_REPLY_PREFIX4, seekBytes);
			}

			return base.GetSensorData(port, index);
		}
	}
}
