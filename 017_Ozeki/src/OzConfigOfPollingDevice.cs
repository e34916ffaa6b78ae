/*
 * Holds the serializable polling and message settings for a serial device. Each DataMember
 * property is saved with the configuration. Its OzA_Form attribute places it in a group box on the
 * General or Message tab of the generated form. On the Message tab, Order values from 50 to 75 put
 * each limit checkbox just ahead of its number field. The constructor sets every default,
 * including the inherited outgoing address, so a new instance starts with polling off and per-poll
 * messages on.
 */
namespace Ozeki
{
	using System;
	using System.Runtime.Serialization;

	[OzA_NiceTypeName("Polling configuration")]
	[DataContract( Name = "OzConfigOfPollingDevice", Namespace = "Ozeki" )]
	public class OzConfigOfPollingDevice : OzConf_DeviceSerial
	{
		/// <summary>
		/// Has no Order value and is the only setting on the General tab besides the interval,
		/// sharing the "Periodic read" group box with it.
		/// </summary>
		[DataMember]
		[OzA_Form( "EnablePolling", Type = typeof( OzGPC_CheckBox ), Description = "Enable periodic data acquisition to read you sensor data in a loop, automatically after a time interval passes.", Popup = "If you enable this option, your sensor will be queried periodically. Each readings will be forwarded to the system as a message.", After = "Read data periodically", LabelPosition = OzA.LabelPosition.None, GroupBox = "Periodic read", TabPage = "General" )]
		public bool EnablePolling { get; set; }
		/// <summary>
		/// No range check is made on the interval here; the constructor's default is 60 seconds.
		/// </summary>
		[DataMember]
		[OzA_Form( "PollingInterval", Description = "Define an interval", Label = "Interval", GroupBox = "Periodic read", TabPage = "General" )]
		public TimeSpan PollingInterval { get; set; }

		/// <summary>
		/// Has no Order value, unlike the other Message-tab settings, which use explicit Order
		/// values from 50 upward.
		/// </summary>
		[DataMember]
		[OzA_Form( "MessageOnEveryPoll", Type = typeof( OzGPC_CheckBox ), Description = "Send message to routing table if the sensor is read.", Popup = "You can create a message for every reading. This might result in a lot of messages, but can be very useful, for example if you wish to save the readings in a database, or process the readings in your application.", Label = "", LabelPosition = OzA.LabelPosition.None, GroupBox = "Submit message", TabPage = "Message", After = "Create message if sensor is read" )]
		public bool MessageOnEveryPoll { get; set; }
		/// <summary>
		/// Order 50 puts this checkbox directly before AboveThreshold (55), so the switch and its
		/// limit appear together on the form.
		/// </summary>
		[DataMember]
		[OzA_Form( "MessageIfAbove", Type = typeof( OzGPC_CheckBox ), Description = "Tries to route message if the value gets above the set limit.", Popup = "You can create a message if the reading is above the specified Limit. Note that this setting will trigger only one message immediately after the specified level is crossed. If the value goes below the specified level, then it goes above it again, another message will be sent", Label = "", LabelPosition = OzA.LabelPosition.None, GroupBox = "Submit message", TabPage = "Message", Order = 50, After = "Create message if reading goes above the limit" )]
		public bool MessageIfAbove { get; set; }
		/// <summary>
		/// Plain double with no bounds; the popup suggests 0 to 1024 for 10-bit analog inputs.
		/// </summary>
		[DataMember]
		[OzA_Form( "AboveThreshold", Type = typeof( OzGPC_NumberPickerDouble ), Popup = "Specify a number as the limit. For 10 bit analog sensors, such as analog inputs found an an Arduino this value should be between 0-1024.", Label = "Above limit", GroupBox = "Submit message", TabPage = "Message", Order = 55 )]
		public double AboveThreshold { get; set; }
		[DataMember]
		[OzA_Form( "MessageIfBelow", Type = typeof( OzGPC_CheckBox ), Description = "Tries to route message if the value gets below the set limit.", Popup = "You can create a message if the reading is below the specified Limit. Note that this setting will trigger only one message immediately after the specified level is crossed. If the value goes above the specified level, then it goes below it again, another message will be sent", Label = "", LabelPosition = OzA.LabelPosition.None, GroupBox = "Submit message", TabPage = "Message", Order = 60, After = "Create message if reading goes below the limit" )]
		public bool MessageIfBelow { get; set; }
		/// <summary>
		/// Order 65 follows the MessageIfBelow checkbox, which has Order 60.
		/// </summary>
		[DataMember]
		[OzA_Form( "BelowThreshold", Type = typeof( OzGPC_NumberPickerDouble ), Popup = "Specify a number as the limit. For 10 bit analog sensors, such as analog inputs found an an Arduino this value should be between 0-1024.", Label = "Below limit", GroupBox = "Submit message", TabPage = "Message", Order = 65 )]
		public double BelowThreshold { get; set; }
		[DataMember]
		[OzA_Form( "MessageIfSignificantChange", Type = typeof( OzGPC_CheckBox ), Description = "Tries to route message if value goes beyond threshold.", Popup = "You can create a message if the reading changes more then expected. You can set a threshold that triggers the message to be sent.", Label = "", LabelPosition = OzA.LabelPosition.None, GroupBox = "Submit message", TabPage = "Message", Order = 70, After = "Create message after a significant change" )]
		public bool MessageIfSignificantChange { get; set; }
		/// <summary>
		/// The popup describes this value as a plus-or-minus change and suggests 0 to 512, half the
		/// range given for the absolute limits.
		/// </summary>
		[DataMember]
		[OzA_Form( "SignificantChangeThreshold", Type = typeof( OzGPC_NumberPickerDouble ), Popup = "Specify a number as the limit. For 10 bit analog sensors, such as analog inputs found an an Arduino this value should be between 0-512. The value us treated as +/- change.", Label = "Change threshold", GroupBox = "Submit message", TabPage = "Message", Order = 75 )]
		public double SignificantChangeThreshold { get; set; }

		/// <summary>
		/// DataContractSerializer does not run constructors, so these defaults apply only to
		/// instances created in code, not to deserialized ones.
		/// </summary>
		public OzConfigOfPollingDevice()
		{
			EnablePolling = false;
			PollingInterval = TimeSpan.FromSeconds( 60 );
			MessageOnEveryPoll = true;
			// ToAddressOutgoing is inherited from OzConf_DeviceSerial; it starts empty here rather
			// than null.
			ToAddressOutgoing = "";
			MessageIfAbove = false;
			AboveThreshold = 0;
			MessageIfBelow = false;
			BelowThreshold = 0;
			MessageIfSignificantChange = false;
			SignificantChangeThreshold = 0;
		}
	}
}
