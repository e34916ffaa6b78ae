/*
 * Configures and drives a gyro sensor on a Lego brick. OzConfigOfCLegoGyroSensor stores the chosen
 * mode, and OzC_LegoDev_GyroSensor turns that mode into the Mode byte used by the base sensor's
 * read requests. Incoming text is checked first for a reset word, which builds and sends a
 * calibrate request. Anything else goes to the base handlers. Replies are parsed by the base,
 * turned into whole-number text, and then either answered directly as a read reply or passed
 * through the base change filters.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using Ozeki.OZappModules;
using Ozeki;

namespace Ozeki
{
   [DataContract(Name = "OzConfigOfCLegoGyroSensor", Namespace = "Ozeki")]
   public class OzConfigOfCLegoGyroSensor : OzConfigOfCLegoSensor
   {
		[DataMember]
		[OzA_Form("GyroSensorMode", Label = "Gyroscope mode", Type = typeof(OzGPC_ComboBox_Enum<OzLegoGyroSensorMode>), TabPage = "General", GroupBox = "Sensor mode", Description = "Select the sensor mode you wish to use.", Popup = "In Movement Rate mode if you rotate the Gyro Sensor in the direction of the arrows on the case of the sensor, it can detect the rate of rotation in degrees per second.<br>When Angle mode is set, you may get the rotation of the robot in degrees.")]
		public OzLegoGyroSensorMode GyroSensorMode { get; set; }

		/// <summary>
		/// Only a newly created config gets Angle as its default; a loaded config keeps its stored
		/// mode.
		/// </summary>
		protected override void InitLoadedOrCreated3(OzCreateAction createAction)
		{
			if(createAction == OzCreateAction.Created)
			{
				this.GyroSensorMode = OzLegoGyroSensorMode.Angle;
			}
		}
   }

   [OzA_NiceTypeName("Gyro Sensor", ShortName = "Gyro")]
   [OzA_Icon("EV3_GyroSensor_TypeIcon.svg", Mini16x16 = "EV3_GyroSensor.svg")]
   [OzA_FormHeader(DescriptionLabel = "Configure your gyro sensor. Please select a mode you wish to use for your sensor.")]
   [OzA_Description("This is the gyro sensor of the Lego brick. Using the gyro sensor you may measure the rate of rotation in degrees per second, or get the rotation angle in degrees of your EV3 robot.")]
   [DataContract(Name = "OzC_LegoDev_GyroSensor", Namespace = "Ozeki")]
   public class OzC_LegoDev_GyroSensor : OzC_LegoSensor
   {
		/// <summary>
		/// Each pattern is anchored at both ends, so only the whole trimmed message matches:
		/// "calibrate" does, but "calibrate now" does not and falls through to the base handlers.
		/// </summary>
		public static string[] resetPatterns = new[] { "^reset$", "^recalibrate$", "^calibrate$" };
		private const byte MODE_CALIBRATE = 4;

		public OzConfigOfCLegoGyroSensor ConfigOfGyroSensor
		{
			get { return this.ConfigOfCLegoSensor as OzConfigOfCLegoGyroSensor; }
		}

		protected override void CreateDefaultConfig()
		{
			this.Config = new OzConfigOfCLegoGyroSensor();
		}

		/// <summary>
		/// The enum's numeric value is the mode byte written into read requests built from Mode.
		/// </summary>
		protected override void UpdateSensorMode()
		{
			this.Mode = (byte)this.ConfigOfGyroSensor.GyroSensorMode;
		}

		public override string GetSensorMode()
		{
			return this.ConfigOfGyroSensor.GyroSensorMode.ToString();
		}

		public override OzProcResult In(OzMessageDeliveryTask task)
		{
			string messageText = task.Message.Text.ToLowerInvariant().Trim();

			// Reset words are checked before the base handlers run, so a matched word never
			// reaches them.
			if (this.handleRecalibrate(messageText) == OzProcResult.Processed)
			{
				return OzProcResult.Processed;
			}

			return base.In(task);
		}

		private OzProcResult handleRecalibrate(string message)
		{
			foreach (var pattern in resetPatterns)
			{
				var m = Regex.Match(message, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
				if (m.Success)
				{
					this.RecalibrateSensor();
					return OzProcResult.Processed;
				}
			}

			return OzProcResult.Ignored;
		}

		public override string GetHelpMsg()
		{
			StringBuilder msg = new StringBuilder(base.GetHelpMsg());

			msg.AppendLine("calibrate - recalibrate your gyro sensor angle");

			return msg.ToString();
		}

		protected override bool OnDataReceived(byte[] bytes)
		{
			byte type;
			byte mode;
			float siValue;
			if (!this.TryParseReceivedData(bytes, out type, out mode, out siValue))
			{
				return true;
			}

			OzLegoGyroSensorMode gyroMode = (OzLegoGyroSensorMode)mode;

			string messageMode = gyroMode.ToString();

			// The text shows the reading truncated to a whole number, while the polling filter
			// below still compares the unrounded float.
			var siValueString = $"{(int)siValue}";
			// A reply whose first byte passes IsMySensorData is sent straight out and skips the
			// change filters.
			if (this.SendReadValue(siValueString, bytes[0], messageMode))
			{
				return true;
			}

			this.handleMessagePollingResponse(siValue, siValueString, messageMode);

			return true;
		}

		private void RecalibrateSensor()
		{
			byte port = (byte)this.ConfigOfGyroSensor.Port;
			// Mode holds the calibrate value only while the request bytes are built and is then
			// restored, so later reads use the configured mode again.
			byte temp_oldMode = this.Mode;
			this.Mode = MODE_CALIBRATE;
			var data = CyneTraStrings.ConcatByteArrays(OzProtocolLego.DIRECT_COMMAND_REPLY_PREFIX1, this.getTypeMode(port), this.readySI(port, this.Mode), this.readyRaw(port, this.Mode), this.readyPercent(port, this.Mode));
			this.Mode = temp_oldMode;
			// These are the same tag bytes that the base read command sends.
			byte[] tags = new byte[] { 153, port };
			this.SendLegoData(data, tags);
		}

   }
}
