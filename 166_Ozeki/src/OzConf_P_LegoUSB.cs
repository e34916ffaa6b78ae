/*
 * Holds the USB device path for a Lego USB port, serialized as a data member and edited in a form
 * text area.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki
{
	[Serializable]
	[DataContract(Name = "OzConf_P_LegoUSB", Namespace = "Ozeki")]
    public class OzConf_P_LegoUSB : OzConf_P
    {
		[DataMember]
		[OzA_Form("UsbPath", Type = typeof(OzGPC_TextArea), Label = "Usb path", GroupBox = "Connect to USB Port", TabPage = "General", Description = "Please enter the USB path to connect to your device.")]
		public virtual string UsbPath { get; set; }

        public OzConf_P_LegoUSB() { }

        public OzConf_P_LegoUSB(string usbPath)
        {
            UsbPath = usbPath;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("USB");
            sb.Append("://");
            sb.Append(UsbPath);
            return sb.ToString();
        }
    }
}
