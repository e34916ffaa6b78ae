/*
 * Models an operation with 33 slash-separated fields, read from a parsed field array and written
 * back in the same order. Parsing stores raw strings, and the field checks run lazily in the
 * property getters. Reading a property may log through LogSource and overwrite its backing field
 * with a truncated or default value, so calling ToPDUString can change the object. MT decides
 * which of three message fields fills slot 20 and whether slot 19 (NB) is used, both when parsing
 * and when serializing. Setting OAdC through its public setter also chooses OTOA.
 */
namespace Ozeki
{
    public class OzPDU_UCP_50_Operation : OzPDU_UCP_Ot
    {
        /// <summary>
        /// Set by SetValuesFromStrArray. While it is null the getters still correct bad values but
        /// log nothing.
        /// </summary>
        public OzLogSource LogSource = null;
        
        private string _AdC;
        /// <summary>
        /// Protected so derived types can reach the raw originator address that OAdC and
        /// OAdC_Without_OTOA share.
        /// </summary>
        protected string _OAdC;
        private string _AC;
        private string _NRq;
        private string _NAdC;
        private string _NT;
        private string _NPID;
        private string _LRq;
        private string _LRAd;
        private string _LPID;
        private string _DD;
        private string _DDT;
        private string _VP;
        private string _RPID;
        private string _SCTS;
        private string _Dst;
        private string _Rsn;
        private string _DSCTS;
        private string _MT;
        private string _NMsg;
        private string _AMsg;
        private string _NB;
        private string _TMsg;
        private string _MMS;
        private string _PR;
        private string _DCs;
        private string _MCLs;
        private string _RPI;
        private string _CPg;
        private string _RPLy;
        private string _OTOA;
        private string _HPLMN;
        private string _XSer;
        private string _RES4;
        private string _RES5;

        public OzPDU_UCP_50_Operation() { }

        public override string ToPDUString()
        {
            // Every branch yields 33 values joined by 32 slashes, the same field count
            // SetValuesFromStrArray expects.
            string val = null;
            // Branches on the raw _MT, so the choice is made before any getter truncates it. Slot
            // 19 holds NB and slot 20 holds the message field matching MT: NMsg for 2, AMsg for 3,
            // TMsg for 4. For any other MT, including empty, the "///" writes slots 19 and 20 as
            // empty.
            if (this._MT == "2")
                val = this.AdC + "/" + this.OAdC + "/" + this.AC + "/" + this.NRq + "/" + this.NAdC + "/" + this.NT + "/" + this.NPID + "/" + this.LRq + "/" + this.LRAd + "/" + this.LPID + "/" + this.DD + "/" + this.DDT + "/" + this.VP + "/" + this.RPID + "/" + this.SCTS + "/" + this.Dst + "/" + this.Rsn + "/" + this.DSCTS + "/" + this.MT + "/" +
                    this.NB + "/" + this.NMsg + "/" + this.MMS + "/" + this.PR + "/" + this.DCs + "/" + this.MCLs + "/" + this.RPI + "/" + this.CPg + "/" + this.RPLy + "/" + this.OTOA + "/" + this.HPLMN + "/" + this.XSer + "/" + this.RES4 + "/" + this.RES5;
            else if (this._MT == "3")
                val = this.AdC + "/" + this.OAdC + "/" + this.AC + "/" + this.NRq + "/" + this.NAdC + "/" + this.NT + "/" + this.NPID + "/" + this.LRq + "/" + this.LRAd + "/" + this.LPID + "/" + this.DD + "/" + this.DDT + "/" + this.VP + "/" + this.RPID + "/" + this.SCTS + "/" + this.Dst + "/" + this.Rsn + "/" + this.DSCTS + "/" + this.MT + "/" +
                    this.NB + "/" + this.AMsg + "/" + this.MMS + "/" + this.PR + "/" + this.DCs + "/" + this.MCLs + "/" + this.RPI + "/" + this.CPg + "/" + this.RPLy + "/" + this.OTOA + "/" + this.HPLMN + "/" + this.XSer + "/" + this.RES4 + "/" + this.RES5;
            else if (this._MT == "4")
                val = this.AdC + "/" + this.OAdC + "/" + this.AC + "/" + this.NRq + "/" + this.NAdC + "/" + this.NT + "/" + this.NPID + "/" + this.LRq + "/" + this.LRAd + "/" + this.LPID + "/" + this.DD + "/" + this.DDT + "/" + this.VP + "/" + this.RPID + "/" + this.SCTS + "/" + this.Dst + "/" + this.Rsn + "/" + this.DSCTS + "/" + this.MT + "/" + this.NB + "/" + this.TMsg + "/" + this.MMS + "/" + this.PR + "/" + this.DCs + "/" + this.MCLs + "/" + this.RPI + "/" + this.CPg + "/" + this.RPLy + "/" + this.OTOA + "/" + this.HPLMN + "/" + this.XSer + "/" + this.RES4 + "/" + this.RES5;
            else
                val = this.AdC + "/" + this.OAdC + "/" + this.AC + "/" + this.NRq + "/" + this.NAdC + "/" + this.NT + "/" + this.NPID + "/" + this.LRq + "/" + this.LRAd + "/" + this.LPID + "/" + this.DD + "/" + this.DDT + "/" + this.VP + "/" + this.RPID + "/" + this.SCTS + "/" + this.Dst + "/" + this.Rsn + "/" + this.DSCTS + "/" + this.MT + "///" + this.MMS + "/" + this.PR + "/" + this.DCs + "/" + this.MCLs + "/" + this.RPI + "/" + this.CPg + "/" + this.RPLy + "/" + this.OTOA + "/" + this.HPLMN + "/" + this.XSer + "/" + this.RES4 + "/" + this.RES5;

            return val;
        }

