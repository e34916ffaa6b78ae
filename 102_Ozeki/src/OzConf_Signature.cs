/*
 * Holds the signature text appended to outgoing messages, stored as a data contract member and
 * edited through a license-aware text area. Both constructors set the trial text. When the object
 * is loaded or created, the license for the app's product code is checked, and the trial text
 * replaces any stored signature if there is no license or it has expired.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	[Serializable]
	[DataContract(Name = "OzConf_Signature", Namespace = "Ozeki")]
	[OzA_NiceTypeName("Signature settings")]
	[OzA_Icon("Signature_TypeIcon.svg")]
	[OzA_FormHeader(DescriptionLabel = "Signatures are appended to all outgoing messages. You may customize the signature for each message type if you purchase license.")]
	public class OzConf_Signature : OzConf, IOzUpdateNotification
	{
		public const string ConfigurationName = "Signature settings";

		[DataMember]
		[OzA_Form("SMS", Type = typeof(OzGPC_LicenseTextArea), Label = "Signature", LabelPosition = OzA.LabelPosition.Above, Description = "This text will be append to all messages. Create your signature template.", CSSStyle = "width: 100%")]
		public string Signature { get; set; }

		public OzConf_Signature()
		{
			this.SetTrialSignature();
		}

		public OzConf_Signature(string name)
			: base(name)
		{
			this.SetTrialSignature();
		}

		private void SetTrialSignature()
		{
			Signature = "Sent by my Ozeki (www.messenger-portal.example)";
		}

		/// <summary>
		/// Runs the license check only for the load-or-create event, so a loaded custom signature
		/// is overwritten before use when unlicensed.
		/// </summary>
		protected override bool HandleOnUpdated(OzUpdateEventType type)
		{
			if (type == OzUpdateEventType.InitLoadedOrCreated)
			{
				this.UpdateSignaturesForTrialVersion();
			}
			return base.HandleOnUpdated(type);
		}

		public void UpdateSignaturesForTrialVersion()
		{
			// Starts as Activated; only a missing code or an expired code changes it. For example,
			// a valid unexpired code keeps Activated, and the stored signature survives.
			OzLicenseState licenseState = OzLicenseState.Activated;
			OzLicenseCode licenseCode = OzLicenseCodeManager.Instance.GetBestLicenseCode(FenreRaBulkMessenger.Instance.ProductCode);
			if (null == licenseCode)
			{
				licenseState = OzLicenseState.NotLicensed;
			}
			else if (licenseCode.IsExpired)
			{
				licenseState = OzLicenseState.Expired;
			}
			switch (licenseState)
			{
				case OzLicenseState.NotLicensed:
				case OzLicenseState.Expired:
					this.SetTrialSignature();
					break;
			}
		}
	}
}
