/*
 * Represents a positive response with three slash-separated fields, ACK, MVP and SM. It can be
 * parsed from a field array or built from a transaction reference and an operation type.
 */
namespace Ozeki
{
    public class OzPDU_UCP_50_ResPositive : OzPDU_UCP_ResPositive
    {
        private string _ACK;
        private string _MVP;
        private string _SM;

        public OzPDU_UCP_50_ResPositive() { }

        /// <summary>
        /// Builds a fresh Presence map with ACK mandatory and with MVP and SM taking the caller's
        /// presence codes, then sets the header with R. ACK is always A. MVP and SM are assigned
        /// only when the given value is non-empty, and otherwise stay unset.
        /// </summary>
        public OzPDU_UCP_50_ResPositive(string trn, string OT,/*Presence:*/ string Presence_MVP, string Presence_SM,  /*Value:*/string Value_MVP, string Value_SM)
        {   
            this.Presence = new global::System.Collections.Generic.Dictionary<string, string>();
            this.setPDUHeader(trn, "R", OT);

            this.Presence.Add("ACK", "M");
            this.Presence.Add("MVP", Presence_MVP);
            this.Presence.Add("SM", Presence_SM);
            
            this.ignorePresence = false;

            this.ACK = "A";
            
            if (!string.IsNullOrEmpty(Value_MVP))
            {
                this.MVP = Value_MVP;
            }

            if (!string.IsNullOrEmpty(Value_SM))
            {
                this.SM = Value_SM;
            }
        }

        public override string ToPDUString()
        {
            // An unset field still leaves its slot, so ACK A with only SM "x" gives "A//x".
            return this.ACK + "/" + this.MVP + "/" + this.SM;
        }      

        protected override void SetValuesFromStrArray(OzLogSource logSource, string[] Values)
        {
            // A wrong count is only logged at Debug level. The fields that are present are still
            // read, and extras are ignored.
            if (Values.Length != 3)
            {
                OzLogger.Log(logSource, LogLevel.Debug, "For OzPDU_UCP_01_ResPositive, the number of fields must be 3, not " + Values.Length.ToString());
            }

            if (Values.Length != 0) this.ACK = Values[0];
            if (Values.Length > 1) this.MVP = Values[1];
            if (Values.Length > 2) this.SM = Values[2];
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

        public string MVP
        {
            get
            {
                if (this.getMember(this._MVP, "MVP") == "") return "";
                return this._MVP;
            }
            set
            {
                this._MVP = value;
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
