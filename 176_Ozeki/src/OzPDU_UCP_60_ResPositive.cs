/*
 * Holds an ACK/SM positive response that can be parsed from two fields or built from a transaction
 * reference, an operation type, and the SM presence code and value.
 */
namespace Ozeki
{
    public class OzPDU_UCP_60_ResPositive : OzPDU_UCP_ResPositive
    {
        private string _ACK;
        private string _SM;

        public OzPDU_UCP_60_ResPositive() { }

        /// <summary>
        /// Arguments come in the order trn, operation type, SM presence, SM value. ACK is mandatory
        /// and set to A, while SM is assigned only when value_SM is non-empty.
        /// </summary>
        public OzPDU_UCP_60_ResPositive(string trn, string oT, string presence_SM, string value_SM)
        {
            this.Presence = new global::System.Collections.Generic.Dictionary<string, string>();
            this.setPDUHeader(trn, "R", oT);

            this.Presence.Add("ACK", "M");
            this.Presence.Add("SM", presence_SM);

            this.ignorePresence = false;

            this.ACK = "A";
            if (!string.IsNullOrEmpty(value_SM))
            {
                this.SM = value_SM;
            }
        }

        public override string ToPDUString()
        {
            // Always two slots, so ACK A with SM unset gives "A/".
            return this.ACK + "/" + this.SM;
        }              

        protected override void SetValuesFromStrArray(OzLogSource logSource, string[] Values)
        {
            // A wrong count is only logged at Debug level, and parsing continues with the fields
            // present.
            if (Values.Length != 2)
            {
                OzLogger.Log(logSource, LogLevel.Debug, "For OzPDU_UCP_60_ResPositive, the number of fields must be 2, not " + Values.Length.ToString());
            }
            
            if (Values.Length > 0) this.ACK = Values[0];
            if (Values.Length > 1) this.SM = Values[1];            
        }

        public string SM
        {
            get
            {
                if (this.getMember(this._SM, "SM") == "") return "";
                return this._SM;
            }
            set
            {
                this._SM = value;
            }
        }

        public string ACK
        {
            get
            {
                if (this.getMember(this._ACK, "ACK") == "") return "";
                return this._ACK;
            }
            set
            {
                this._ACK = value;
            }
        }
    }
}
