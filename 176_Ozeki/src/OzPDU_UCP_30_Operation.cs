/*
 * Holds the AdC and PID fields of a UCP 30-family operation, written as "AdC/PID" and read back
 * from a two-item array. The AdC getter allows at most 16 characters. The PID getter allows at
 * most four characters and left-pads the value with zeros.
 */
using System;
using Ozeki.Common;

namespace Ozeki
{
    public class OzPDU_UCP_30_Operation : OzPDU_UCP_Ot
    {
        #region PRIVATE VARS
        private string _AdC;
        private string _PID;

        #endregion PRIVATE VARS

        #region PDU Generation

        public override string ToPDUString()
        {
            return AdC + "/" + PID;
        }

        protected override void SetValuesFromStrArray(OzLogSource logSource, string[] Values)
        {
            // Only logged: with a single value, AdC is set and PID stays unset.
            if (Values.Length != 2)
                OzLogger.Log(logSource, LogLevel.ERROR, "For  OzPDU_UCP_30_Operation , the number of fields must be 2, not " + Values.Length.ToString());

            if (Values.Length > 0)
                AdC = Values[0];
            if (Values.Length > 1)
                PID = Values[1];
        }
        #endregion PDU Generation


        #region GETTERS & SETTERS
        public string PID
        {
            get
            {
                if (getMember(_PID, "PID") == "") return "";
                if (_PID.Length > 4) throw new Exception("PID");
                // For example, a stored "39" is returned as "0039", while "12345" throws.
                return _PID.PadLeft(4, '0');

            }

            set { _PID = value; }
        }

        public string AdC
        {
            get
            {
                if (getMember(_AdC, "AdC") == "") return "";
                if (_AdC.Length > 16) throw new Exception("AdC " + _AdC);
                return (_AdC);
            }
            set { _AdC = value; }
        }
        #endregion GETTERS & SETTERS
    }
}
