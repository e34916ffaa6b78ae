/*
 * Base class for Lego brick sensors. It builds read requests from the configured port and the Mode
 * byte, and handles the "read" command. Replies are parsed and filtered before they become tagged
 * messages. Setup order matters: init resets the filter state, applies the subclass mode, sets a
 * default response size of 11, and then calls the subclass hook. A config change applies the mode
 * again. Each parsed reading is sent directly if it answers a read command. Otherwise it is sent
 * on the first reading, and after that only when one of the configured rules fires.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using Ozeki.OZappModules;
using Ozeki;

namespace Ozeki
{
   [DataContract(Name = "OzC_LegoSensor", Namespace = "Ozeki")]
   public class OzC_LegoSensor : OzC_LegoDev, IOzLegoSensor, IOzMH_Help, IOzMH
   {
		/// <summary>
		/// Sensor mode byte placed into every request; subclasses set it from their config enum in
		/// UpdateSensorMode.
		/// </summary>
		protected byte Mode;
		/// <summary>
		/// float.MaxValue marks that no reading has arrived yet, so the next one is always sent.
		/// </summary>
		private float _previousSIValue;
		protected string _previousMsg;

		public override string Address
		{
			get
			{
				// The port enum's numeric value, shown as text, serves as the device address.
				int port = (byte)this.ConfigOfCLegoSensor.Port;
				return port.ToString();
			}
		}

		[OzA_Details_ControlTable("BrickPort", Label = "Brick port", Section = "Connection", Order = 9999)]
		public virtual string BrickPort
		{
			get
			{
				return OzA_NiceTypeName.Get(this.ConfigOfCLegoSensor.Port);
			}
		}

		public virtual string GetSensorMode()
		{
			return string.Empty;
		}

		/// <summary>
		/// When true, an unchanged reading is not skipped and still goes through the rules below.
		/// </summary>
		public virtual bool MessageOnEveryRead
		{
			get { return false; }
		}

		public byte ResponseSize { get; protected set; }

		public OzC_LegoSensor() { }

		/// <summary>
		/// UpdateSensorMode runs before ResponseSize is set to 11, so a subclass needing another
		/// size must set it in PerformInitLoadedOrCreated3, which runs last.
		/// </summary>
		protected sealed override void PerformInitLoadedOrCreated2(OzCreateAction createAction)
		{
			this._previousSIValue = float.MaxValue;

			this.UpdateSensorMode();

			this.ResponseSize = 11;

			this.PerformInitLoadedOrCreated3(createAction);
		}

		protected virtual void PerformInitLoadedOrCreated3(OzCreateAction createAction) {}

		[OzA_Form("Config", TabPage = "General")]
		public OzConfigOfCLegoSensor ConfigOfCLegoSensor
		{
			get { return (OzConfigOfCLegoSensor)this.Config; }
			set { this.Config = value; }
		}

		/// <summary>
		/// Applies the new mode right after the base has taken the updated config, so the next
		/// request uses it.
		/// </summary>
		protected override void ConfigUpdated(OzConf_C conf)
		{
			base.ConfigUpdated(conf);
			this.UpdateSensorMode();
		}

		protected virtual void UpdateSensorMode() {}

		protected override void CreateDefaultConfig()
		{
			this.Config = new OzConfigOfCLegoSensor();
		}

		/// <summary>
		/// Sensor commands are tried before help and system messages.
		/// </summary>
		public override OzProcResult In(OzMessageDeliveryTask task)
		{
			string messageText = task.Message.Text.ToLowerInvariant().Trim();

			if(this.handleSensorMessage(task.Message) == OzProcResult.Processed)
			{
				return OzProcResult.Processed;
			}

			if(OzMH_Help.In(this, messageText, task.Message) == OzProcResult.Processed)
			{
				return OzProcResult.Processed;
			}

			if(OzMH_SystemMessages.In(this, messageText, task.Message) == OzProcResult.Processed)
			{
				return OzProcResult.Processed;
			}

			return base.In(task);
		}

		protected virtual void SendMessageWihtLegoSensorTags(string messageText, string mode)
		{
			// An empty mode tag falls back to the configured mode name, as happens for the generic
			// "SI value" text.
			if(String.IsNullOrEmpty(mode))
			{
				mode = this.GetSensorMode();
			}

			OzMessage msg = new OzMessage(this.ID, this.ID, "", "", messageText);
			msg.Tags.AddTag("LegoSensor", "");
			msg.Tags.AddTag("LegoSensorMode", mode);
			msg.Tags.AddTag("LegoSensorValue", messageText);
			this.Msg.Out(msg);
		}

		protected OzProcResult handleSensorMessage(OzMessage message)
		{
			string msg = message.Text.ToLowerInvariant().Trim();
			// Only the exact word "read" triggers a request, and only once a config exists.
			if(msg == "read" && this.ConfigOfCLegoSensor != null)
			{
				byte port = (byte)this.ConfigOfCLegoSensor.Port;
				byte[] data = this.GetSensorData(port, 0);
				// The 153 in the tags matches what IsMySensorData accepts, so this request's reply
				// is sent straight out by SendReadValue.
				byte[] tags = new byte[] { 153, port };
				this.SendLegoData(data, tags);
				return OzProcResult.Processed;
			}

			return OzProcResult.Ignored;
		}

		protected bool messageOnEveryPoll(string msg, string mode)
		{
			if(this.ConfigOfCLegoSensor.MessageOnEveryPoll)
			{
				this.SendMessageWihtLegoSensorTags(msg, mode);
				return true;
			}

			return false;
		}

		protected bool messageIfAbove(float previousSIValue, float value, string msg, string mode)
		{
			// Fires only on an upward crossing: with a threshold of 50, going from 40 to 60 sends,
			// but going from 55 to 60 does not.
			if(this.ConfigOfCLegoSensor.MessageIfAbove && value > this.ConfigOfCLegoSensor.AboveThreshold && previousSIValue <= this.ConfigOfCLegoSensor.AboveThreshold)
			{
				OzLogger.Log(this.M.LogSource, LogLevel.Debug, "Value is above threshold: '" + value + "'");
				this.SendMessageWihtLegoSensorTags(msg, mode);
				return true;
			}

			return false;
		}

		protected bool messageIfBelow(float previousSIValue, float value, string msg, string mode)
		{
			// Mirrors messageIfAbove for a downward crossing: with a threshold of 20, going from
			// 30 to 10 sends, but going from 15 to 10 does not.
			if(this.ConfigOfCLegoSensor.MessageIfBelow && value < this.ConfigOfCLegoSensor.BelowThreshold && previousSIValue >= this.ConfigOfCLegoSensor.BelowThreshold)
			{
				OzLogger.Log(this.M.LogSource, LogLevel.Debug, "Value is below threshold: '" + value + "'");
				this.SendMessageWihtLegoSensorTags(msg, mode);
				return true;
			}

			return false;
		}

		protected bool messageIfSignificantChange(float previousSIValue, float value, string msg, string mode)
		{
			if(this.ConfigOfCLegoSensor.MessageIfSignificantChange)
			{
				// Either direction counts, and the bound itself is included: with a threshold of 5
				// and a previous value of 20, a reading of 25 or 15 sends but 24 does not.
				if(value <= previousSIValue - this.ConfigOfCLegoSensor.SignificantChangeThreshold || value >= previousSIValue + this.ConfigOfCLegoSensor.SignificantChangeThreshold)
				{
					OzLogger.Log(this.M.LogSource, LogLevel.Debug, "Value has significantly changed. Previous reading:" + previousSIValue + ". Current reading:" + value + ". Threshold: '" + this.ConfigOfCLegoSensor.SignificantChangeThreshold + "'");
					this.SendMessageWihtLegoSensorTags(msg, mode);
					return true;
				}
			}

			return false;
		}

        public override string GetHelpMsg()
        {
            StringBuilder msg = new StringBuilder(base.GetHelpMsg());

            msg.AppendLine("*************************************");
            msg.Append("   Lego ").AppendLine(OzA_NiceTypeName.Get(this.GetType()).Name);
            msg.AppendLine("*************************************");
            msg.AppendLine("read - read sensor value");

            return msg.ToString();
        }

		/// <summary>
		/// Every exception is logged and true is still returned.
		/// </summary>
		protected override bool OnDataReceived(byte[] bytes)
		{
			try
			{
				byte type;
				byte mode;
				float siValue;
				// A short or failed reply is dropped, as it holds no reading.
				if (!this.TryParseReceivedData(bytes, out type, out mode, out siValue))
				{
					return true;
				}
				string messageText = string.Format("SI value: {0}", siValue);
				this.handleMessagePollingResponse(siValue, messageText, string.Empty);
			}
			catch(Exception ex)
			{
				OzLoggerAdvanced.LogException(this.LogSource, ex, "An error occured ");
			}

			return true;
		}

		protected virtual bool IsMySensorData(byte prefix)
		{
			return prefix == 153;
		}

		/// <summary>
		/// Returns false without sending when the first byte is not the read prefix, leaving the
		/// caller to run the change filters.
		/// </summary>
		protected bool SendReadValue(string message, byte prefix, string mode)
		{
			if(!this.IsMySensorData(prefix))
			{
				return false;
			}

			this.SendMessageWihtLegoSensorTags(message, mode);
			return true;
		}

		protected virtual void handleMessagePollingResponse(float siValue, string msg, string mode)
		{
			// The first reading after init is always sent and becomes the baseline for the rules
			// below.
			if(this._previousSIValue == float.MaxValue) // Send message on first data period
			{
				this._previousSIValue = siValue;
				this._previousMsg = msg;
				this.SendMessageWihtLegoSensorTags(msg, mode);
				return;
			}

			if(!this.MessageOnEveryRead && this._previousSIValue == siValue)
			{
				return;
			}

			// The rules are tried in order and stop at the first that sends, so at most one
			// message goes out. Significant change is checked only when none of the others fired.
			// The stored value is updated either way.
			if(!this.messageOnEveryPoll(msg, mode) && !this.messageIfAbove(this._previousSIValue, siValue, msg, mode) && !this.messageIfBelow(this._previousSIValue, siValue, msg, mode))
			{
				this.messageIfSignificantChange(this._previousSIValue, siValue, msg, mode);
			}

			this._previousSIValue = siValue;
			this._previousMsg = msg;
		}

		protected bool TryParseReceivedData(byte[] bytes, out byte type, out byte mode, out float siValue)
		{
			// Outputs are zeroed first, so a failed parse leaves type, mode and value at 0.
			type = 0;
			mode = 0;
			siValue = 0;

			try
			{
				// Replies under 13 bytes are rejected. A null array throws, which the catch turns
				// into false.
				if(bytes.Length < 13)
				{
					return false;
				}

				type = bytes[3];
				mode = bytes[4];
				siValue = BitConverter.ToSingle(bytes, 5);
				return true;
			}
			catch { return false; }
		}

		public virtual byte[] GetSensorData(byte index = 0)
		{
			byte mode = this.Mode;
			byte port = (byte)this.ConfigOfCLegoSensor.Port;
			return CyneTraStrings.ConcatByteArrays(this.getTypeMode(port, index), this.readySI(port, mode, index), this.readyRaw(port, mode, index), this.readyPercent(port, mode, index));
		}

		/// <summary>
		/// Same request as the public GetSensorData, with DIRECT_COMMAND_REPLY_PREFIX3 in front so
		/// it can be sent as a command.
		/// </summary>
		protected virtual byte[] GetSensorData(byte port, byte index)
		{
			byte mode = this.Mode;
			return CyneTraStrings.ConcatByteArrays(OzProtocolLego.DIRECT_COMMAND_REPLY_PREFIX3, this.getTypeMode(port, index), this.readySI(port, mode, index), this.readyRaw(port, mode, index), this.readyPercent(port, mode, index));
		}

		/// <summary>
		/// Request sections take indexes at fixed offsets from index: with index 0, type and mode
		/// use 0 and 1, SI uses 2, raw uses 6 and percent uses 10.
		/// </summary>
		protected byte[] getTypeMode(byte port, byte index = 0)
		{
			byte[] layer = OzProtocolLego.getPackedOutputHexString(0, 1);
			byte[] p = OzProtocolLego.getPackedOutputHexString(port, 1);
			byte[] ind1 = OzProtocolLego.getPackedOutputHexString(index);
			byte[] ind2 = OzProtocolLego.getPackedOutputHexString((byte)(index + 1));

			return CyneTraStrings.ConcatByteArrays(OzProtocolLego.INPUTDEVICE_TYPEMODE, layer, p, ind1, ind2);
		}

		protected byte[] readySI(byte port, byte mode, byte index = 0)
		{
			byte[] param_bytes = param(port, mode, (byte)(index + 2));
			return CyneTraStrings.ConcatByteArrays(OzProtocolLego.INPUTDEVICE_READYSI, param_bytes);
		}

		protected byte[] readyRaw(byte port, byte mode, byte index = 0)
		{
			byte[] param_bytes = param(port, mode, (byte)(index + 6));
			return CyneTraStrings.ConcatByteArrays(OzProtocolLego.INPUTDEVICE_READYRAW, param_bytes);
		}

		protected byte[] readyPercent(byte port, byte mode, byte index = 0)
		{
			byte[] param_bytes = param(port, mode, (byte)(index + 10));
			return CyneTraStrings.ConcatByteArrays(OzProtocolLego.INPUTDEVICE_READYPCT, param_bytes);
		}

		private byte[] param(byte port, byte mode, byte index)
		{
			byte[] layer = OzProtocolLego.getPackedOutputHexString(0, 1);
			byte[] p = OzProtocolLego.getPackedOutputHexString(port, 1);
			byte[] type = OzProtocolLego.getPackedOutputHexString(0, 1);
			byte[] m = OzProtocolLego.getPackedOutputHexString(mode, 1);
			byte[] count = OzProtocolLego.getPackedOutputHexString(1, 1);
			byte[] ind = OzProtocolLego.getPackedOutputHexString(index);
			return CyneTraStrings.ConcatByteArrays(layer, p, type, m, count, ind);
		}
	}
}