        protected override void SetValuesFromStrArray(OzLogSource logSource, string[] Values)
        {
            // Kept so later property reads can report the corrections they make.
            this.LogSource = logSource;
            // A wrong count is only logged at Debug level. Each field below is taken only if its
            // index exists, so a short array leaves later fields at their previous values, and
            // extra items are ignored.
            if (Values.Length != 33)
            {
                OzLogger.Log(logSource, LogLevel.Debug, "For OzPDU_UCP_50_Operation, the number of fields must be 33, not " + Values.Length.ToString());
            }

            if (Values.Length > 0) this.AdC = Values[0];
            // Goes through OAdC_Without_OTOA, which stores the received text directly. The OAdC
            // setter's classification, packing and "+" handling are skipped, and OTOA is left to
            // be read from index 28.
            if (Values.Length > 1) this.OAdC_Without_OTOA = Values[1];
            if (Values.Length > 2) this.AC = Values[2];
            if (Values.Length > 3) this.NRq = Values[3];
            if (Values.Length > 4) this.NAdC = Values[4];
            if (Values.Length > 5) this.NT = Values[5];
            if (Values.Length > 6) this.NPID = Values[6];
            if (Values.Length > 7) this.LRq = Values[7];
            if (Values.Length > 8) this.LRAd = Values[8];
            if (Values.Length > 9) this.LPID = Values[9];
            if (Values.Length > 10) this.DD = Values[10];
            if (Values.Length > 11) this.DDT = Values[11];
            if (Values.Length > 12) this.VP = Values[12];
            if (Values.Length > 13) this.RPID = Values[13];
            if (Values.Length > 14) this.SCTS = Values[14];
            if (Values.Length > 15) this.Dst = Values[15];
            if (Values.Length > 16) this.Rsn = Values[16];
            if (Values.Length > 17) this.DSCTS = Values[17];
            // MT must be assigned before the message slots are read, because the branch below
            // depends on it.
            if (Values.Length > 18) this.MT = Values[18];
            // Slots 19 and 20 are read only when at least 21 fields arrived. The test reads the MT
            // property, which first cuts _MT to one character, so "23" is treated as 2. For MT 2
            // or 3, NB is ignored and cleared, and only MT 4 keeps it. The two message fields not
            // chosen are cleared to empty strings. Any other MT leaves NB and all three message
            // fields untouched.
            if (Values.Length > 20)
            {
                if (this.MT == "2")
                {
                    this.NMsg = Values[20];
                    this.NB = "";
                    this.AMsg = "";
                    this.TMsg = "";
                }
                else if (this.MT == "3")
                {
                    this.AMsg = Values[20];
                    this.NB = "";
                    this.NMsg = "";
                    this.TMsg = "";
                }
                else if (this.MT == "4")
                {
                    this.NB = Values[19];
                    this.TMsg = Values[20];
                    this.NMsg = "";
                    this.AMsg = "";
                }
            }
            if (Values.Length > 21) this.MMS = Values[21];
            if (Values.Length > 22) this.PR = Values[22];
            if (Values.Length > 23) this.DCs = Values[23];
            if (Values.Length > 24) this.MCLs = Values[24];
            if (Values.Length > 25) this.RPI = Values[25];
            if (Values.Length > 26) this.CPg = Values[26];
            if (Values.Length > 27) this.RPLy = Values[27];
            if (Values.Length > 28) this.OTOA = Values[28];
            if (Values.Length > 29) this.HPLMN = Values[29];
            if (Values.Length > 30) this.XSer = Values[30];
            if (Values.Length > 31) this.RES4 = Values[31];
            if (Values.Length > 32) this.RES5 = Values[32];
        }

