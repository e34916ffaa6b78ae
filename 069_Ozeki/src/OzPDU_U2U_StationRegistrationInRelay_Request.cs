/*
 * Request a station sends to register with a relay. It carries the station ID, domain, public key,
 * client version, hardware details, the station's own IP and the IP the caller supplies. The
 * constructor stores the caller's values and fills the rest from OzHardwareDescription.Create
 * through setHardwareDescription. GetHardwareDescription rebuilds a description from the carried
 * fields.
 */
using System;
using System.Configuration.Provider;
using System.Dynamic;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("OzPDU_U2U_StationRegistrationInRelay_Request")]
	[DataContract(Name = "OzPDU_U2U_StationRegistrationInRelay_Request", Namespace = "Ozeki")]
	public class OzPDU_U2U_StationRegistrationInRelay_Request : OzPDU_U2U
	{
		public const string CommandID = "19683b5b-ec6a-426b-98fa-3544d984e4ee";

		[DataMember]
		public override string Command
		{
			get
			{
				return CommandID;
			}
		}

		// property names have to match output 
		[DataMember]
		public String StationID;

		[DataMember]
		public String Domain;

		[DataMember]
		public String PublicKey;

		[DataMember]
		public String InstalledClient;


		[DataMember]
		public String OSVersion;

		[DataMember]
		public String DeviceName;

		[DataMember]
		public String DeviceNameFriendly;

		[DataMember]
		public String ModelName;

		[DataMember]
		public String HardwareCategory;

		[DataMember]
		public String HardwareID;

		[DataMember]
		public String MyIP;

		[DataMember]
		public String YourIP;

		public OzPDU_U2U_StationRegistrationInRelay_Request()
		{}

		public OzPDU_U2U_StationRegistrationInRelay_Request(String stationID, String domain, string rsaPublicKey, String yourip)
		: this()
		{
			this.StationID = stationID;
			this.PublicKey = rsaPublicKey;
			this.Domain = domain;
			// YourIP comes from the caller, while MyIP is taken from the local hardware
			// description below.
			this.YourIP = yourip;

			// Hardware is read from the local machine at construction, so a request built with
			// this constructor describes the computer that builds it.
			OzHardwareDescription hardware = OzHardwareDescription.Create();
			setHardwareDescription(hardware);
		}

		protected override int getValidityPeriodInSeconds()
		{
			return 300;
		}

		public override string ToString()
		{
			// Shows only the domain and the station ID.
			return base.ToString()+"; "+Domain+"; "+StationID;
		}

		private void setHardwareDescription(OzHardwareDescription ret)
		{
			OSVersion = ret.OSVersion;
			DeviceName = ret.DeviceName;
			DeviceNameFriendly = ret.DeviceNameFriendly;
			ModelName = ret.ModelName;
			HardwareID = ret.HardwareID;
			MyIP = ret.IP;

			// The client string is built from OzFeatureMyComputer.MasterVersion with three
			// components, whatever hardware description is passed in.
			InstalledClient = "Ozeki Client v" + OzFeatureMyComputer.MasterVersion.ToString(3);

			// Uses the same category-to-text mapping as the domain controller request; unmatched
			// categories become "Unknown".
			switch(ret.HardwareCategory)
			{
				case OzHardwareCategory.DesktopPC: HardwareCategory = "DesktopPC"; break;
				case OzHardwareCategory.EmbeddedPC: HardwareCategory = "EmbeddedPC"; break;
				case OzHardwareCategory.ServerPC: HardwareCategory = "ServerPC"; break;
				case OzHardwareCategory.MobilePhone: HardwareCategory = "MobilePhone"; break;
				case OzHardwareCategory.Tablet: HardwareCategory = "Tablet"; break;
				default:
					HardwareCategory = "Unknown";
					break;
			}
		}

		public OzHardwareDescription GetHardwareDescription()
		{
			OzHardwareDescription hardware = new OzHardwareDescription();
			hardware.OSVersion = OSVersion;
			hardware.DeviceName = DeviceName;
			hardware.DeviceNameFriendly = DeviceNameFriendly;
			hardware.ModelName = ModelName;
			hardware.HardwareID = HardwareID;
			// IP and PublicIP are read from the local OzFeatureMyComputer instance at call time,
			// not from the MyIP or YourIP carried in the message.
			hardware.IP = OzFeatureMyComputer.Instance.IPAddress;
			hardware.PublicIP = OzFeatureMyComputer.Instance.PublicIPAddress;

			// Only the five exact category names map back; anything else, null included, becomes
			// Unknown.
			switch(HardwareCategory)
			{
				case "DesktopPC":
					hardware.HardwareCategory = OzHardwareCategory.DesktopPC;
					break;
				case "EmbeddedPC":
					hardware.HardwareCategory = OzHardwareCategory.EmbeddedPC;
					break;
				case "ServerPC":
					hardware.HardwareCategory = OzHardwareCategory.ServerPC;
					break;
				case "MobilePhone":
					hardware.HardwareCategory = OzHardwareCategory.MobilePhone;
					break;
				case "Tablet":
					hardware.HardwareCategory = OzHardwareCategory.Tablet;
					break;
				default:
					hardware.HardwareCategory = OzHardwareCategory.Unknown;
					break;
			}
			return hardware;
		}
	}
}
