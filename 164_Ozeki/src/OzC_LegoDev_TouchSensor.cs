/*
 * Configures and reads a Lego touch sensor. In Touch mode a reading of 1 is reported as "on" and 0
 * as "off". In Bumps mode the count is reported as a number. Both go through the base read-reply
 * and change-filter path.
 */
using System;
using System.Runtime.Serialization;
using Ozeki.OZappModules;
using Ozeki;

namespace Ozeki
{
	[DataContract(Name = "OzConfigOfCLegoTouchSensor", Namespace = "Ozeki")]
	public class OzConfigOfCLegoTouchSensor : OzConfigOfCLegoSensor
	{
		[DataMember]
		[OzA_Form("TouchMode", Label = "Touch mode", Type = typeof(OzGPC_ComboBox_Enum<OzLegoTouchMode>), TabPage = "General", GroupBox = "Sensor mode", Popup = "When using Touch mode, you may detect whether the Touch Sensor is being pressed. Using Bumps mode you may get how many times the button have been pressed so far.")]
		public OzLegoTouchMode TouchMode { get; set; }

		/// <summary>
		/// Only a newly created config gets Touch as its default; a loaded config keeps its stored
		/// mode.
		/// </summary>
		protected override void InitLoadedOrCreated3(OzCreateAction createAction)
		{
			if(createAction == OzCreateAction.Created)
			{
				this.TouchMode = OzLegoTouchMode.Touch;
			}
		}
	}

	[OzA_NiceTypeName("Touch Sensor", ShortName = "Touch")]
	[OzA_Icon("EV3_TouchSensor_TypeIcon.svg", Mini16x16 = "EV3_TouchSensor.svg")]
	[OzA_FormHeader(DescriptionLabel = "Configure your touch sensor. Select a mode to detect sensor press or get the number of bumps.")]
	[OzA_Description("This is the touch sensor of the Lego brick. Using this sensor allows you to detect button presses or read the number of bumps the sensor have detected.")]
	[DataContract(Name = "OzC_LegoDev_TouchSensor", Namespace = "Ozeki")]
	public class OzC_LegoDev_TouchSensor : OzC_LegoSensor
	{
		public OzConfigOfCLegoTouchSensor ConfigOfTouchSensor
		{
			get { return this.ConfigOfCLegoSensor as OzConfigOfCLegoTouchSensor; }
		}

		protected override void CreateDefaultConfig()
		{
			this.Config = new OzConfigOfCLegoTouchSensor();
		}

		protected override void UpdateSensorMode()
		{
			this.Mode = (byte)this.ConfigOfTouchSensor.TouchMode;
		}

		public override string GetSensorMode()
		{
			return this.ConfigOfTouchSensor.TouchMode.ToString();
		}

		protected override bool OnDataReceived(byte[] bytes)
		{
			byte type;
			byte mode;
			float siValue;
			// A short or failed reply is dropped, as it holds no reading.
			if (!this.TryParseReceivedData(bytes, out type, out mode, out siValue))
			{
				return true;
			}

			// The truncated value drives the polling filter, so in Touch mode a press is compared
			// as a change from 0 to 1, not by its text.
			int val = (int)siValue;
			OzLegoTouchMode touchMode = (OzLegoTouchMode)mode;
			string message = string.Empty;

			switch(touchMode)
			{
				case OzLegoTouchMode.Touch:
					message = this.caseOfTouch(val);
					break;

				case OzLegoTouchMode.Bumps:
					message = val.ToString();
					break;

				// Any other mode leaves the message empty, and that empty text is still passed on.
				default: break;
			}

			string messageMode = touchMode.ToString();

			if(this.SendReadValue(message, bytes[0], messageMode))
			{
				return true;
			}

			this.handleMessagePollingResponse(val, message, messageMode);

			return true;
		}

		private string caseOfTouch(int value)
		{
			// Any value other than 0 or 1 becomes "unknown".
			return value == 1 ? "on" : (value == 0 ? "off" : "unknown");
		}
	}
}