        public string RES5
        {
            get
            {
                if (this.getMember(this._RES5, "RES5") == "") return "";
                return this._RES5;
            }
            set
            {
                this._RES5 = value;
            }
        }

        public string RES4
        {
            get
            {
                if (this.getMember(this._RES4, "RES4") == "") return "";
                return this._RES4;
            }
            set
            {
                this._RES4 = value;
            }
        }

        public string XSer
        {
            get
            {
                if (this.getMember(this._XSer, "XSer") == "") return "";
                this.handleLengthError("XSer", 400, ref _XSer);
                return this._XSer;
            }
            set
            {
                this._XSer = value;
            }
        }

        /// <summary>
        /// Truncates the referenced backing field in place to maxLen characters and logs the
        /// original value when LogSource is set. For example, a 20-character HPLMN is cut to its
        /// first 16, and that shortened value persists for later reads and for ToPDUString. Values
        /// at or under maxLen are left unchanged.
        /// </summary>
        protected void handleLengthError(string propName, int maxLen, ref string propValue)
        {
            if (propValue.Length > maxLen)
            {
                if (this.LogSource != null) OzLogger.Log(LogSource, LogLevel.Error, propName + " length > " + maxLen + ". " + propValue);
                propValue = propValue.Substring(0, maxLen);
            }
        }

        public string HPLMN
        {
            get
            {
                if (this.getMember(this._HPLMN, "HPLMN") == "") return "";
                this.handleLengthError("HPLMN", 16, ref _HPLMN);
                return this._HPLMN;
            }
            set
            {
                this._HPLMN = value;
            }
        }

        public string OTOA
        {
            get
            {
                // OTOA is capped at 4 characters, the length of the codes the OAdC setter writes.
                if (this.getMember(this._OTOA, "OTOA") == "") return "";
                this.handleLengthError("OTOA", 4, ref _OTOA);
                return this._OTOA;
            }
            set
            {
                this._OTOA = value;
            }
        }

        public string RPLy
        {
            get
            {
                if (this.getMember(this._RPLy, "RPLy") == "") return "";
                this.handleLengthError("RPLy", 1, ref _RPLy);
                return this._RPLy;
            }
            set
            {
                this._RPLy = value;
            }
        }

