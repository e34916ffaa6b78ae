/*
 * Defines the serial-port settings object that OzPortManager selects by type from the config
 * manager. It carries one persisted flag, Autoconnect, which the attributes expose as a labelled
 * checkbox on a form. The constructor names the config "Port config" and resets the flag to false.
 */
using System;
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
	/// <summary>
	/// Settings of the serial port handling
	/// </summary>
	[Serializable]
	[DataContract(Name = "OzConf_Port", Namespace = "Ozeki")]
	[OzA_NiceTypeName("Port settings")]
	[OzA_Icon("OzPortConfig_icon.svg")]
	[OzA_FormHeader(DescriptionLabel = "Serial ports allow devices, such as sensors, modems to communicate with your computer. You may enable automatic port and device detection.")]
	public class OzConf_Port : OzConf
	{
		/// <summary>
		/// Repeats the same icon file name that the OzA_Icon attribute on the class uses.
		/// </summary>
		public const string TypeIcon_Big = "OzPortConfig_icon.svg";

		/// <summary>
		/// If true, newly discovered ports are connected automatically
		/// </summary>
		[DataMember]
		[OzA_Form("Autoconnect", Type = typeof(OzGPC_CheckBox), Label = "Autoconnect", TabPage = "Autoconnect", GroupBox = "Connection", LabelPosition = OzA.LabelPosition.Before, Description = "If a new hardware (serial) device is attached to your system, Ozeki will try to connect to it to automatically. You can disable this behaviour if you want to setup devices manually.", After = "Connect automatically to devices when a port is discovered")]
		public bool Autoconnect
		{
			get;
			set;
		}

		/// <summary>
		/// The default constructor of this class
		/// </summary>
		public OzConf_Port()
			: base("Port config")
		{
			// Runs after the base constructor, so a newly built object starts with Autoconnect
			// off.
			SetDefault();
		}

		private void SetDefault()
		{
			Autoconnect = false;
		}

		/// <summary>
		/// Always reports true. The settings are instead edited through the Config tab of
		/// Page_SerialPortConfig.
		/// </summary>
		public override bool Hidden
		{
			get
			{
				return true;
			}
		}
	}
}
