/*
 * Declares what every serial port kind must expose: a name, a connection state, a protocol name
 * and protocol object, a connect-on-startup flag and a details entry. Its attributes drive how the
 * management GUI lists and edits these members.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("Serial port", ShortName = "Serial")]
	[OzA_TypeDescription(BaseType = true)]
	[OzA_FormHeader(DescriptionLabel = "This is a serial port connection")]
	public interface IOzSerialPort : IOzConnectionManagement , IOzLogSource
	{

		[OzA_NiceTypeName("ConnectionState")]
		[OzA_List("ConnectionState", Label = "Available", Type = typeof(OzGPC_ConnectionStatusIndicationLed))]
		[DataMember]
		OzConnectionState ConnectionState { get; }

		[OzA_NiceTypeName("Name")]
		[OzA_Order(Direction = OzOrderDirection.Ascending)]
		[OzA_Form("Name", Type = typeof(OzGPC_TextBox), Label = "Name",
			GroupBox = "Identification",
			TabPage = "File upload",
			Description = "Please provide a unique name for this serial port")]
		[OzA_List("Port name")]
		[DataMember]
		[OzA_ComboOption]
		[OzA_Validator(typeof(OzValidator_NotEmpty))]
		string Name { get; set; }


		[OzA_List("Protocol")]
		string PortProtocolName { get; set; }

		/// <summary>
		/// This list attribute attaches to PortProtocol below, because an attribute binds to the
		/// next member however many blank lines come between.
		/// </summary>
		[OzA_List("Connected", Type = typeof(OzGPC_ConnectionConnect))]


		OzP PortProtocol { get; set; }

		bool ConnectOnStartup { get; set; }

		/// <summary>
		/// The implementations shown return the port itself, so the details column points back at
		/// the same port.
		/// </summary>
		[OzA_List("Details", Type = typeof(OzGPC_SerialPortDetailsButton), Order = 101)]
		IOzSerialPort DetailsButton { get; }

	}
}
