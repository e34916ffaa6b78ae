/*
 * Models the fields of a UCP 01 operation: recipient AdC, originator OAdC, AC, message type MT,
 * and either a numeric message NMsg or an alphanumeric AMsg. ToPDUString joins the fields with '/'
 * and picks the message field by MT. SetValuesFromStrArray fills the fields back from an already
 * split array. Most getters run the stored value through getMember and return "" when it gives "".
 * Otherwise they throw when a length limit or the MT pairing is broken, so building a PDU string
 * can throw. getDecodedMsg reads the backing fields directly and turns AMsg back from IRA form.
 */
using System;
using Ozeki.Common;

namespace Ozeki
{
    public class OzPDU_UCP_01_Operation : OzPDU_UCP_Ot
    {
        #region PRIVATE VARS
        private string _AdC;

        private string _OAdC;

        private string _MT;

        private string _NMsg;

        private string _AMsg;
        #endregion PRIVATE VARS 

        #region PDU Generation

        /// <summary>
        /// For example, AdC "0612345", empty OAdC and AC, MT "3" and AMsg "41" give
        /// "0612345///3/41". Any MT other than "2" or "3" ends with a trailing slash and no
        /// message.
        /// </summary>
        public override string ToPDUString()
        {
            if (MT == "2")
            {
                return AdC + "/" + OAdC + "/" + AC + "/" + MT + "/" + NMsg;
            }
            else if (MT == "3")
            {
                return AdC + "/" + OAdC + "/" + AC + "/" + MT + "/" + AMsg;
            }
            return AdC + "/" + OAdC + "/" + AC + "/" + MT + "/";
        }

        protected override void SetValuesFromStrArray(OzLogSource logSource, string[] Values)
        {
            // A wrong field count is only logged; parsing goes on with what is there. With four
            // values, for example, no message field is set.
            if (Values.Length != 5)
                OzLogger.Log(logSource, LogLevel.ERROR, "For OzPDU_UCP_01_Operation, the number of fields must be 5, not " + Values.Length.ToString());
            if(Values.Length > 0)
                AdC = Values[0];
            if(Values.Length > 1)
                OAdC = Values[1];
            if (Values.Length > 2)
                AC = Values[2];
            if(Values.Length > 3)
                MT = Values[3];
            if (Values.Length > 4)
            {
            // MT is read through its getter, which throws if Values[3] is longer than one
            // character.
            if (MT == "2")
                NMsg = Values[4];
            else if (MT == "3")
                    AMsg = Values[4];
            }
        }
        #endregion PDU Generation




        #region GETTERS & SETTERS
        public string AMsg
        {
            get
            {
                // The result of getMember is only compared with ""; what is returned is the
                // backing field.
                if (getMember(_AMsg, "AMsg") == "") return "";
                // AMsg is accepted only with MT "3" and up to 640 characters.
                if (_MT != "3") throw new Exception("AMsg");
                if (_AMsg.Length > 640) throw new Exception("AMsg");
                return _AMsg;
            }
            set { _AMsg = value; }
        }

        public string NMsg
        {
            get
            {
                if (getMember(_NMsg, "NMsg") == "") return "";
                // NMsg is accepted only with MT "2" and up to 160 characters.
                if (_MT != "2") throw new Exception("NMsg");
                if (_NMsg.Length > 160) throw new Exception("NMsg");
                return _NMsg;
            }
            set { _NMsg = value; }
        }

        public string MT
        {
            get
            {
                if (getMember(_MT, "MT") == "") return "";
                if (_MT.Length > 1) throw new Exception("MT");
                return _MT;
            }
            set { _MT = value; }
        }

        /// <summary>
        /// Unlike the other getters, this one skips getMember and the length checks. For any MT
        /// other than "2" or "3" it still tries to decode AMsg.
        /// </summary>
        public string getDecodedMsg
        {
            get
            {
                if (_MT == "2")
                    return _NMsg ?? "";
                else if (_MT == "3")
                    if (_AMsg != null)
                        return OzPDU_UCP_IRAEncoder.DecodeFromIRA(_AMsg);
                    else
                        return "";
                else
                {
                    if (_AMsg != null)
                        return OzPDU_UCP_IRAEncoder.DecodeFromIRA(_AMsg);
                    else
                        return "";
                }

            }
        }

        public string AC
        {
            get;
            set;
        }

        public string OAdC
        {
            get
            {
                if (getMember(_OAdC, "OAdC") == "") return "";
                // Addresses are limited to 16 characters; the AdC getter below also puts the
                // offending value into the exception message.
                if (_OAdC.Length > 16) throw new Exception("OAdC");
                return (_OAdC);
            }
            set { _OAdC = value; }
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
