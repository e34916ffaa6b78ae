using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// KnownType lets the data contract serializer accept the editable-name subclass wherever this
	/// type is declared.
	/// </summary>
	[OzA_FormHeader(DescriptionLabel = "Please provide the serial port settings.")]
	[DataContractAttribute(Name = "OzConfigOfSerialPortWithPortName", Namespace = "Ozeki")]
	[OzA_NiceTypeName("Serial port config")]
	[KnownType(typeof(OzConfigOfSerialPortWithEditableName))]
	public class OzConfigOfSerialPortWithPortName : OzConfigOfSerialPort
	{
		#region property
		/// <summary>
		/// Name of the serial port. This is always a windows serial port name or 'any' for the next available serial port service.
		/// E.g COM1
		/// Alternatively this class may be replaced by an implementation where linux serial ports may be used
		/// </summary>
		[System.Runtime.Serialization.DataMemberAttribute()]
		[OzA_Form("Port Name", Type = typeof(OzGPC_ComboSerialPortList), Description = "Please select the serial port you wish to use", GroupBox = "Serial port", TabPage = "General")]
		public override string Name { get; set; }
		#endregion

		#region constructor
		public OzConfigOfSerialPortWithPortName(string port)
			: base(port)
		{
		}

		/// <summary>
		/// Chains to the string constructor, so the name defaults to "/dev/ttyUSB0".
		/// </summary>
		public OzConfigOfSerialPortWithPortName() : this("/dev/ttyUSB0") { }
		#endregion
	}
}
