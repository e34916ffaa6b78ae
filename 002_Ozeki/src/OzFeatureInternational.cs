/*
 * Singleton feature, created lazily under a lock, that has no dependencies and supplies a default
 * currency.
 */
namespace Ozeki
{
	[OzA_NiceTypeName("International")]
	public class OzFeatureInternational : OzFeature
	{
		private static readonly object _sync = new object();
		private static OzFeatureInternational _instance;

		/// <summary>
		/// Public and writable, so other code can change the default.
		/// </summary>
		public string DefaultCurrency = "EUR";


		/// <summary>
		/// Ignores Country and always returns DefaultCurrency, which is EUR unless changed.
		/// </summary>
		public string GetCurrencyOfCountry(string Country)
		{
			return DefaultCurrency;
		}

		protected override OzFeature[] DoGetDependencies()
		{
			return new OzFeature[] { };
		}

		public static OzFeatureInternational Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_sync)
					{
						if (_instance == null)
						{
							_instance = new OzFeatureInternational();
						}
					}
				}

				return _instance;
			}
		}

		protected OzFeatureInternational()
		{

		}
	}
}
