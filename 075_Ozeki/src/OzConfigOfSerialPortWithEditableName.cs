using System;
using System.Runtime.Serialization;

namespace Ozeki
{
  /// <summary>
  /// This class is for platforms which supports port name editing on the user interface.
  /// </summary>
  [OzA_FormHeader(DescriptionLabel = "Please provide the serial port settings.")]
  [DataContractAttribute(Name = "OzConfigOfSerialPortWithEditableName", Namespace = "Ozeki")]
  [OzA_NiceTypeName("Serial port config")]
  public class OzConfigOfSerialPortWithEditableName : OzConfigOfSerialPortWithPortName
  {
    /// <summary>
    /// Name of the serial port. This is always a windows serial port name or 'any' for the next available serial port service.
    /// E.g COM1
    /// Alternatively this class may be replaced by an implementation where linux serial ports may be used
    /// </summary>
    [DataMemberAttribute()]
    [OzA_Form("PortName", Label = "Port name", LabelPosition = OzA.LabelPosition.After, Type = typeof(OzGPC_ComboSerialPortList_Editable), Description = "Please select or enter the serial port you wish to use", GroupBox = "Serial port", TabPage = "General")]
    public override string Name { get => base.Name; set => base.Name = value; }

    #region constructor
    public OzConfigOfSerialPortWithEditableName(string port)
      : base(port)
    {
    }

    /// <summary>
    /// Calls the parameterless base constructor, so the name defaults to "/dev/ttyUSB0" and the
    /// other serial defaults apply.
    /// </summary>
    public OzConfigOfSerialPortWithEditableName() { }
    #endregion
  }
}
