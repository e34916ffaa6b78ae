/*
 * Offers a fixed list of cleanup spans, from one hour to one year, for TimeSpan settings. Each
 * option's key is the TimeSpan's hash code as text. ConvertValueToString uses the same conversion,
 * so a stored value selects its matching option.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Ozeki
{
	public class OzGPC_CleanupIntervalCombo : OzGPC_ComboBox<TimeSpan>
	{
		public OzGPC_CleanupIntervalCombo() : base()
		{
		}

		public OzGPC_CleanupIntervalCombo(string name, string nullOptionName = null) : base(name, nullOptionName)
		{

		}

		/// <summary>
		/// The filter argument is ignored; the full list is always added.
		/// </summary>
		protected override void FillOptions(Expression<Func<TimeSpan, bool>> filter = null)
		{
			var defaultOptions = DefaultOptions();
			foreach (var option in defaultOptions)
				AddOption(option);
		}

		private List<OzGPC_Option> DefaultOptions()
		{
			// A month counts as 30 days and a year as 365 days here.
			return new List<OzGPC_Option>()
			{
				CreateOption(TimeSpan.FromHours(1),   "1 hour"),
				CreateOption(TimeSpan.FromHours(5),   "5 hours"),
				CreateOption(TimeSpan.FromDays(1),    "1 day"),
				CreateOption(TimeSpan.FromDays(3),    "3 days"),
				CreateOption(TimeSpan.FromDays(7),    "1 week"),
				CreateOption(TimeSpan.FromDays(30),   "1 month"),
				CreateOption(TimeSpan.FromDays(60),   "2 months"),
				CreateOption(TimeSpan.FromDays(90),   "3 months"),
				CreateOption(TimeSpan.FromDays(180),  "6 months"),
				CreateOption(TimeSpan.FromDays(365),  "1 year")
			};
		}

		private OzGPC_Option CreateOption(TimeSpan value, string label)
		{
			var val = value.GetHashCode().ToString();

			return new OzGPC_Option(label, val)
			{
				Object = value
			};
		}

		protected override string ConvertValueToString(TimeSpan value)
		{
			return value.GetHashCode().ToString();
		}
	}
}
