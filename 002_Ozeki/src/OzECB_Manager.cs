/*
 * Maintains exchange rates against HUF, built from the ECB history returned by the ECB resolver.
 * Refresh keeps only currencies known to the currency manager and turns each day's euro-based
 * quotes into forint-based rates. Default entries are a HUF rate of 1 plus the same conversion,
 * which is not saved at that point. GetLatest finds the newest rate on or before a given time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ozeki;

namespace Ozeki
{
	public class OzECB_Manager : OzItemManager<OzExchange>
	{
		private static readonly object _sync = new object();
		private static OzECB_Manager _instance;

		public static OzECB_Manager Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_sync)
					{
						if (_instance == null)
						{
							_instance = new OzECB_Manager();
						}
					}
				}

				return _instance;
			}
		}

		private OzECB_Manager() :
			base()
		{
			OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzExchange), this, true);
		}

		public override List<OzExchange> CreateDefaultEntries()
		{
			List<OzExchange> result = new List<OzExchange>();
			result.Add(CreateExchangeHUF());
			// Passes false so Refresh returns the rates without adding them itself.
			result.AddRange(Refresh(false));
			return result;
		}

		private OzExchange CreateExchangeHUF()
		{
			OzExchange exchange = new OzExchange();
			exchange.Name = "HUF";
			exchange.Rate = 1;
			// A MinValue date makes this row match any time that GetLatest is asked about.
			exchange.ReferenceDate = DateTime.MinValue;
			return exchange;
		}

		public OzExchange GetLatest(DateTime time, OzCurrency currency)
		{
			string currencyName = currency.Name;
			return GetLatest(time, currencyName);
		}

		public OzExchange GetLatest(DateTime time, string currencyName)
		{
			// Fetches only the single newest row at or before the time; the method returns null
			// when there is none.
			List<OzExchange> exchanges = Select().Where(x => (x.ReferenceDate <= time && x.Name == currencyName)).OrderByDescending(y => y.ReferenceDate).Limit(1).Query();
			if (exchanges.Count > 0)
			{
				return exchanges[0];
			}
			return null;
		}

		public void Refresh()
		{
			Refresh(true);
		}

		private List<OzExchange> Refresh(bool flag)
		{
			var ecbResult = OzCurrencyExchangeResolver_ECB.GetHistory();
			if (ecbResult == null)
				return new List<OzExchange>();
			List<string> names = OzCurrencyManager.Instance.Select(x => x.Name);
			List<OzExchange> updatedExchanges = new List<OzExchange>();
			foreach (var item in ecbResult.Cubes)
				AddCurrencies(item, names, updatedExchanges);

			// The public Refresh saves here; the default-entry path only collects the rates.
			if (flag)
				base.Add(updatedExchanges);

			return updatedExchanges;
		}

		private void AddCurrencies(OzECB_Cubes item, List<string> currencies, List<OzExchange> items)
		{
			try
			{
				List<OzECB_Cube> cubes = item.Cubes.Where(x => currencies.Any(y => x.Currency == y)).ToList();

				// Every rate is derived from the HUF quote, so a day without it is skipped.
				OzECB_Cube huf = cubes.FirstOrDefault(x => x.Currency == "HUF");
				if (huf == null)
					return;

				// A bad Time string throws here, and the empty catch then skips that whole day.
				DateTime date = DateTime.Parse(item.Time);
				if(date == default(DateTime))
					return;

				foreach (OzECB_Cube cube in cubes)
				{
					AddIfNotExist(date, cube, huf, items);
				}
			}
			catch (Exception)
			{

			}
		}

		private void AddIfNotExist(DateTime date, OzECB_Cube currency, OzECB_Cube huf, List<OzExchange> items)
		{
			double rate = 0.0;
			string name = null;

			// The HUF cube itself gives the EUR rate: with HUF at 390 per euro, EUR is stored as
			// 390.
			if (currency.Currency == "HUF")
			{
				rate = currency.Rate;
				name = "EUR";
			}
			else
			{
				// Cross rate through the euro. For example, HUF 390 and USD 1.08 give 361.1111 HUF
				// per dollar after rounding.
				rate = huf.Rate / currency.Rate;
				name = currency.Currency;
			}

			rate = Math.Round(rate, 4);

			OzQuery<OzExchange> query = Select();
			// Skips a rate already stored for the same day, value and name; rates already
			// collected in items are not checked.
			if (query.Contains(x => x.ReferenceDate == date && x.Rate == rate && x.Name == name))
				return;

			OzExchange currencyExchange = new OzExchange();
			currencyExchange.ReferenceDate = date;
			currencyExchange.Rate = rate;
			currencyExchange.Name = name;

			items.Add(currencyExchange);
		}
	}
}