        public string CPg
        {
            get
            {
                if (this.getMember(this._CPg, "CPg") == "") return "";
                this.handleLengthError("CPg", 1, ref _CPg);
                return this._CPg;
            }
            set
            {
                this._CPg = value;
            }
        }

        public string RPI
        {
            get
            {
                if (this.getMember(this._RPI, "RPI") == "") return "";
                // Any value other than 1 or 2 is logged and replaced by 1, and the replacement
                // stays in the field.
                if (this._RPI != "1" && this._RPI != "2")
                {

                    if (this.LogSource != null) OzLogger.Log(LogSource, LogLevel.Error, "RPI should be 1 or 2." + this._RPI);

                    this._RPI = "1";
                }
                return this._RPI;
            }
            set
            {
                this._RPI = value;
            }
        }

        public string MCLs
        {
            get
            {
                if (this.getMember(this._MCLs, "MCLs") == "") return "";
                this.handleLengthError("MCLs", 1, ref _MCLs);
                return this._MCLs;
            }
            set
            {
                this._MCLs = value;
            }
        }

        public string DCs
        {
            get
            {
                if (this.getMember(this._DCs, "DCs") == "") return "";
                // Only 0 and 1 are accepted. Anything else is logged and becomes 0.
                if (this._DCs != "0" && this._DCs != "1")
                {

                    if (this.LogSource != null) OzLogger.Log(LogSource, LogLevel.Error, "DCs should be 0 or 1." + this._DCs);

                    this._DCs = "0";
                }
                return this._DCs;
            }
            set
            {
                this._DCs = value;
            }
        }

        public string PR
        {
            get
            {
                if (this.getMember(this._PR, "PR") == "") return "";
                this.handleLengthError("PR", 1, ref _PR);
                return this._PR;
            }
            set
            {
                this._PR = value;
            }
        }

        public string MMS
        {
            get
            {
                if (this.getMember(this._MMS, "MMS") == "") return "";
                this.handleLengthError("MMS", 1, ref _MMS);
                return this._MMS;
            }
            set
            {
                this._MMS = value;
            }
        }

        public string TMsg
        {
            get
            {
                if (this.getMember(this._TMsg, "TMsg") == "") return "";
                // Reading TMsg forces _MT to 4 when it differs, so reading a message field that
                // does not match MT switches the message type of the whole object. AMsg does the
                // same with 3 and NMsg with 2. TMsg is then capped at 280 characters.
                if (this._MT != "4")
                {
                    if (this.LogSource != null) OzLogger.Log(LogSource, LogLevel.Error, "MT should be 4 for TMsg. Received: " + this._MT);
                    this._MT = "4";
                }
                this.handleLengthError("TMsg", 280, ref _TMsg);
                return this._TMsg;
            }
            set
            {
                this._TMsg = value;
            }
        }

        public string NB
        {
            get
            {
                if (this.getMember(this._NB, "NB") == "") return "";
                this.handleLengthError("NB", 4, ref _NB);
                return this._NB;
            }
            set
            {
                this._NB = value;
            }
        }

        public string AMsg
        {
            get
            {
                if (this.getMember(this._AMsg, "AMsg") == "") return "";

                // For example, reading AMsg while MT is 2 logs the mismatch and sets _MT to 3.
                // AMsg is then capped at 640 characters.
                if (this._MT != "3")
                {
                    if (this.LogSource != null) OzLogger.Log(LogSource, LogLevel.Error, "MT should be 3 for AMsg. Received: " + this._MT);
                    this._MT = "3";
                }

                this.handleLengthError("AMsg", 640, ref _AMsg);
                return this._AMsg;
            }
            set
            {
                this._AMsg = value;
            }
        }

        public string NMsg
        {
            get
            {
                if (this.getMember(this._NMsg, "NMsg") == "") return "";
                // Same coercion as AMsg, here towards 2, before the 640-character cap.
                if (this._MT != "2")
                {
                    if (this.LogSource != null) OzLogger.Log(LogSource, LogLevel.Error, "MT should be 2 for NMsg. Received: " + this._MT);

                    this._MT = "2";
                }

                this.handleLengthError("NMsg", 640, ref _NMsg);

                return this._NMsg;
            }
            set
            {
                this._NMsg = value;
            }
        }

