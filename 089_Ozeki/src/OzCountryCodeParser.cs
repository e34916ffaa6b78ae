using System;
using System.Globalization;
using System.Linq;
using PhoneNumbers;

namespace Ozeki
{
    /// <summary>
    /// Finds the country and the area code of a phone number given in international form
    /// ("+36...", "0036..." or digits starting with the country prefix). The continent is the
    /// one of the number's world numbering zone (the first digit of the country prefix).
    /// </summary>
    public static class OzCountryCodeParser
    {
        private static readonly PhoneNumberUtil _util = PhoneNumberUtil.GetInstance();

        /// <summary>
        /// The country of the number and its area code (empty when the number has none), or
        /// null when no country is found.
        /// </summary>
        public static Tuple<OzCountryCode, string> GetCountryCodeAndAreaCodeByPhoneNumber(string phoneNumber)
        {
            if (string.IsNullOrWhiteSpace(phoneNumber))
                return null;

            string text = phoneNumber.Trim();
            if (text.StartsWith("00"))
                text = "+" + text.Substring(2);
            else if (!text.StartsWith("+"))
                text = "+" + text;

            PhoneNumber number;
            try
            {
                number = _util.Parse(text, null);
            }
            catch (NumberParseException)
            {
                return null;
            }

            string region = _util.GetRegionCodeForNumber(number);
            if (string.IsNullOrEmpty(region) || region == "ZZ" || region == "001")
                return null;

            string country = region;
            string alpha3 = "";
            try
            {
                var regionInfo = new RegionInfo(region);
                country = regionInfo.EnglishName;
                alpha3 = regionInfo.ThreeLetterISORegionName;
            }
            catch (ArgumentException)
            {
            }

            string language = string.Join(", ", CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Where(c => c.Name.EndsWith("-" + region, StringComparison.OrdinalIgnoreCase))
                .Select(c => c.Parent.EnglishName)
                .Distinct());

            var metadata = _util.GetMetadataForRegion(region);
            string countryPrefix = number.CountryCode.ToString();
            // Where the international prefix is a pattern, the preferred one is the dialled one.
            string exitPrefix = string.IsNullOrEmpty(metadata?.PreferredInternationalPrefix)
                ? metadata?.InternationalPrefix ?? "" : metadata.PreferredInternationalPrefix;
            var code = new OzCountryCode(getContinent(countryPrefix), country, countryPrefix,
                exitPrefix, region, alpha3, language);
            if (!string.IsNullOrEmpty(metadata?.NationalPrefix))
                code.TrunkPrefix.Add(metadata.NationalPrefix);

            string areaCode = "";
            int areaLength = _util.GetLengthOfGeographicalAreaCode(number);
            if (areaLength > 0)
            {
                areaCode = _util.GetNationalSignificantNumber(number).Substring(0, areaLength);
                code.Areas[areaCode] = country;
            }

            return new Tuple<OzCountryCode, string>(code, areaCode);
        }

        private static string getContinent(string countryPrefix)
        {
            switch (countryPrefix[0])
            {
                case '1': return "North America";
                case '2': return "Africa";
                case '3':
                case '4':
                case '7': return "Europe";
                case '5': return "South America";
                case '6': return countryPrefix == "61" || countryPrefix == "64" || countryPrefix.Length == 3 ? "Oceania" : "Asia";
                default: return "Asia";
            }
        }
    }
}
