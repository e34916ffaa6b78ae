/*
 * Controls the status LED of a Lego brick through text commands. A recognised colour word is
 * mapped to a colour enum, and that enum's byte is sent in a UIWRITE LED direct command. Other
 * text is passed on to the help handler, then the system-message handler, then the base class.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using Ozeki.OZappModules;
using Ozeki;

namespace Ozeki
{
	[OzA_NiceTypeName("LED")]
	[OzA_Icon("EV3_LED_TypeIcon.svg", Mini16x16 = "EV3_LED.svg")]
	[OzA_FormHeader(DescriptionLabel = "Configure your Lego LED.")]
	[OzA_Description("This is the LED of the Lego brick.")]
	[DataContract(Name = "OzC_LegoDev_LED", Namespace = "Ozeki")]
	public class OzC_LegoDev_LED : OzC_LegoDev, IOzLegoLED, IOzMH_Help, IOzMH
	{
		/// <summary>
		/// The enum value itself is the single colour byte appended after the UIWRITE and LED
		/// opcodes. No tags are passed with this command.
		/// </summary>
		private void setLEDColor(OzLegoDevLEDColor color)
		{
			byte[] clr = new byte[] { (byte)color };

			OzLogger.Log(this.LogSource, LogLevel.Debug, "Setting LED to " + OzA_NiceTypeName.Get(color));

			byte[] data = CyneTraStrings.ConcatByteArrays(
				OzProtocolLego.DIRECT_COMMAND_REPLY_PREFIX1,
				OzProtocolLego.UIWRITE,
				OzProtocolLego.LED,
				clr);
			this.SendLegoData(data, null);
		}

		/// <summary>
		/// Colour words are tried first, so a colour word is never seen by the help or system
		/// handlers.
		/// </summary>
		public override OzProcResult In(OzMessageDeliveryTask task)
		{
			string messageText = task.Message.Text.ToLowerInvariant().Trim();

			if(this.handleColorMessage(messageText) == OzProcResult.Processed)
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

		/// <summary>
		/// Only exact words match, after In has lowercased and trimmed the text: " Red " sets red,
		/// but "red led" is ignored and moves on to the next handler.
		/// </summary>
		private OzProcResult handleColorMessage(string message)
		{
			switch(message)
			{
				case "off":
					this.setLEDColor(OzLegoDevLEDColor.Off);
					break;

				case "green":
					this.setLEDColor(OzLegoDevLEDColor.Green);
					break;

				case "red":
					this.setLEDColor(OzLegoDevLEDColor.Red);
					break;

				case "orange":
					this.setLEDColor(OzLegoDevLEDColor.Orange);
					break;

				case "greenflash":
					this.setLEDColor(OzLegoDevLEDColor.GreenFlash);
					break;

				case "redflash":
					this.setLEDColor(OzLegoDevLEDColor.RedFlash);
					break;

				case "orangeflash":
					this.setLEDColor(OzLegoDevLEDColor.OrangeFlash);
					break;

				case "greenpulse":
					this.setLEDColor(OzLegoDevLEDColor.GreenPulse);
					break;

				case "redpulse":
					this.setLEDColor(OzLegoDevLEDColor.RedPulse);
					break;

				case "orangepulse":
					this.setLEDColor(OzLegoDevLEDColor.OrangePulse);
					break;

				default:
					return OzProcResult.Ignored;
			}

			return OzProcResult.Processed;
		}

		/// <summary>
		/// Adds to the base help text; this word list has to stay in step with the cases in
		/// handleColorMessage.
		/// </summary>
		public override string GetHelpMsg()
		{
			StringBuilder msg = new StringBuilder(base.GetHelpMsg());

			msg.AppendLine("***************************************");
			msg.AppendLine("   Lego brick LED");
			msg.AppendLine("***************************************");
			msg.AppendLine("off - turn off the LED");
			msg.AppendLine("green - set LED color to green");
			msg.AppendLine("red - set LED color to red");
			msg.AppendLine("orange - set LED color to orange");
			msg.AppendLine("greenflash - set color to green and flash LED");
			msg.AppendLine("redflash - set color to red and flash LED");
			msg.AppendLine("orangeflash - set color to orange and flash LED");
			msg.AppendLine("greenpulse - set color to green and pulse LED");
			msg.AppendLine("redpulse - set color to red and pulse LED");
			msg.AppendLine("orangepulse - set color to orange and pulse LED");

			return msg.ToString();
		}
	}
}
