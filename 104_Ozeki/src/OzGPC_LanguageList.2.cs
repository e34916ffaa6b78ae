/*
 * Fills a combo box with a "--Please select--" option that has an empty value, then the installed
 * UI culture's English name, then English names of the neutral cultures sorted alphabetically.
 */
using Ozeki;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ozeki
{
    public class OzGPC_LanguageList : OzGPC_ComboBox
    {
		private CultureInfo localLang = CultureInfo.InstalledUICulture;

        public OzGPC_LanguageList() {
            List<string> names = new List<string>();

			Regex regex = new Regex(@"([\w+\s*\.*]+\))");
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.NeutralCultures))
			{
				Match parentheses = regex.Match(culture.EnglishName);
                // val is the first parenthesised run in the English name, without its closing
                // bracket, or "NA" when there is none; e.g. "Chinese (Simplified)" gives
                // "Simplified".
                string val = (parentheses.Value.Length == 0 ? "NA" : parentheses.Value.Substring(0, parentheses.Value.Length - 1)).Trim();
                if (!names.Contains(val))
					names.Add(culture.EnglishName);
			}
			names = names.OrderBy(s => s).ToList();

            
            this.AddOption(string.Empty, "--Please select--");
			this.AddOption(localLang.EnglishName);
			if (names != null)
				foreach (string name in names)
					this.AddOption(name);
        }
    }
}
