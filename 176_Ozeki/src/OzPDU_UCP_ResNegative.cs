/*
 * Represents a negative response with OR "R" and data fields NAcK, EC and SM. The constructors set
 * the header and a presence table in which NAcK and EC are mandatory and SM optional. An unset SM
 * therefore renders as empty text, giving "N/02/" and, after BuildPDU with TRN "01" and OT "51",
 * "01/00022/R/51/N/02//" plus checksum.
 */
using System;
using System.Collections.Generic;
namespace Ozeki
{
    public class OzPDU_UCP_ResNegative : OzPDU_UCP_Res
    {
        //Negative Response (R)
        //Mandatory
        private string _NAcK;
        private string _EC;

        //Optional
        private string _SM;

        /// <summary>
        /// Keeps the base's empty presence table, so every field reads as empty until
        /// SetValuesFromStringArray turns the checks off.
        /// </summary>
        public OzPDU_UCP_ResNegative() : base()
        {
        }

        /// <summary>
        /// Pads the numeric code to at least two digits, so 2 becomes "02". A three-digit code
        /// passes here but makes the EC getter throw.
        /// </summary>
        public OzPDU_UCP_ResNegative(string trn, string oT, int value_EC, string value_SM)
            : this(trn, oT, value_EC.ToString().PadLeft(2, '0'), value_SM)
        {
        }

        public OzPDU_UCP_ResNegative(string trn, string oT, string value_EC, string value_SM)
        {
            setPDUHeader(trn, "R", oT);

            this.Presence = new Dictionary<string, string>();
            this.Presence.Add("NAcK", "M");
            this.Presence.Add("EC", "M");
            this.Presence.Add("SM", "O");

            this.ignorePresence = false;

            this.NAcK = "N";

            // A null or empty code falls back to "00". SM is stored only when non-empty; otherwise
            // it stays null and reads as "" because it is optional.
            if (!string.IsNullOrEmpty(value_EC))
            {
                this.EC = value_EC;
            }
            else
            {
                this.EC = "00";
            }

            if(!string.IsNullOrEmpty(value_SM))
            {
                this.SM = value_SM;
            }
        }

        public string SM
        {
            get
            {
                if (getMember(this._SM, "SM") == "")
                {
                    return "";
                }
                return (this._SM);
            }
            set { this._SM = value; }
        }

        public string EC
        {
            get
            {
                if (getMember(this._EC, "EC") == "")
                {
                    return "";
                }
                // The length check runs on read; the setter stores any value.
                if (this._EC.Length > 2)
                {

                    throw new Exception("EC");

                }
                return (this._EC);
            }
            set { this._EC = value; }
        }

        public string NAcK
        {
            get
            {
                if (getMember(this._NAcK, "NAcK") == "")
                {
                    return "";
                }
                return (this._NAcK);
            }
            set { this._NAcK = value; }
        }

        public override string ToPDUString()
        {
            return this.NAcK + SEPARATOR + this.EC + SEPARATOR + this.SM;
        }

        /// <summary>
        /// Logs an error for a count other than three but still assigns the fields present.
        /// </summary>
        protected override void SetValuesFromStrArray(OzLogSource logSource, string[] Values)
        {
            if (Values.Length != 3)
            {
                OzLogger.Log(logSource, LogLevel.ERROR, "For OzPDU_UCP_ResNegative, the number of fields must be 3, not " + Values.Length);
            }

            if (Values.Length > 0) this.NAcK = Values[0];
            if (Values.Length > 1) this.EC = Values[1];
            if (Values.Length > 2) this.SM = Values[2];
        }
    }
}
