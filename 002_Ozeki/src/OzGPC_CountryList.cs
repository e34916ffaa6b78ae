/*
 * Provides country pickers and a check for them: a combo box filled from the system's specific
 * cultures, a validator that rejects an empty or placeholder choice, and a combo over the
 * OzCountryManager items that maps the null option to Hungary.
 */
using Ozeki;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ozeki {
    #region OzGPC_CountryList

    public class OzGPC_CountryList : OzGPC_ComboBox {
        public OzGPC_CountryList(): base() {
            // Get every Culture from the system that are specific
            var cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures).ToList();
            var countries = new List<string>();

            // Create the regex to delete the language type from the Culture 'English (United States)'
            Regex reg = new Regex(@"([\w+\s*\.*]+\))");

            foreach (var culture in cultures) {
                // For a culture named "English (United States)", the regex first matches "United
                // States)", and dropping the last character gives "United States". A name with no
                // parenthesised part yields an empty match and becomes "NA".
                Match match = reg.Match(culture.EnglishName);
                string countryName = (match.Value.Length == 0 ? "NA" : match.Value.Substring(0, match.Value.Length - 1)).Trim();
                // Cause a country can be repeated in different forms, such as China(PRC) and China we have to remove the duplications
                if (!countries.Contains(countryName)) {
                    countries.Add(countryName);
                }
            }

            // Sorting runs after deduplication with the default string comparer, so each country
            // name appears once, in alphabetical order.
            var countryList = countries.OrderBy(s => s).ToList();

            // Construct the combo list
            Model.Name = "cb";
            Model.Options = new List<OzGPC_Option>();
            Model.Required = string.Empty;
            JS.Script.InitScript(OzScriptType.OnChange);
            JS.Script.OnChange.Function = new OzJSFunction("ComboSelectChanged(this);");

            // The placeholder, with an empty value, is added before any country option.
            AddOption(string.Empty, "--Please select--");

            if (countryList != null) {
                foreach (string country in countryList) {
                    AddOption(country);
                }
            }
        }
    }
    #endregion
    #region OzValidator_CountryList

    public class OzValidator_CountryList : OzValidator {
        public override string LongDescription {
            get {
                return "Please select a country.";
            }
        }

        protected override bool Validation(
            OzHttpRequestParams request,
            object sender,
            object param,
            out string errorMessage
        ) {
            errorMessage = "";
            // Passes only when the text of param is non-empty and is not exactly "Please select",
            // so the combo's empty placeholder value fails.
            return param.ToString().Length > 0 && !param.ToString().Equals("Please select");
        }
    }
    #endregion
    #region OzGPC_CountryCombo

    [OzA_NiceTypeName("Country")]
    [OzA_SelectableInput(typeof(string))]
    public class OzGPC_CountryCombo : OzGPC_ComboBox4GlobalItemManager<OzCountry> {
        public OzGPC_CountryCombo(): base() {
        }

        protected override void SetSelected(string value) {
            // The "nulloption" value is replaced by the ID of the country named Hungary when that
            // lookup returns one; otherwise the value goes to the base method unchanged.
            if (value == "nulloption") {
                var hungaryID = OzCountryManager.Instance
                    .Select()
                    .SingleOrDefault(x => x.Name == "Hungary", x => x.ID);

                if (hungaryID != null) {
                    value = hungaryID;
                }
            }
            base.SetSelected(value);
        }
    }
    #endregion
}
