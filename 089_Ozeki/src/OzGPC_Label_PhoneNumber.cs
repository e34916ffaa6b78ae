/*
 * Shows a phone number as a horizontal list: a 16x16 flag icon followed by a label, with a tooltip
 * giving continent, country and official languages. The constructor normalizes the text and looks
 * up the country through OzCountryCodeParser. On a match it picks the flag named by the two-letter
 * code and regroups the digits with spaces. Short or unmatched numbers get a generic icon with an
 * Unknown tooltip. The static CreateImage builds the icon and is also used by the phone number
 * editor.
 */
using Ozeki.Libs.Rapid;
using System;
using System.Text.RegularExpressions;

namespace Ozeki
{
    /// <summary>
    /// Phone number with flag image and country details
    /// </summary>
    [OzA_NiceTypeName("Phone number")]
    [OzA_SelectableDisplay]
    public class OzGPC_Label_PhoneNumber : OzGPC_List
    {
        /// <summary>
        /// Path pattern for flag images; the placeholder takes a two-letter country code or the
        /// names "none" or "phone".
        /// </summary>
        public const string FlagPaths = "Flags/{0}.png";
        private bool _isFormatting;
        private bool _inited = false;

        /// <summary>
        /// Holds the shown number; stays null when the constructor got null or empty text.
        /// </summary>
        internal OzGPC_Label LabelBox
        {
            get;
            set;
        }

        public string Continent
        {
            get
            {
                // Parses LabelBox.Text again on every read, as do the three getters below; Item1
                // of the returned tuple is the country record.
                return OzCountryCodeParser.GetCountryCodeAndAreaCodeByPhoneNumber(LabelBox.Text).Item1.Continent;
            }
        }

        public string Country
        {
            get
            {
                return OzCountryCodeParser.GetCountryCodeAndAreaCodeByPhoneNumber(LabelBox.Text).Item1.Country;
            }
        }

        public string CountryCode
        {
            get
            {
                return OzCountryCodeParser.GetCountryCodeAndAreaCodeByPhoneNumber(LabelBox.Text).Item1.Alpha2CountryCode;
            }
        }

        public string Language
        {
            get
            {
                return OzCountryCodeParser.GetCountryCodeAndAreaCodeByPhoneNumber(LabelBox.Text).Item1.Language;
            }
        }

        /// <summary>
        /// Indexing reaches the base list only after the constructor built the flag and label,
        /// since an instance created with empty text has no children.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            if (_inited)
            {
                base.IndexB(r);
            }
        }

        /// <summary>
        /// Phone number with flag image and country details
        /// </summary>
        public OzGPC_Label_PhoneNumber() : this(string.Empty)
        {

        }

        /// <summary>
        /// Phone number with flag image and country details
        /// </summary>
        /// <param name="text">The phone number</param>
        public OzGPC_Label_PhoneNumber(string text)
        {
            this.Orientation = OzListItemType.Horizontal;
            this.ItemDistance = "0";
            _isFormatting = true;

            if (!string.IsNullOrEmpty(text))
            {
                this._inited = true;
                // Keeps a leading plus and drops every other non-digit, so "+36 (20) 555-6666"
                // becomes "+36205556666" and "06-20/555" becomes "0620555".
                text = text[0] == '+' ? "+" + Regex.Replace(text, "[^0-9]", "") : Regex.Replace(text, "[^0-9]", "");
                LabelBox = new OzGPC_Label();
                OzGPC_Image flagImage = null;
                Tuple<OzCountryCode, string> countryCode = null;
                LabelBox.Text = text;

                // After normalization a plus can only sit at index 0, so both branches mean fewer
                // than six digits, and such numbers skip the country lookup; "+3620" and "12345"
                // both land here.
                if ((text.IndexOf('+') != -1 && text.Length < 7) || (text.IndexOf('+') == -1 && text.Length < 6))
                {
                    // The text is empty here only when the input had no digits and no leading
                    // plus, such as "abc"; that case shows the "none" icon, which gets no tooltip.
                    if (text == string.Empty)
                    {
                        flagImage = CreateImage(string.Format(FlagPaths, "none"), countryCode);
                    }
                    else
                    {
                        flagImage = CreateImage(string.Format(FlagPaths, "phone"), countryCode);
                    }

                    this.AddItems(new OzGPC[] { flagImage, LabelBox });

                    return;
                }

                countryCode = OzCountryCodeParser.GetCountryCodeAndAreaCodeByPhoneNumber(text);

                if (countryCode != null)
                {
                    flagImage = CreateImage(string.Format(FlagPaths, countryCode.Item1.Alpha2CountryCode), countryCode);

                    // _isFormatting is set true above, so a matched number is regrouped, e.g.
                    // "+36205556666" is shown as "+36 20 555 6666".
                    if (_isFormatting)
                    {
                        LabelBox.Text = FormatPhoneNumber(text);
                    }
                }
                else
                {
                    // No country matched, so the generic phone icon gets an Unknown tooltip and
                    // the digits stay ungrouped.
                    flagImage = CreateImage(string.Format(FlagPaths, "phone"), countryCode);
                }
                this.AddItems(new OzGPC[] { flagImage, LabelBox });
            }
        }


