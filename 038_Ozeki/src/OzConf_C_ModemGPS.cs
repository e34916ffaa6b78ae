/*
 * Settings for the modem GPS connection. The message type is fixed to GPS and hidden on the form.
 * The serial port name is the only stored value, and it is chosen with the serial port selector
 * control.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Modem GPS config")]
    [OzA_FormHeader(DescriptionLabel = "Configure your Ozeki 4G LTE SMS Modem GPS receiver.")]
    [DataContract(Name = "OzConf_C_ModemGPS", Namespace = "Ozeki")]
    internal class OzConf_C_ModemGPS : OzConf_C_MeasureDevice
    {
        [OzA_Form(Visibility = OzVisibility.Hidden)]
        public override MessageType MsgType => MessageType.GPS;

        [DataMember()]
        [OzA_Form(nameof(SerialPortName), Label = "Port", Description = "Please select the Ozeki GPS Port.", TabPage = "General", GroupBox = "Serial port", Type =  typeof(OzGPC_ComboSerialPortSelector))]
        public string SerialPortName { get; set; }
    }
}
