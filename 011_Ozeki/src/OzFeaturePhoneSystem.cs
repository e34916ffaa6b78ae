/*
 * Registers the phone system as a feature whose start sets up its licensing: DoStart calls
 * startLicensing, which publishes license messages keyed by ProductCode and then installs the
 * extension-count and service-period inspectors. GetBestLicense looks up the best license for
 * ProductCode and adds a trial license first when none is found, so a fresh installation gets a
 * trial rather than nothing. The feature is reached through a lazily created, lock-guarded
 * singleton.
 */
using System;
using System.Collections.Concurrent;

namespace Ozeki
{
	[OzA_NiceTypeName("PhoneSystem")]
	public class OzFeaturePhoneSystem : OzFeature
	{
		private static OzFeaturePhoneSystem _instance;
		private static readonly object _sync = new object();

		public const string ProductCode = "OZ2PBX";

		/// <summary>
		/// Does OzFeature specific initializing before Start().
		/// </summary>
		protected override void DoInitialize()
		{
		}

		protected override OzFeature[] DoGetDependencies()
		{
			return new OzFeature[] {
				OzFeatureMyComputer.Instance,
				OzFeatureApps.Instance,
				OzFeatureCommunication.Instance,
				OzFeatureExtensionsApps.Instance,
				OzFeatureExtensionsSystem.Instance,
				OzFeatureWebserver.Instance,
				OzFeatureAddressBook.Instance,
				OzFeatureMyComputer.Instance,
				OzFeatureDesktop.Instance,
				OzFeatureApps.Instance
			};
		}

		private void startLicensing()
		{
			setLicenseMessages();

			OzPBXExtnesionCountInspector.Instance.Install();
			OzPBXServicePeriodInspector.Instance.Install();
		}

		public OzLicenseCode GetBestLicense()
		{
			// A null result means no license is registered for ProductCode, so a trial one is
			// added before the second lookup.
			if(OzLicenseCodeManager.Instance.GetBestLicenseCode(ProductCode) == null)
			{
				InstallTrialLicense();
			}

			var license = OzLicenseCodeManager.Instance.GetBestLicenseCode(ProductCode);
			// Still null after the trial was added means the manager returned nothing for it; this
			// is logged and null is returned to the caller.
			if (license == null)
			{
				OzLogger.Log(LogSource, LogLevel.Error, "Could not install trial license");
			}

			return license;
		}

		public void InstallTrialLicense()
		{
			var license = new OzLicenseCode();
			license.SerialNumber = "OZ2PBX-PBX-TRIAL-LICENSE";
			// The P: field is filled with the local date seven days after the call, formatted
			// yyyy.MM.dd. with a trailing dot, so each call builds a trial dated a week ahead.
			license.ActivationCode = ProductCode + ";OUT:4;EXT:10,CCN:4,P:" + DateTime.Now.AddDays(7).ToString("yyyy.MM.dd.") + ";TPM;000000000000000000000000;0000000000000000";
			license.Parse(license.ActivationCode);

			OzLicenseCodeManager.Instance.Add(license);
		}


		private void setLicenseMessages()
		{
			string Name = "Phone system";
			string willExpireMessage = "The " + Name + " will not function in ";
			// The update delegate returns the new text, so a repeated start overwrites an existing
			// key instead of failing on it.
			OzFeatureLicensing.Instance.LicenseMessages.AddOrUpdate(ProductCode + ".WillExpire", willExpireMessage,
				(string ProductCode, string oldValue) => willExpireMessage
			);

			string expiredMessage = "To use the  " + Name + " you need a license.";
			OzFeatureLicensing.Instance.LicenseMessages.AddOrUpdate(ProductCode + ".Expired", expiredMessage, (string ProductCode, string oldValue) => expiredMessage);

			string trialMessage = "The  " + Name + " operates in trial mode.";
			OzFeatureLicensing.Instance.LicenseMessages.AddOrUpdate(ProductCode + ".Trial", trialMessage, (string ProductCode, string oldValue) => trialMessage);

			string purchaseUrl = "https://shop.example/index.php?owpn=4027&purchase_product_id=6";
			OzFeatureLicensing.Instance.LicenseMessages.AddOrUpdate(ProductCode + ".PurchaseURL", purchaseUrl, (string ProductCode, string oldValue) => purchaseUrl);

			// Registers relevanceCheck under ProductCode; it returns true, so the phone system
			// messages are treated as relevant on every check.
			OzFeatureLicensing.Instance.LicenseMessageRelevant.AddOrUpdate(OzFeaturePhoneSystem.ProductCode, relevanceCheck,
			(string ProductCode, Func<bool> oldValue) => relevanceCheck);
		}

		private bool relevanceCheck()
		{
			return true;
		}

		/// <summary>
		/// Starts the licensing of the phone system.
		/// </summary>
		protected override void DoStart()
		{
			startLicensing();
		}

		protected override void DoStop()
		{

		}


		private OzFeaturePhoneSystem()
		{
			// LogSource is set here so GetBestLicense can log its error under the phone system
			// name.
			M.LogSource = OzLogSource.Create("Phone system");
		}

		public static OzFeaturePhoneSystem Instance
		{
			get
			{
				// Double-checked locking: the outer test skips the lock once created, the inner
				// test stops two racing threads from both constructing.
				if (_instance == null)
				{
					lock (_sync)
					{
						if (_instance == null)
						{
							_instance = new OzFeaturePhoneSystem();
						}
					}
				}

				return _instance;
			}
		}
	}
}
