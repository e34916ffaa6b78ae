/*
 * Holds the two fields of a positive UCP 01 response, ACK and SM. ToPDUString writes them as
 * "ACK/SM", and SetValuesFromStrArray reads them back from a two-item array. The getters return ""
 * when getMember gives "" and otherwise return the stored value, with no length checks.
 */
using Ozeki.Common;

namespace Ozeki
{
    public class OzPDU_UCP_01_ResPositive : OzPDU_UCP_ResPositive
    {
        #region PRIVATE VARS
        private string _ACK;
        private string _SM;
        #endregion PRIVATE VARS

        #region PDU Generation

        public override string ToPDUString()
        {
            // For example, ACK "A" and SM "3620123:0101121200" give "A/3620123:0101121200".
            return ACK + "/" + SM;
        }

        protected override void SetValuesFromStrArray(OzLogSource logSource, string[] Values)
        {
            // A wrong field count is only logged; whatever values are present are still assigned
            // in order.
            if (Values.Length != 2)
                OzLogger.Log(logSource, LogLevel.ERROR, "For OzPDU_UCP_01_ResPositive, the number of fields must be 2, not " + Values.Length.ToString());
            if (Values.Length > 0)
                ACK = Values[0];
            if (Values.Length > 1)
                SM = Values[1];
        }
        #endregion PDU Generation








        #region GETTERS & SETTERS
        public string SM
        {
            get
            {
                if (getMember(_SM, "SM") == "") return "";
                return _SM;
            }
            set { _SM = value; }
        }

        public string ACK
        {
            get
            {
                if (getMember(_ACK, "ACK") == "") return "";
                return (_ACK);
            }
            set { _ACK = value; }
        }

        #endregion GETTERS & SETTERS
    }
}
