/*
 * Holds the twelve slash-separated fields of a type-60 operation as strings, parsing them from an
 * array and writing them back in the same order. SetValuesFromStrArray fills fields by position
 * and ToPDUString joins them with '/', so the index order in both must stay matched. Setters store
 * any value unchecked, and length limits apply only when a getter reads a field. An over-long
 * value therefore fails when the PDU string is built, not when it is assigned.
 */
using System;
using System.Collections.Generic;

namespace Ozeki
{
    public class OzPDU_UCP_60_Operation : OzPDU_UCP_Ot
    {
        /// <summary>
        /// Reads every field through its getter, so any field over its limit throws here. Twelve
        /// fields joined this way always give eleven slashes, with RES1 last.
        /// </summary>
        public override string ToPDUString()
        {
            return OAdC + '/' + OTON + '/' + ONPI + '/' + STYP + '/' + PWD + '/' + NPWD + '/' + VERS + '/' + LAdC + '/' + LTON + '/' + LNPI + '/' + OPID + '/' + RES1;
        }
        protected override void SetValuesFromStrArray(OzLogSource logSource, string[] Values)
        {
            // A wrong count only logs a warning, and parsing continues with whatever values are
            // present.
            if (Values.Length != 12)
                OzLogger.Log(logSource, LogLevel.Warning, "For OzPDU_UCP_60_Operation, the number of fields must be 12, not " + Values.Length);

            // Each assignment is guarded by the array length, so a short array leaves later fields
            // at their previous values and entries past index 11 are ignored. For example, 10
            // values set OAdC through LNPI and keep OPID and RES1 unchanged.
            if (Values.Length > 0) OAdC = Values[0];
            if (Values.Length > 1) OTON = Values[1];
            if (Values.Length > 2) ONPI = Values[2];
            if (Values.Length > 3) STYP = Values[3];
            if (Values.Length > 4) PWD = Values[4];
            if (Values.Length > 5) NPWD = Values[5];
            if (Values.Length > 6) VERS = Values[6];
            if (Values.Length > 7) LAdC = Values[7];
            if (Values.Length > 8) LTON = Values[8];
            if (Values.Length > 9) LNPI = Values[9];
            if (Values.Length > 10) OPID = Values[10];
            if (Values.Length > 11) RES1 = Values[11];
        }

        /// <summary>
        /// These backing fields hold raw values without validation; the properties below check
        /// lengths on read.
        /// </summary>
        private string _OAdC;
        private string _OTON;
        private string _ONPI;
        private string _STYP;
        private string _PWD;
        private string _NPWD;
        private string _VERS;
        private string _LAdC;
        private string _LTON;
        private string _LNPI;
        private string _OPID;
        private string _RES1;
        /// <summary>
        /// OAdC (optional) Originator address
        /// </summary>
        public string OAdC
        {
            // Returns empty when getMember yields an empty string, skipping the length check;
            // otherwise a value over 16 characters throws an Exception carrying the field name.
            get { if (getMember(_OAdC, "OAdC") == "") return ""; if (_OAdC.Length > 16) throw new Exception("OAdC"); return _OAdC; }
            set { _OAdC = value; }
        }
        /// <summary>
        /// OTON - Originator TON
        /// </summary>
        public string OTON
        {
            // Follows the same pattern as OAdC with a one-character limit, which OTON, ONPI, STYP,
            // LTON and LNPI all share.
            get { if (getMember(_OTON, "OTON") == "") return ""; if (_OTON.Length > 1) throw new Exception("OTON"); return _OTON; }
            set { _OTON = value; }
        }
        /// <summary>
        /// ONPI - Originator NPI
        /// </summary>
        public string ONPI
        {
            get { if (getMember(_ONPI, "ONPI") == "") return ""; if (_ONPI.Length > 1) throw new Exception("ONPI"); return _ONPI; }
            set { _ONPI = value; }
        }
        /// <summary>
        /// STYP - Submit type
        /// </summary>
        public string STYP
        {
            get { if (getMember(_STYP, "STYP") == "") return ""; if (_STYP.Length > 1) throw new Exception("STYP"); return _STYP; }
            set { _STYP = value; }
        }
        /// <summary>
        /// PWD (optional) password
        /// </summary>
        public string PWD
        {
            // PWD, NPWD and RES1 have no length limit, so their getters only pass the value
            // through getMember.
            get { if (getMember(_PWD, "PWD") == "") return ""; return _PWD; }
            set { _PWD = value; }
        }
        /// <summary>
        /// NPWD (optional) new password
        /// </summary>
        public string NPWD
        {
            get { if (getMember(_NPWD, "NPWD") == "") return ""; return _NPWD; }
            set { _NPWD = value; }
        }
        /// <summary>
        /// VERS (optional) version
        /// </summary>
        public string VERS
        {
            // Allows at most four characters.
            get { if (getMember(_VERS, "VERS") == "") return ""; if (_VERS.Length > 4) throw new Exception("VERS"); return _VERS; }
            set { _VERS = value; }
        }
        /// <summary>
        /// LAdC (optional) Address list (CSV)
        /// </summary>
        public string LAdC
        {
            // The 16-character limit applies to the whole list string, not to each address in it.
            get { if (getMember(_LAdC, "LAdC") == "") return ""; if (_LAdC.Length > 16) throw new Exception("LAdC"); return _LAdC; }
            set { _LAdC = value; }
        }
        /// <summary>
        /// LTON - List TON
        /// </summary>
        public string LTON
        {
            get { if (getMember(_LTON, "LTON") == "") return ""; if (_LTON.Length > 1) throw new Exception("LTON"); return _LTON; }
            set { _LTON = value; }
        }
        /// <summary>
        /// LNPI - List NPI
        /// </summary>
        public string LNPI
        {
            get { if (getMember(_LNPI, "LNPI") == "") return ""; if (_LNPI.Length > 1) throw new Exception("LNPI"); return _LNPI; }
            set { _LNPI = value; }
        }
        /// <summary>
        /// OPID (Optional) Originator PID
        /// </summary>
        public string OPID
        {
            // Allows at most two characters.
            get { if (getMember(_OPID, "OPID") == "") return ""; if (_OPID.Length > 2) throw new Exception("OPID"); return _OPID; }
            set { _OPID = value; }
        }
        /// <summary>
        /// RESERVED for future use.
        /// </summary>
        public string RES1
        {
            get { if (getMember(_RES1, "RES1") == "") return ""; return _RES1; }
            set { _RES1 = value; }
        }
    }
}