        public string MT
        {
            get
            {
                if (this.getMember(this._MT, "MT") == "") return "";
                this.handleLengthError("MT", 1, ref _MT);
                return this._MT;
            }
            set
            {
                this._MT = value;
            }
        }

        /// <summary>
        /// Returns the message text of the field selected by the raw _MT: NMsg as stored for 2,
        /// AMsg decoded from IRA for 3, and TMsg decoded with the string-data IRA decoder for 4.
        /// Any other MT falls back to decoding AMsg. Backing fields are read directly, so no
        /// truncation, MT coercion or logging happens, and a null field gives an empty string.
        /// </summary>
        public string getDecodedMsg
        {
            get
            {
                if (this._MT == "2")
                {
                    if (this._NMsg != null)
                        return this._NMsg;
                    else
                        return "";
                }
                else if (this._MT == "3")
                {
                    if (this._AMsg != null)
                        return OzPDU_UCP_IRAEncoder.DecodeFromIRA(this._AMsg);
                    else
                        return "";
                }
                else if (this._MT == "4")
                {
                    if (this._TMsg != null)
                        return OzPDU_UCP_IRAEncoder.DecodeStringDataFromIRA(this._TMsg);
                    else
                        return "";
                }
                else
                {
                    if (this._AMsg != null)
                        return OzPDU_UCP_IRAEncoder.DecodeFromIRA(this._AMsg);
                    else
                        return "";
                }
            }
        }

        public string DSCTS
        {
            get
            {
                if (this.getMember(this._DSCTS, "DSCTS") == "") return "";
                this.handleLengthError("DSCTS", 12, ref _DSCTS);
                return this._DSCTS;
            }
            set
            {
                this._DSCTS = value;
            }
        }

        public string Rsn
        {
            get
            {
                if (this.getMember(this._Rsn, "Rsn") == "") return "";
                this.handleLengthError("Rsn", 3, ref _Rsn);
                return this._Rsn;
            }
            set
            {
                this._Rsn = value;
            }
        }

        public string Dst
        {
            get
            {
                if (this.getMember(this._Dst, "Dst") == "") return "";
                this.handleLengthError("Dst", 1, ref _Dst);
                return this._Dst;
            }
            set
            {
                this._Dst = value;
            }
        }

        public string SCTS
        {
            get
            {
                if (this.getMember(this._SCTS, "SCTS") == "") return "";
                this.handleLengthError("SCTS", 12, ref _SCTS);
                return this._SCTS;
            }
            set
            {
                this._SCTS = value;
            }
        }

        public string RPID
        {
            get
            {
                if (this.getMember(this._RPID, "RPID") == "") return "";
                this.handleLengthError("RPID", 4, ref _RPID);
                return this._RPID;
            }
            set
            {
                this._RPID = value;
            }
        }

        public string VP
        {
            get
            {
                if (this.getMember(this._VP, "VP") == "") return "";
                this.handleLengthError("VP", 10, ref _VP);
                return this._VP;
            }
            set
            { this._VP = value; }
        }

        public string DDT
        {
            get
            {
                // Reads the DD property first, which may itself rewrite an invalid DD to 0 before
                // this check. A missing DDT when DD is 1 is only logged, not corrected.
                if (this.DD == "1" && string.IsNullOrEmpty(this._DDT) && this.LogSource != null)
                {
                    OzLogger.Log(LogSource, LogLevel.Error, "If DD is 1, DDT cannot be empty.");
                }
                if (this.getMember(this._DDT, "DDT") == "") return "";
                this.handleLengthError("DDT", 10, ref _DDT);

                return this._DDT;
            }
            set
            {
                this._DDT = value;
            }
        }

