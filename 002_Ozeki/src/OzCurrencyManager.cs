/*
 * Singleton manager for currency records, created lazily with double-checked locking. Its
 * constructor registers it as the default manager for OzCurrency and adds unique-name and
 * currency-lock constraints. It seeds HUF, USD, EUR and GBP as default entries, with HUF first.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
	public class OzCurrencyManager : OzItemManager<OzCurrency>
	{
		public const string DefaultCurrency = "HUF";

		private static readonly object _sync = new object();
		private static OzCurrencyManager _instance;

		public static OzCurrencyManager Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_sync)
					{
						if (_instance == null)
						{
							_instance = new OzCurrencyManager();
						}
					}
				}

				return _instance;
			}
		}

		private OzCurrencyManager() :
			base()
		{
			OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzCurrency), this, true);

			this.AddConstraint_UniqueName();
			this.AddConstraint(new OzConstraint_LockCurrency());
		}

		public override List<OzCurrency> CreateDefaultEntries()
		{
			return new List<OzCurrency>()
			{
				new OzCurrency() { Name = DefaultCurrency },
				new OzCurrency() { Name = "USD" },
				new OzCurrency() { Name = "EUR" },
				new OzCurrency() { Name = "GBP" },
			};
		}

		public OzCurrency GetCurrencyByName(string name)
		{
			// First throws when no currency has the given name instead of returning null.
			return this.Select().Where(x => x.Name == name).First();
		}
	}
}
