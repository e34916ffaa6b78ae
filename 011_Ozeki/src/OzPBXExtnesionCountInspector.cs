namespace Ozeki
{
	/// <summary>
	/// Reads the extension and outside line limits from the phone system licence.
	/// </summary>
	public class OzPBXExtnesionCountInspector
	{
		private static OzPBXExtnesionCountInspector _instance;
		private static readonly object _sync = new object();

		/// <summary>
		/// Installs inspector by querying the allowed extension count.
		/// </summary>
		public void Install()
		{
			// Calling GetBestLicense through this installs a trial licence when no licence exists
			// yet.
			getExtensionCount();
		}

		/// <summary>
		/// Gets maximum extension count from the best license in the license manager.
		/// </summary>
		public static int MaxExtensionCount
		{
			get
			{
				return getExtensionCount();
			}
		}

		/// <summary>
		/// Gets maximum extension count from the best license in the license manager.
		/// </summary>
		public static int getExtensionCount()
		{
			// A trial licence always gives 10 here, whatever its activation code says, e.g. OUT:4
			// in the trial code still yields 10 outside lines.
			if (OzFeaturePhoneSystem.Instance.GetBestLicense().IsTrial)
			{
				return 10;
			}

			// Throws NullReferenceException if GetBestLicense returned null.
			return OzLicenseCodeManager.Instance.GetIntLimitation(OzLimitationExtensions.GetShortCode);
		}

		/// <summary>
		/// Gets the maximum allowed outside line count based on licenses of the Phone system (PBX) installation.
		/// </summary>
		public static int MaxOutsideLineCount
		{
			get
			{
				return getOutsideLineCount();
			}
		}

		/// <summary>
		/// Gets the maximum allowed outside line count based on licenses of the Phone system (PBX) installation.
		/// </summary>
		public static int getOutsideLineCount()
		{
			if (OzFeaturePhoneSystem.Instance.GetBestLicense().IsTrial)
			{
				return 10;
			}

			return OzLicenseCodeManager.Instance.GetIntLimitation(OzLimitationOutsideLines.GetShortCode);
		}

		/// <summary>
		/// Gets the singleton instance of OzPBXExtnesionCountInspector.
		/// </summary>
		public static OzPBXExtnesionCountInspector Instance
		{
			get
			{
				if (_instance != null)
				{
					return _instance;
				}

				lock (_sync)
				{
					if (_instance != null)
					{
						return _instance;
					}

					_instance = new OzPBXExtnesionCountInspector();
					return _instance;
				}
			}
		}

		protected OzPBXExtnesionCountInspector()
		{

		}
	}
}
