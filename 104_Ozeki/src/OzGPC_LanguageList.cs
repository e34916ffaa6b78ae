/*
 * Combo box of neutral culture names, placed after a placeholder option and the installed UI
 * culture's English name, sorted alphabetically.
 */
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

        public OzGPC_LanguageList()
        {
            var langs = new List<string>();

            var regex = new Regex(@"([\w+\s*\.*]+\))");
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.NeutralCultures))
            {
                var match = regex.Match(culture.EnglishName);

                // The regex takes the run of text that ends at a closing parenthesis, which
                // excludes '(' and commas. "Chinese (Simplified)" gives "Simplified)", trimmed to
                // "Simplified", and a name without parentheses gives "NA". The full English name
                // is added when langs does not already contain this extracted text.
                var name = (match.Value.Length == 0 ? "NA" : match.Value[..^1]).Trim();
                if (!langs.Contains(name))
                {
                    langs.Add(culture.EnglishName);
                }
            }

            langs = langs.OrderBy(s => s).ToList();

            AddOption(string.Empty, "--Please select--");

            AddOption(localLang.EnglishName);

            if (langs == null) return;

            foreach (var d in langs)
            {
                AddOption(d);
            }
        }
    }
}
