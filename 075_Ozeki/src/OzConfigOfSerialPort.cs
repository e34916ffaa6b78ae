/*
 * Holds the serializable settings of one serial port connection: the port name, speed, character
 * framing, handshake, a slow-write flag and a logging flag. Form attributes place these port
 * settings on the Advanced tab. The constructor fills in defaults of 115200 baud, 8 data bits, no
 * parity, one stop bit and RTS handshake, and the parameterless form uses /dev/ttyUSB0 as the
 * name. BaudRate and HandShake raise a property-changed notification only when their value
 * differs, while the other settings are plain auto-properties. ToString joins the name and the
 * framing values into one semicolon-separated key.
 */
using System;
using System.IO.Ports;
using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// Configuration structure for a serial port based protocol connection.
	/// </summary>
	[OzA_FormHeader(DescriptionLabel = "Please provide the serial port settings.")]
	[System.Runtime.Serialization.DataContractAttribute(Name = "OzConfigOfSerialPort",Namespace = "Ozeki")]
	[OzA_NiceTypeName("Serial port config")]
	public class OzConfigOfSerialPort : OzConf_P
	{
		#region properties
		[System.Runtime.Serialization.DataMemberAttribute()]
		public override string Name { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute()]
		[OzA_Form("CanLogSerialComm", Label = "", Type = typeof(OzGPC_CheckBox), GroupBoxMode = OzA_Form.DisplayMode.AllowOverride, GroupBox = "Log level", GroupBoxHidden = true, LabelPosition = OzA.LabelPosition.After, TabPage = TAB_Advanced, Order = 1010, After = "Log serial communication")]
		public override bool CanLogCommunication { get; set; }

		/// <summary>
		/// Backing field that lets the setter compare the old value with the new one before
		/// notifying.
		/// </summary>
		private int _baudRate;
		[System.Runtime.Serialization.DataMemberAttribute()]
		[OzResource(typeof(OzBaudRateList))]
		[OzA_Form("BaudRate", Label = "Baud rate", GroupBoxMode = OzA_Form.DisplayMode.AllowOverride, GroupBox = Port_details, TabPage = TAB_Advanced, Order = 1020, LabelPosition = OzA.LabelPosition.Before, Popup = "Sets the bit/sec seed of the serial port. Common baud rates are: <UL><LI>9600</LI><LI>14400</LI><LI>19200</LI><LI>28800</LI><LI>38400</LI><LI>56000</LI><LI>57600</LI><LI>115200</LI><LI>128000</LI><LI>153600</LI><LI>230400</LI><LI>256000</LI><LI>460800</LI><LI>921600</LI></UL>", Description = "Set the speed of the serial communication on the port", After = "Bit/sec")]
		public int BaudRate
		{
			get { return _baudRate; }
			set
			{
				// Writing the current value again does nothing, so listeners see only real
				// changes; setting 115200 twice fires one notification.
				if (_baudRate != value)
				{
					_baudRate = value;
					CallOnPropertyChanged("BaudRate");
				}
			}
		}

		/// <summary>
		/// Plain auto-property with no notification; OzSerialPort copies it to SerialPort.DataBits
		/// when opening, and System.IO.Ports accepts only 5 to 8 there.
		/// </summary>
		[System.Runtime.Serialization.DataMemberAttribute()]
		[OzA_Form("DataBits", Label = "Data bits", GroupBoxMode = OzA_Form.DisplayMode.AllowOverride, GroupBox = Port_details, GroupBoxHidden = true, TabPage = TAB_Advanced, Order = 1030, Popup = "The number of data bits in each character can be 5 (for Baudot code), 6 (rarely used), 7 (for true ASCII), 8 (for most kinds of data), or 9 (rarely used).", After = "Bit/Char")]
		public int DataBits { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute()]
		[OzA_Form("Parity", Label = "Parity", Type = typeof(OzGPC_ComboBox_Enum<Parity>), GroupBoxMode = OzA_Form.DisplayMode.AllowOverride, GroupBox = Port_details, GroupBoxHidden = true, TabPage = TAB_Advanced, Order = 1031, Popup = "Parity is a method of detecting errors in transmission.")]
		public Parity Parity { get; set; }

		[System.Runtime.Serialization.DataMemberAttribute()]
		[OzA_Form("StopBits", Label = "Stop bits", Type = typeof(OzGPC_ComboBox_Enum<StopBits>), GroupBoxMode = OzA_Form.DisplayMode.AllowOverride, GroupBox = Port_details, GroupBoxHidden = true, TabPage = TAB_Advanced, Order = 1032, Popup = "Stop bits sent at the end of every character allow the receiving hardware to detect the end of a character and to resynchronise with the character stream.", After = "Bits")]
		public StopBits StopBits { get; set; }

		/// <summary>
		/// Backing field for HandShake, compared before notifying in the same way as _baudRate.
		/// </summary>
		private Handshake _handShake;
		[System.Runtime.Serialization.DataMemberAttribute()]
		[OzA_Form("HandShake", Label = "Handshake", Type = typeof(OzGPC_ComboBox_Enum<Handshake>), GroupBoxMode = OzA_Form.DisplayMode.AllowOverride, GroupBox = Port_details, GroupBoxHidden = true, TabPage = TAB_Advanced, Order = 1033, Popup = "The receiver device on the serial port may use signals in the interface to pause and resume data transmission.")]
		public Handshake HandShake {
			get { return _handShake; }
			set
			{
				if (_handShake != value)
				{
					_handShake = value;
					CallOnPropertyChanged("HandShake");
				}
			}
		}

		/// <summary>
		/// When true, OzSerialPort's portSendBinaryData waits 50 ms, then writes 64-byte chunks
		/// with 20 ms pauses between them.
		/// </summary>
		[System.Runtime.Serialization.DataMemberAttribute()]
		[OzA_Form("Port speed", Label = "Slow speed", GroupBoxMode = OzA_Form.DisplayMode.AllowOverride, GroupBox = Port_details, GroupBoxHidden = true, TabPage = TAB_Advanced, Order = 1040, Popup = "Some devices cannot handle high amount of data. If this checkbox is enabled a delay is inserted in the communication after every 64 bytes of traffic. Leave unchecked if unsure.")]
		public bool SlowModem { get; set; }

		/// <summary>
		/// Constants because attribute arguments must be compile-time values; both labels are
		/// referenced by the form attributes above.
		/// </summary>
		const string TAB_Advanced = "Advanced";
		const string Port_details =@"Port details";
		#endregion

		#region constructor
		/// <summary>
		/// BaudRate and HandShake are assigned through their setters, so each raises a notification
		/// here: the fields start at 0 and Handshake.None and differ from 115200 and RequestToSend.
		/// </summary>
		public OzConfigOfSerialPort(string port)
			: base(port)
		{
			this.Name = port;
			BaudRate = 115200;
			DataBits = 8;
			SlowModem = false;
			Parity = Parity.None;
			StopBits = StopBits.One;
			HandShake = Handshake.RequestToSend;
		}

		/// <summary>
		/// DataContractSerializer does not run constructors, so these defaults apply only to
		/// objects created in code.
		/// </summary>
		public OzConfigOfSerialPort() : this("/dev/ttyUSB0") { }
		#endregion

		#region methods
		/// <summary>
		/// This is the method that builds the portcheck secret which is used to identify a configuration object trough a specified port. Separator should not be part of the secret
		///<example>E.g. "COM1:19200;8;NONE;1"</example>
		/// </summary>
		/// <returns>portcheck secret used to identify the port object based on the serial port configuration.</returns>
		public override string ToString()
		{
			// Every value, the last included, is followed by ';', so COM1 with the defaults gives
			// "COM1;115200;8;None;One;RequestToSend;". SlowModem and CanLogCommunication are not
			// part of the key, so configs that differ only in those give the same string.
			var sb = new System.Text.StringBuilder();
			sb.Append(this.Name + ";");
			sb.Append(BaudRate.ToString() + ";");
			sb.Append(DataBits.ToString() + ";");
			sb.Append(Parity.ToString() + ";");
			sb.Append(StopBits.ToString() + ";");
			sb.Append(HandShake.ToString() + ";");
			return sb.ToString();
		}
		#endregion
	}
}
