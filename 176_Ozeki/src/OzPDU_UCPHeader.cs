/*
 * Holds the four header fields and renders them joined by '/', as in "01/00022/R/51". All four are
 * mandatory, so with checks on, a getter throws for a field that was never set. Values are checked
 * and normalised when read, not when written. OzPDU_UCP.setPDUHeader and BuildPDU fill the fields,
 * and SetValuesFromStrArray fills them from split text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
namespace Ozeki
{
    /// <summary>
    /// OzPDU_UCPHeader class defines the OzPDU_UCPHeader object which consists of: TRN, LEN, OR and OT objects.
    /// </summary>
    public class OzPDU_UCPHeader : OzPDU_UCPBase
    {
        private string _TRN;
        private string _LEN;
        private string _OR;
        private string _OT;

        public OzPDU_UCPHeader()
        {
            this.Presence = new Dictionary<string, string>();
            this.Presence.Add("TRN", "M");
            this.Presence.Add("LEN", "M");
            this.Presence.Add("OR", "M");
            this.Presence.Add("OT", "M");
        }

        public string ToPDUString()
        {
            return this.TRN + OzPDU_UCP.SEPARATOR + this.LEN + OzPDU_UCP.SEPARATOR + this.OR + OzPDU_UCP.SEPARATOR + this.OT;
        }

        /// <summary>
        /// Logs an error when the count is not four but still assigns the fields present; extra
        /// values are ignored.
        /// </summary>
        protected override void SetValuesFromStrArray(OzLogSource logSource, string[] Values)
        {
            if (Values.Length != 4)
            {
                OzLogger.Log(logSource, LogLevel.ERROR, "For OzPDU_UCPHeader, the number of fields must be 4, not " + Values.Length);
            }

            if (Values.Length > 0) this.TRN = Values[0];
            if (Values.Length > 1) this.LEN = Values[1];
            if (Values.Length > 2) this.OR = Values[2];
            if (Values.Length > 3) this.OT = Values[3];
        }

        public string OT
        {
            get
            {
                // Values longer than two characters throw; shorter ones are left-padded with '0',
                // so "1" reads as "01".
                if (getMember(this._OT, "OT") == "")
                {
                    return "";
                }

                if (this._OT.Length > 2)
                {
                    throw new Exception("OT");
                }

                return this._OT.PadLeft(2, '0');
            }
            set { this._OT = value; }
        }

        public string OR
        {
            get
            {
                if (getMember(this._OR, "OR") == "")
                {
                    return "";
                }

                // Accepts "o" or "r" in either case and returns it uppercased; anything else
                // throws.
                if ((this._OR.ToUpper(CultureInfo.InvariantCulture) == "O"))
                {
                    return "O";
                }
                else if (this._OR.ToUpper(CultureInfo.InvariantCulture) == "R")
                {
                    return "R";
                }

                throw new Exception("OR");
            }
            set { this._OR = value; }
        }

        public string LEN
        {
            get
            {
                if (getMember(this._LEN, "LEN") == "")
                {
                    return "";
                }

                // Up to five characters, left-padded with '0', so "22" reads as "00022".
                if (this._LEN.Length > 5)
                {
                    throw new Exception("LEN");
                }

                return this._LEN.PadLeft(5, '0');
            }
            set { this._LEN = value; }
        }

        public string TRN
        {
            get
            {
                if (getMember(this._TRN, "TRN") == "")
                {
                    return "";
                }
                if (this._TRN.Length > 2)
                {
                    throw new Exception("TRN");
                }
                return this._TRN.PadLeft(2, '0');
            }
            set { _TRN = value; }
        }
    }
}