        public string DD
        {
            get
            {
                if (this.getMember(this._DD, "DD") == "") return "";
                // Only 0 and 1 are accepted. Anything else is logged and replaced by 0.
                if (this._DD != "0" && _DD != "1")
                {
                    if (this.LogSource != null) OzLogger.Log(LogSource, LogLevel.Error, "DD should be 0 or 1: " + this._DD);
                    this._DD = "0";
                }
                return this._DD;
            }
            set
            { this._DD = value; }
        }

        public string LPID
        {
            get
            {
                // LPID is emitted only when LRq reads as 1. LRq 0, empty, or invalid (coerced to
                // 0) hides the stored value without clearing it. LRAd follows the same rule.
                if (this.LRq == "0" || this.LRq == "")
                    return "";
                if (this.getMember(this._LPID, "LPID") == "") return "";
                this.handleLengthError("LPID", 4, ref _LPID);
                return this._LPID;
            }
            set
            {
                this._LPID = value;
            }
        }

        public string LRAd
        {
            get
            {
                if (this.LRq == "0" || this.LRq == "")
                    return "";
                if (this.getMember(this._LRAd, "LRAd") == "") return "";
                this.handleLengthError("LRAd", 16, ref _LRAd);
                return this._LRAd;
            }
            set
            {
                this._LRAd = value;
            }
        }

        public string LRq
        {
            get
            {
                if (this.getMember(this._LRq, "LRq") == "") return "";
                // Values other than 0 or 1 become 0, which also hides LRAd and LPID.
                if (this._LRq != "0" && this._LRq != "1")
                {
                    if (this.LogSource != null) OzLogger.Log(LogSource, LogLevel.Error, "LRq should be 0 or 1: " + this._LRq);

                    this._LRq = "0";
                }
                return this._LRq;
            }
            set
            {
                this._LRq = value;
            }
        }

        public string NPID
        {
            get
            {
                // NAdC, NT and NPID are all hidden unless NRq reads as 1. Because NRq coerces
                // invalid values to 0, an invalid NRq hides them too.
                if (this.NRq == "0" || this.NRq == "")
                    return "";
                if (this.getMember(this._NPID, "NPID") == "") return "";
                this.handleLengthError("NPID", 4, ref _NPID);
                return this._NPID;
            }
            set
            {
                this._NPID = value;
            }
        }

        public string NT
        {
            get
            {
                if (this.NRq == "0" || this.NRq == "")
                    return "";
                if (this.getMember(this._NT, "NT") == "") return "";
                this.handleLengthError("NT", 1, ref _NT);
                return this._NT;
            }
            set
            {
                this._NT = value;
            }
        }

        public string NAdC
        {
            get
            {
                if (this.NRq == "0" || this.NRq == "")
                    return "";
                if (this.getMember(this._NAdC, "NAdC") == "") return "";
                this.handleLengthError("NAdC", 16, ref _NAdC);
                return this._NAdC;
            }
            set
            {
                this._NAdC = value;
            }
        }

        public string NRq
        {
            get
            {
                if (this.getMember(this._NRq, "NRq") == "") return "";
                // Values other than 0 or 1 are logged and become 0, which hides NAdC, NT and NPID.
                if (this._NRq != "0" && this._NRq != "1")
                {
                    if (this.LogSource != null) OzLogger.Log(LogSource, LogLevel.Error, "NRq should be 0 or 1: " + this._NRq);

                    this._NRq = "0";
                }
                return this._NRq;
            }
            set
            {
                this._NRq = value;
            }
        }

        public string AC
        {
            get
            {
                if (this.getMember(this._AC, "AC") == "") return "";
                // A length outside 4 to 16 is logged and replaced with "0", so "123" becomes "0".
                if (this._AC.Length < 4 || this._AC.Length > 16)
                {
                    if (this.LogSource != null) OzLogger.Log(LogSource, LogLevel.Error, "AC length should be between 4 and 16: " + this._AC);
                    this._AC = "0";
                }
                return this._AC;
            }
            set
            { this._AC = value; }
        }

