/*
 * Holds the two fields of a positive response, ACK and SM, reading them from a split field array
 * and joining them back with a slash.
 */
namespace Ozeki
{
    public class OzPDU_UCP_30_ResPositive : OzPDU_UCP_ResPositive
    {
        private string _ACK;
        private string _SM;

        public override string ToPDUString()
        {
            // An unset SM still leaves its slot, so ACK "A" with no SM gives "A/".
            return this.ACK + "/" + this.SM;
        }                

        protected override void SetValuesFromStrArray(OzLogSource logSource, string[] Values)
        {
            // A wrong field count is only logged at Debug level. Parsing still takes whatever
            // fields exist and ignores any beyond the second.
            if (Values.Length != 2)
            {
                OzLogger.Log(logSource, LogLevel.Debug, "For OzPDU_UCP_30_ResPositive , the number of fields must be 2, not " + Values.Length.ToString());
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
