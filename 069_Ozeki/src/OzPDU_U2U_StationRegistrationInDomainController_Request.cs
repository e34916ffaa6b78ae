/*
 * Request a station sends to register with the domain controller, describing the installed client,
 * its RSA public key and its hardware as strings. Create gathers these from the product label,
 * OzHardwareDescription.Create and the encryption feature's key. setHardwareDescription flattens a
 * hardware description into the fields, and GetHardwareDescription rebuilds one on the receiving
 * side. The category strings in the two switches must match, or the category is lost on the round
 * trip.
 */
using System;
using System.Dynamic;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("OzPDU_U2U_StationRegistrationInDomainController")]
	[DataContract(Name = "OzPDU_U2U_StationRegistrationInDomainController", Namespace = "Ozeki")]

	public class OzPDU_U2U_StationRegistrationInDomainController_Request : OzPDU_U2U
	{
		public const string CommandID = "a5ab782c-0aaf-4d58-8476-e2c315b237c9";


		// property names have to match output 
		[DataMember]
		public String InstalledClient;

		[DataMember]
		public string RSAPublicKey;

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
		public override string Command
		{
			get
			{
				return CommandID;
			}
		}

		public OzPDU_U2U_StationRegistrationInDomainController_Request()
		{ }

		/// <summary>
		/// productVersion goes into InstalledClient; the public key is not set by this constructor.
		/// </summary>
		public OzPDU_U2U_StationRegistrationInDomainController_Request(string productVersion, OzHardwareDescription hardwareDescription)
			:this()
		{ 
			this.InstalledClient = productVersion;
			setHardwareDescription(hardwareDescription);
		}

		protected override int getValidityPeriodInSeconds()
		{
			return 300;
		}

		/// <summary>
		/// Builds a ready-to-send request for this machine; RSAPublicKey is filled only here, not
		/// by the constructor.
		/// </summary>
		public static OzPDU_U2U_StationRegistrationInDomainController_Request Create()
		{
			string InstalledClient = Labeling.ProductTitleWithVersion;

			OzHardwareDescription hardware = OzHardwareDescription.Create();

			OzPDU_U2U_StationRegistrationInDomainController_Request pdu
				= new OzPDU_U2U_StationRegistrationInDomainController_Request(InstalledClient,hardware);
			pdu.RSAPublicKey = OzFeatureEncryption.RSAKey.PublicKey;

			return pdu;
		}

		private void setHardwareDescription(OzHardwareDescription ret)
		{
			OSVersion = ret.OSVersion;
			DeviceName = ret.DeviceName;
			DeviceNameFriendly = ret.DeviceNameFriendly;
			ModelName = ret.ModelName;
			HardwareID = ret.HardwareID;

			// Categories without a case, Unknown included, become "Unknown".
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

		/// <summary>
		/// This message carries no IP fields, so those are left as the new OzHardwareDescription
		/// sets them.
		/// </summary>
		public OzHardwareDescription GetHardwareDescription()
		{
			OzHardwareDescription hardware = new OzHardwareDescription();
			hardware.OSVersion = OSVersion;
			hardware.DeviceName = DeviceName;
			hardware.DeviceNameFriendly = DeviceNameFriendly;
			hardware.ModelName = ModelName;
			hardware.HardwareID = HardwareID;

			// Example: "EmbeddedPC" gives OzHardwareCategory.EmbeddedPC, while null or a
			// misspelled value gives Unknown.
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

		public override string ToString()
		{
			// Appends the rebuilt hardware description through its own ToString.
			return base.ToString()+"; "+InstalledClient+"; "+GetHardwareDescription();
		}


	}
}