        /// <summary>
        /// The setter writes _OAdC verbatim and does not touch OTOA. The getter goes through OAdC,
        /// so it gets the same 22-character cap and any override in a derived type.
        /// </summary>
        public string OAdC_Without_OTOA
        {
            get
            {
                return OAdC;
            }
            set
            {
                this._OAdC = value;
            }
        }

        /// <summary>
        /// Virtual so derived types can change how the originator address is read and classified.
        /// </summary>
        public virtual string OAdC
        {
            get
            {
                if (this.getMember(this._OAdC, "OAdC") == "") return "";
                this.handleLengthError("OAdC", 22, ref _OAdC);

                return this._OAdC;
            }
            set
            {
                // The first matching test wins. An international address is stored in the form
                // returned through the out parameter, with OTOA 1139, the code getDecodedOAdC
                // treats as international. OTOA is added to Presence as mandatory when it is
                // missing.
                if (OzPDU_UCP.isInternationalAddress(value))
                {
                    string Value2;
                    OzPDU_UCP.isInternationalAddress(value, out Value2);
                    this._OAdC = Value2;
                    this._OTOA = "1139";
                    if (!this.Presence.ContainsKey("OTOA"))
                    {
                        this.Presence.Add("OTOA", "M");
                    }
                }
                else if (OzPDU_UCP.isNumeric(value))
                {
                    // A numeric address clears OTOA to an empty string, which getDecodedOAdC reads
                    // as numeric.
                    this._OAdC = value;
                    this._OTOA = "";
                }
                else if (OzPDU_UCP.isAlphaNumeric(value))
                {
                    // An alphanumeric sender is packed with UCPPackString and marked with OTOA
                    // 5039, which getDecodedOAdC unpacks again.
                    this._OAdC = OzPDU_UCP_PtEncoder.UCPPackString(value);
                    this._OTOA = "5039";
                    if (!this.Presence.ContainsKey("OTOA"))
                    {
                        this.Presence.Add("OTOA", "M");
                    }
                }
                else
                {
                    // An unrecognized value is only logged, and _OAdC and _OTOA keep their
                    // previous values.
                    if (this.LogSource != null) OzLogger.Log(LogSource, LogLevel.Error, "Invalid OAdC Type. Sender telephone number is invalid. " + value);
                }
            }
        }
        
         /// <summary>
         /// Rebuilds a readable sender from _OAdC according to _OTOA. An empty OTOA returns the
         /// address as is, 1139 prefixes "00", and 5039 unpacks the packed text. A null OTOA, a
         /// null or empty address, or any other OTOA gives the literal string "Error".
         /// </summary>
         public string getDecodedOAdC
        {
            get
            {
                if (this._OTOA != null && !string.IsNullOrEmpty(this._OAdC))
                {
                    if (this._OTOA == "")//numeric
                        return this._OAdC;

                    else if (this._OTOA == "1139")//international
                    {
                        return "00" + this._OAdC;
                    }
                    else if (this._OTOA == "5039") //alphanumeric
                    {
                        return OzPDU_UCP_PtEncoder.UCPUnPackString(this._OAdC);
                    }
                }
                
                return "Error";
            }
        }

        public string AdC
        {
            get
            {
                if (this.getMember(this._AdC, "AdC") == "") return "";
                this.handleLengthError("AdC", 16, ref _AdC);

                return this._AdC;
            }
            set
            {
                // A leading plus is replaced with 00, so "+441234" is stored as "00441234". The
                // value must be non-null because StartsWith is called on it. The getter caps the
                // stored result at 16 characters, and the 00 prefix counts toward that limit.
                if (value.StartsWith("+"))
                {
                    this._AdC = "00" + value.Substring(1);
                }
                else
                {
                    this._AdC = value;
                }
            }
        }
    }
}