        /// <summary>
        /// The plus is stripped before grouping because the grouping rules count digits only, then
        /// it is put back in front.
        /// </summary>
        private static string FormatPhoneNumber(string phoneNumber)
        {
            if(phoneNumber[0] == '+')
            {
                return "+" + isPlusPhoneNumber(Regex.Replace(phoneNumber, "[^0-9]", ""));
            }

            return isPlusPhoneNumber(phoneNumber);
        }

        /// <summary>
        /// Picks a grouping by digit count; lengths outside 7 to 13 come back unchanged. Eleven
        /// digits split 1-3-3-4 when starting with 1 ("12025550123" to "1 202 555 0123") and
        /// 2-2-3-4 otherwise ("36205556666" to "36 20 555 6666").
        /// </summary>
        private static string isPlusPhoneNumber(string phoneNumber)
        {
            Regex regex = null;
            string replacement = "";

            switch (phoneNumber.Length)
            {
                case 7:
                    regex = new Regex(@"(\d{3})(\d{4})");
                    replacement = "$1 $2";
                    break;

                case 8: 
                    regex = new Regex(@"(\d{3})(\d{2})(\d{3})");
                    replacement = "$1 $2 $3";
                    break;

                case 9:
                    regex = new Regex(@"(\d{4})(\d{1})(\d{2})(\d{2})");
                    replacement = "$1 $2 $3 $4";
                    break;

                case 10: 
                    regex = new Regex(@"(\d{3})(\d{3})(\d{4})");
                    replacement = "$1 $2 $3";
                    break;

                case 11:
                    if (phoneNumber.StartsWith("1"))
                    {
                        regex = new Regex(@"(\d{1})(\d{3})(\d{3})(\d{4})");
                    }
                    else
                    {
                        regex = new Regex(@"(\d{2})(\d{2})(\d{3})(\d{4})");
                    }
                    replacement = "$1 $2 $3 $4";
                    break;

                case 12:
                    regex = new Regex(@"(\d{2})(\d{3})(\d{3})(\d{4})");
                    replacement = "$1 $2 $3 $4";
                    break;

                case 13:
                    regex = new Regex(@"(\d{2})(\d{3})(\d{4})(\d{4})");
                    replacement = "$1 $2 $3 $4";
                    break;

                default: 
                    return phoneNumber;
            }

            // Each pattern's groups add up to the full length, so its one match covers the whole
            // string.
            return regex.Replace(phoneNumber, replacement);
        }

        /// <summary>
        /// Attaches a tooltip list holding the country's details when a match is passed, and
        /// Unknown entries when it is null. The "none" flag path gets no tooltip at all.
        /// </summary>
        public static OzGPC_Image CreateImage(string path, Tuple<OzCountryCode, string> country)
        {
            OzGPC_Image image = new OzGPC_Image(path);
            image.Class = "Icon16x16";
            OzGPC_UL ul = new OzGPC_UL(OzGPC_UL.Mode.UL);

            if (country != null)
            {
                ul.AddItem("Continent: " + country.Item1.Continent);

                ul.AddItem("Country: " + country.Item1.Country);

                ul.AddItem("Official languages: " + country.Item1.Language);

                OzGPCEx_ToolTip.AddToolTip(image, ul);

                return image;
            }

            if (path != string.Format(FlagPaths, "none"))
            {
                ul.AddItem("Continent: Unknown");

                ul.AddItem("Country: Unknown");

                ul.AddItem("Official languages: Unknown");

                OzGPCEx_ToolTip.AddToolTip(image, ul);
            }

            return image;
        }

        /// <summary>
        /// Converts the value of the LabelBox.
        /// </summary>
        /// <returns>The value of the LabelBox</returns>
        public override string ToString()
        {
            if (LabelBox == null)
            {
                return string.Empty;
            }

            return LabelBox.ToString();
        }

        /// <summary>
        /// IsDisposed is checked before and again inside the SYNC lock, so two concurrent calls
        /// dispose the label only once before the base list releases the rest.
        /// </summary>
        public override void Dispose()
        {
            if(this.IsDisposed)
            {
                return;
            }

            lock(this.SYNC)
            {
                if(this.IsDisposed)
                {
                    return;
                }

                if(LabelBox != null)
                {
                    LabelBox.Dispose();
                    LabelBox = null;
                }

                base.Dispose();
            }
        }
    }
}
