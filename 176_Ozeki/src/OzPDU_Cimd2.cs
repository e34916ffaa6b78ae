/*
 * Models CIMD2 packets as objects that convert between named properties and tab-separated
 * "code:value" text. OzPDU_CIMD2 holds the header (operation code and packet number), the code
 * constants and the shared AddParameter and GetParameter helpers. Each packet subclass fills a
 * Presence table that marks every field with "M" or "O" and exposes the fields as properties. It
 * reads them back from an array of "code:value" strings in SetValuesFromStrArray and writes them
 * in a fixed order in ToPDUString. BuildPDU joins the header with that output and returns an empty
 * string until SetPDUHeader has created a header. Static tools check character ranges, convert to
 * and from hex and compute a one-byte checksum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace Ozeki
{

    /// <summary>
    /// Positive reply to a GET request. The parameter code is kept in its own field, so the reply
    /// writes the requested code in front of the value instead of a fixed constant.
    /// </summary>
    public class OzPDU_CIMD2_09_Get_ResPositive : OzPDU_CIMD2_ResPositive
    {
        /// <summary>
        /// Code of the parameter being answered, stored after the padding done in ParameterCode.
        /// </summary>
        private string _paramCode;

        private string _parameter;

        public OzPDU_CIMD2_09_Get_ResPositive() 
        {
            Init();
        }

        /// <summary>
        /// The header gets operation code "59". paramCode is turned into text and padded, so 501
        /// stays "501" and 7 becomes "007". An empty paramValue leaves Parameter unset.
        /// </summary>
        public OzPDU_CIMD2_09_Get_ResPositive(string trn, int paramCode, string paramValue)
        {
            SetPDUHeader(OC_GET_MESSAGE_RESP, trn);
            Init();

            ParameterCode = paramCode.ToString();
            if (!String.IsNullOrEmpty(paramValue))
            {
                Parameter = paramValue;
            }
        }

        /// <summary>
        /// ResPositive declares no constructor that calls Init, so each constructor here calls it
        /// itself. It replaces any earlier Presence dictionary.
        /// </summary>
        protected override void Init()
        {
            Presence = new Dictionary<string, string>();
            Presence.Add("Parameter", "M");
        }

        #region Properties

        public string ParameterCode
        {
            get
            {
                return _paramCode;
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    _paramCode = "000";
                }
                // Pads to the width of PARAMID_GET_PARAMETER, three characters, so "1" becomes
                // "001". PadLeft never shortens a value, so a longer code such as "1234" is kept
                // as it is.
                _paramCode = value.PadLeft(PARAMID_GET_PARAMETER.Length, '0');
            }
        }

        // Parameter, Requested parameter value
        public string Parameter
        {
            get
            {
                // The getter returns empty whenever getMember reports empty for this field, and
                // the stored value otherwise. The same pattern is used by every property below.
                if (getMember(_parameter, "Parameter") == String.Empty)
                {
                    return String.Empty;
                }
                return _parameter;
            }
            set
            {
                _parameter = value;
            }
        }

        #endregion

        #region OzPDU_CIMD2_Base

        /// <summary>
        /// Initializes the components from a PDU string.
        /// </summary>
        /// <param name="logSource">Where to log, should be the spot where the processing of the PDU would occur, used for logging.</param>
        /// <param name="Values">A string array of the current PDU.</param>
        protected override void SetValuesFromStrArray(OzLogSource logSource, string[] Values)
        {
            // A wrong field count is only logged, and parsing still goes on with what is there.
            if (Values.Length != 1)
            {
                OzLogger.Log(logSource, LogLevel.Error, "For OzPDU_CIMD2_09_Get_ResPositive, the number of fields must be 1, not " + Values.Length);
            }

            if (Values.Length >= 1)
            {
                // The single field is cut into code and value at its colons. A field with no colon
                // leaves both properties untouched.
                string[] SplitResult = Values[0].Split(new char[] { ':' });
                if (SplitResult.Length < 2) // Should be: {parameter:value}
                    return;

                // The code goes through the padding setter, so a "7" read here is stored as "007".
                ParameterCode = SplitResult[0];
                Parameter = SplitResult[1];
            }
        }

        public override string ToPDUString()
        {
            StringBuilder PDU = new StringBuilder();

            // Writes "code:value" only when Parameter is non-empty. Otherwise the result is empty
            // and BuildPDU sends just the header.
            AddParameter(PDU, ParameterCode, Parameter);

            return PDU.ToString();
        }

        #endregion
    }



    /// <summary>
    /// GET request. The number of the wanted parameter travels as the value of parameter code 500.
    /// </summary>
    public class OzPDU_CIMD2_09_Operation_Get : OzPDU_CIMD2_Operation
    {
        private string _parameter;

        public OzPDU_CIMD2_09_Operation_Get() 
        {
            init();
        }

        /// <summary>
        /// Forwards the number as text, so 501 becomes "501" and ToPDUString then writes "500:501".
        /// </summary>
        public OzPDU_CIMD2_09_Operation_Get(string trn, int paramCode) : this(trn, paramCode.ToString())
        {
        }

        public OzPDU_CIMD2_09_Operation_Get(string trn, string parameter)
        {
            SetPDUHeader(OC_GET_MESSAGE_REQ, trn);
            init();

            if (!String.IsNullOrEmpty(parameter))
            {
                Parameter = parameter;
            }
        }

        /// <summary>
        /// This is a private helper rather than the Init override, because Operation does not
        /// derive from Res.
        /// </summary>
        private void init()
        {
            Presence = new Dictionary<string, string>();
            Presence.Add("Parameter", "M");
        }

        #region Properties

        /// <summary>
        /// Parameter, Get parameter.
        /// </summary>
        public string Parameter
        {
            get
            {
                if (getMember(_parameter, "Parameter") == String.Empty)
                {
                    return String.Empty;
                }
                return _parameter;
            }
            set
            {
                _parameter = value;
            }
        }

        #endregion

        #region OzPDU_CIMD2_Base

        /// <summary>
        /// Initializes the components from a PDU string.
        /// </summary>
        /// <param name="Values">A string array of the current PDU.</param>
        protected override void SetValuesFromStrArray(OzLogSource logSource, string[] Values)
        {
            if (Values.Length != 1)
            {
                OzLogger.Log(logSource, LogLevel.Error, "For OzPDU_CIMD2_09_Operation_Get, the number of fields must be 1, not " + Values.Length);
            }

            // Takes the value of the "500:" field. If that field is absent, Parameter becomes
            // empty and ToPDUString writes no parameter.
            Parameter = this.GetParameter(PARAMID_GET_PARAMETER, Values);
        }

        public override string ToPDUString()
        {
            StringBuilder PDU = new StringBuilder();

            AddParameter(PDU, PARAMID_GET_PARAMETER, Parameter);

            return PDU.ToString();
        }

        #endregion
    }

    /// <summary>
    /// Negative reply to a deliver message, carrying an error code only.
    /// </summary>
    public class OzPDU_CIMD2_20_DeliverMessage_ResNegative : OzPDU_CIMD2_ResNegative
    {
        public OzPDU_CIMD2_20_DeliverMessage_ResNegative()
        {
        }

        /// <summary>
        /// The base constructor pads ec to two digits, so 4 becomes "04". It passes an empty error
        /// text, which leaves ET unset.
        /// </summary>
        public OzPDU_CIMD2_20_DeliverMessage_ResNegative(string trn, int ec)
            : base(OC_DELIVER_MESSAGE_RESP, trn, ec, String.Empty)
        {
        }

        /// <summary>
        /// The base constructor calls Init as a virtual method, so this override runs in its place.
        /// Presence then lists only "EC", marked "O", with no "ET" entry.
        /// </summary>
        protected override void Init()
        {
            Presence = new Dictionary<string, string>();
            Presence.Add("EC", "O");
        }
    }





    /// <summary>
    /// Positive reply to a deliver message, optionally carrying the service center address under
    /// code 069.
    /// </summary>
    public class OzPDU_CIMD2_20_DeliverMessage_ResPositive : OzPDU_CIMD2_ResPositive
    {

        private string _SCA;

        public OzPDU_CIMD2_20_DeliverMessage_ResPositive() 
        {
            Init();
        }

        /// <summary>
        /// Builds a deliver message response from the transaction number and the SCA.
        /// </summary>
        /// <param name="trn">The transaction number.</param>
        /// <param name="sca">The SCA.</param>
        public OzPDU_CIMD2_20_DeliverMessage_ResPositive(string trn, string sca)
        {
            // Operation code "70". trn becomes the packet number, which is padded to three digits
            // when the header is written.
            SetPDUHeader(OC_DELIVER_MESSAGE_RESP, trn);
            Init();

            if (!String.IsNullOrEmpty(sca))
            {
                SCA = sca;
            }
        }

        protected override void Init()
        {
            Presence = new Dictionary<string, string>();
            Presence.Add("SCA", "O");
        }

        #region Properties

        /// <summary>
        /// SCA, Service Center Address
        /// </summary>
        public string SCA
        {
            get
            {
                if (getMember(_SCA, "SCA") == String.Empty)
                {
                    return String.Empty;
                }
                return _SCA;
            }
            set
            {
                _SCA = value;
            }
        }

        #endregion

        #region OzPDU_CIMD2_Base

        /// <summary>
        /// Initializes the components from a PDU string.
        /// </summary>
        /// <param name="Values">A string array of the current PDU.</param>
        protected override void SetValuesFromStrArray(OzLogSource logSource, string[] Values)
        {
            if (Values.Length != 1)
            {
                OzLogger.Log(logSource, LogLevel.Error, "For OzPDU_CIMD2_20_DeliverMessage_ResPositive, the number of fields must be 1, not " + Values.Length);
            }

            // Reads the "069" field. When it is missing, SCA becomes empty and ToPDUString then
            // writes nothing for it.
            SCA = this.GetParameter(PARAMID_SERVICE_CENTER_ADDRESS, Values);
        }

        public override string ToPDUString()
        {
            StringBuilder PDU = new StringBuilder();

            AddParameter(PDU, PARAMID_SERVICE_CENTER_ADDRESS, SCA);

            return PDU.ToString();
        }
        #endregion

    }

    /// <summary>
    /// A message delivered from the service center. DA, OA, DCS and the three user-data fields come
    /// from OzPDU_CIMD2_MessageOperation; SCTS, PI and the two network fields are held here.
    /// </summary>
    public class OzPDU_CIMD2_20_Operation_DeliverMessage : OzPDU_CIMD2_MessageOperation
    {

        private string _SCTS;
        private string _PI;
        private string _originatedIMSI;
        private string _ov_MSCAddress;

        public OzPDU_CIMD2_20_Operation_DeliverMessage() 
        {
            init();
        }

        /// <summary>
        /// Only non-empty arguments are stored. User data and the other optional fields are set
        /// afterwards through their properties.
        /// </summary>
        public OzPDU_CIMD2_20_Operation_DeliverMessage(string trn, string da, string oa, string scts)
        {
            SetPDUHeader(OC_DELIVER_MESSAGE_REQ, trn);
            init();

            if (!String.IsNullOrEmpty(da))
            {
                DA = da;
            }

            if (!String.IsNullOrEmpty(oa))
            {
                OA = oa;
            }

            if (!String.IsNullOrEmpty(scts))
            {
                SCTS = scts;
            }
        }

        /// <summary>
        /// Three keys are marked "M" and seven "O", and the ten keys match the ten fields parsed
        /// below.
        /// </summary>
        private void init()
        {
            Presence = new Dictionary<string, string>();
            Presence.Add("DA", "M");
            Presence.Add("OA", "M");
            Presence.Add("SCTS", "M");
            Presence.Add("UDH", "O");
            Presence.Add("UD", "O");
            Presence.Add("UDB", "O");
            Presence.Add("PI", "O");
            Presence.Add("DCS", "O");
            Presence.Add("OriginatedIMSI", "O");
            Presence.Add("OV_MSCAddress", "O");
        }

        #region Properties

        /// <summary>
        /// SCTS, Service centre time stamp.
        /// </summary>
        public string SCTS
        {
            get
            {
                if (getMember(_SCTS, "SCTS") == String.Empty)
                {
                    return String.Empty;
                }
                return _SCTS;
            }
            set
            {
                _SCTS = value;
            }
        }

        /// <summary>
        /// Protocol identifier.
        /// </summary>
        public string PI
        {
            get
            {
                if (getMember(_PI, "PI") == String.Empty)
                {
                    return String.Empty;
                }
                return _PI;
            }
            set
            {
                _PI = value;
            }
        }

        /// <summary>
        /// Originated IMSI, Originating IMSI (network specific data).
        /// </summary>
        public string OriginatedIMSI
        {
            get
            {
                if (getMember(_originatedIMSI, "OriginatedIMSI") == String.Empty)
                {
                    return String.Empty;
                }
                return _originatedIMSI;
            }
            set
            {
                _originatedIMSI = value;
            }
        }

        /// <summary>
        /// OV-MSC Address, Visited(originated) Mobile Switching Center Address (network specific data).
        /// </summary>
        public string OV_MSCAddress
        {
            get
            {
                if (getMember(_ov_MSCAddress, "OV_MSCAddress") == String.Empty)
                {
                    return String.Empty;
                }
                return _ov_MSCAddress;
            }
            set
            {
                _ov_MSCAddress = value;
            }
        }

        #endregion

        #region OzPDU_CIMD2_Base

        /// <summary>
        /// Initializes the components from a PDU string.
        /// </summary>
        /// <param name="Values">A string array of the current PDU.</param>
        protected override void SetValuesFromStrArray(OzLogSource logSource, string[] Values)
        {
            // Ten is the count of every defined field. A packet carrying only some optional fields
            // is logged as an error but still parsed, and the missing fields become empty.
            if (Values.Length != 10)
            {
                OzLogger.Log(logSource, LogLevel.Error, "For OzPDU_CIMD2_20_Operation_DeliverMessage, the number of fields must be 10, not " + Values.Length);
            }

            DA = this.GetParameter(PARAMID_DESTINATION_ADDRESS, Values);
            OA = this.GetParameter(PARAMID_ORIGINATING_ADDRESS, Values);
            SCTS = this.GetParameter(PARAMID_SERVICE_CENTRE_TIME_STAMP, Values);
            UDH = this.GetParameter(PARAMID_USER_DATA_HEADER, Values);
            UD = this.GetParameter(PARAMID_USER_DATA, Values);
            UDB = this.GetParameter(PARAMID_USER_DATA_BINARY, Values);
            PI = this.GetParameter(PARAMID_PROTOCOL_IDENTIFIER, Values);
            DCS = this.GetParameter(PARAMID_DATA_CODING_SCHEME, Values);
            OriginatedIMSI = this.GetParameter(PARAMID_ORIGINATING_IMSI, Values);
            OV_MSCAddress = this.GetParameter(PARAMID_ORIGINATED_VISITED_MSC_ADDRESS, Values);
        }

        /// <summary>
        /// The fields are written in the order below, and AddParameter drops empty ones. For
        /// example, with only DA "123" and OA "456" set, the result is "021:123", a tab, then
        /// "023:456".
        /// </summary>
        public override string ToPDUString()
        {
            StringBuilder PDU = new StringBuilder();

            AddParameter(PDU, PARAMID_DESTINATION_ADDRESS, DA);
            AddParameter(PDU, PARAMID_ORIGINATING_ADDRESS, OA);
            AddParameter(PDU, PARAMID_SERVICE_CENTRE_TIME_STAMP, SCTS);
            AddParameter(PDU, PARAMID_USER_DATA_HEADER, UDH);
            AddParameter(PDU, PARAMID_USER_DATA, UD);
            AddParameter(PDU, PARAMID_USER_DATA_BINARY, UDB);
            AddParameter(PDU, PARAMID_PROTOCOL_IDENTIFIER, PI);
            AddParameter(PDU, PARAMID_DATA_CODING_SCHEME, DCS);
            AddParameter(PDU, PARAMID_ORIGINATING_IMSI, OriginatedIMSI);
            AddParameter(PDU, PARAMID_ORIGINATED_VISITED_MSC_ADDRESS, OV_MSCAddress);

            return PDU.ToString();
        }
        #endregion
    }

    /// <summary>
    /// Acknowledges a status report and carries no parameters.
    /// </summary>
    public class OzPDU_CIMD2_23_DeliverStatusReport_Res : OzPDU_CIMD2_ResPositive
    {
        public OzPDU_CIMD2_23_DeliverStatusReport_Res()
        {
        }

        /// <summary>
        /// Operation code "73". The class has no Init call and no ToPDUString override, so for trn
        /// "5" BuildPDU gives "73:005" followed by a tab.
        /// </summary>
        public OzPDU_CIMD2_23_DeliverStatusReport_Res(string trn)
        {
            SetPDUHeader(OC_DELIVER_STATUS_REPORT_RESP, trn);
        }
    }

    /// <summary>
    /// A delivered status report. It extends Operation directly, so it declares its own DA and OA
    /// instead of using those of OzPDU_CIMD2_MessageOperation.
    /// </summary>
    public class OzPDU_CIMD2_23_Operation_DeliverStatusReport : OzPDU_CIMD2_Operation
    {

        private string _DA;

        private string _SCTS;

        private string _SC;

        private string _SEC;

        private string _DT;

        private string _OA;

        public OzPDU_CIMD2_23_Operation_DeliverStatusReport() 
        {
            init();
        }

        /// <summary>
        /// Only the header is set here. The report fields are filled afterwards through the
        /// properties or by parsing.
        /// </summary>
        public OzPDU_CIMD2_23_Operation_DeliverStatusReport(string trn)
        {
            SetPDUHeader(OC_DELIVER_STATUS_REPORT_REQ, trn);
            init();
        }

        /// <summary>
        /// Four keys are marked "M" (DA, SCTS, SC and DT) and two "O" (SEC and OA).
        /// </summary>
        private void init()
        {
            Presence = new Dictionary<string, string>();
            Presence.Add("DA", "M");
            Presence.Add("SCTS", "M");
            Presence.Add("SC", "M");
            Presence.Add("SEC", "O");
            Presence.Add("DT", "M");
            Presence.Add("OA", "O");
        }

        #region Properties

        /// <summary>
        /// DA, Destination Address.
        /// </summary>
        public string DA
        {
            get
            {
                if (getMember(_DA, "DA") == String.Empty)
                {
                    return String.Empty;
                }
                return _DA;
            }
            set
            {
                _DA = value;
            }
        }

        /// <summary>
        /// SCTS, Service centre time stamp.
        /// </summary>
        public string SCTS
        {
            get
            {
                if (getMember(_SCTS, "SCTS") == String.Empty)
                {
                    return String.Empty;
                }
                return _SCTS;
            }
            set
            {
                _SCTS = value;
            }
        }

        /// <summary>
        /// SC, Status code.
        /// </summary>
        public string SC
        {
            get
            {
                if (getMember(_SC, "SC") == String.Empty)
                {
                    return String.Empty;
                }
                return _SC;
            }
            set
            {
                _SC = value;
            }
        }

        /// <summary>
        /// SEC, Status error code.
        /// </summary>
        public string SEC
        {
            get
            {
                if (getMember(_SEC, "SEC") == String.Empty)
                {
                    return String.Empty;
                }
                return _SEC;
            }
            set
            {
                _SEC = value;
            }
        }

        /// <summary>
        /// DT, Discharge time.
        /// </summary>
        public string DT
        {
            get
            {
                if (getMember(_DT, "DT") == String.Empty)
                {
                    return String.Empty;
                }
                return _DT;
            }
            set
            {
                _DT = value;
            }
        }

        /// <summary>
        /// OA, Originating Address.
        /// </summary>
        public string OA
        {
            get
            {
                if (getMember(_OA, "OA") == String.Empty)
                {
                    return String.Empty;
                }
                return _OA;
            }
            set
            {
                _OA = value;
            }
        }

        #endregion

        #region OzPDU_CIMD2_Base

        /// <summary>
        /// Initializes the components from a PDU string.
        /// </summary>
        /// <param name="Values">A string array of the current PDU.</param>
        protected override void SetValuesFromStrArray(OzLogSource logSource, string[] Values)
        {
            // A count other than six is logged only. Every field is still looked up by its code,
            // so the order of the incoming values does not matter.
            if (Values.Length != 6)
            {
                OzLogger.Log(logSource, LogLevel.Error, "For OzPDU_CIMD2_23_Operation_DeliverStatusReport, the number of fields must be 6, not " + Values.Length);
            }

            DA = this.GetParameter(PARAMID_DESTINATION_ADDRESS, Values);
            SCTS = this.GetParameter(PARAMID_SERVICE_CENTRE_TIME_STAMP, Values);
            SC = this.GetParameter(PARAMID_STATUS_CODE, Values);
            SEC = this.GetParameter(PARAMID_STATUS_ERROR_CODE, Values);
            DT = this.GetParameter(PARAMID_DISCHARGE_TIME, Values);
            OA = this.GetParameter(PARAMID_ORIGINATING_ADDRESS, Values);
        }

        /// <summary>
        /// The fields are written in the order DA, SCTS, SC, SEC, DT, OA, and empty fields are
        /// skipped.
        /// </summary>
        public override string ToPDUString()
        {
            StringBuilder PDU = new StringBuilder();

            AddParameter(PDU, PARAMID_DESTINATION_ADDRESS, DA);
            AddParameter(PDU, PARAMID_SERVICE_CENTRE_TIME_STAMP, SCTS);
            AddParameter(PDU, PARAMID_STATUS_CODE, SC);
            AddParameter(PDU, PARAMID_STATUS_ERROR_CODE, SEC);
            AddParameter(PDU, PARAMID_DISCHARGE_TIME, DT);
            AddParameter(PDU, PARAMID_ORIGINATING_ADDRESS, OA);

            return PDU.ToString();
        }
        #endregion
    }

    /// <summary>
    /// Keep-alive reply. Only the header is sent, for example "90:012" and a tab for trn "12".
    /// </summary>
    public class OzPDU_CIMD2_40_KeepAlive_Resp : OzPDU_CIMD2_Res
    {
        public OzPDU_CIMD2_40_KeepAlive_Resp()
        {
        }

        public OzPDU_CIMD2_40_KeepAlive_Resp(string trn)
        {
            SetPDUHeader(OC_ALIVE_RESP, trn);
        }
    }

    /// <summary>
    /// Keep-alive request with operation code "40" and no parameters.
    /// </summary>
    public class OzPDU_CIMD2_40_Operation_KeepAlive : OzPDU_CIMD2_Operation
    {
        public OzPDU_CIMD2_40_Operation_KeepAlive()
        {
        }

        public OzPDU_CIMD2_40_Operation_KeepAlive(string trn)
        {
            SetPDUHeader(OC_ALIVE_REQ, trn);
        }
    }

    /// <summary>
    /// General error reply with operation code "98". It carries both an error code and an error
    /// text through OzPDU_CIMD2_ResNegative.
    /// </summary>
    public class OzPDU_CIMD2_98_GeneralErrorResp : OzPDU_CIMD2_ResNegative
    {
        public OzPDU_CIMD2_98_GeneralErrorResp()
        {
        }

        public OzPDU_CIMD2_98_GeneralErrorResp(string trn, int ec, string et)
            : base(OC_GENERAL_ERROR_RESP, trn, ec, et)
        {
        }
    }

    /// <summary>
    /// Negative acknowledgement with operation code "99". Only the header is sent.
    /// </summary>
    public class OzPDU_CIMD2_99_Response_Nack : OzPDU_CIMD2_Res
    {
        public OzPDU_CIMD2_99_Response_Nack()
        {
        }

        public OzPDU_CIMD2_99_Response_Nack(string trn)
        {
            SetPDUHeader(OC_NACK_RESP, trn);
        }
    }

    /// <summary>
    /// Represents a CIMD2 header.
    /// </summary>
    public class OzPDU_CIMD2Header : OzPDU_UCPBase
    {
        #region Private Members
        /// <summary>
        /// Raw values as they were set. Padding and length checks happen only when the getters read
        /// them.
        /// </summary>
        private string _OC;
        private string _PN;
        #endregion

        public OzPDU_CIMD2Header()
        {
            Presence = new Dictionary<string, string>();
            Presence.Add("OC", "M");
            Presence.Add("PN", "M");
        }

        #region OzPDU_CIMD2_Base

        /// <summary>
        /// Values hold OC first and PN second. If fewer values arrive, the missing ones are left
        /// unset.
        /// </summary>
        protected override void SetValuesFromStrArray(OzLogSource logSource, string[] Values)
        {
            if (Values.Length != 2)
            {
                OzLogger.Log(logSource, LogLevel.Error, "For OzPDU_CIMD2Header, the number of fields must be 2, not " + Values.Length);
            }
            if (Values.Length >= 1)
                OC = Values[0];
            if (Values.Length >= 2)
                PN = Values[1];
        }
        #endregion

        #region Properties

        /// <summary>
        /// OC, Operation Code
        /// </summary>
        public string OC
        {
            get
            {
                if (getMember(_OC, "OC") == String.Empty)
                {
                    return String.Empty;
                }
                // An operation code longer than two characters throws. A shorter one is padded, so
                // "9" reads as "09".
                if (_OC.Length > 2)
                {
                    throw new Exception("OC");
                }
                return _OC.PadLeft(2, '0');
            }
            set
            {
                _OC = value;
            }
        }
        /// <summary>
        /// PN, Packet Number
        /// </summary>
        public string PN
        {
            get
            {
                if (getMember(_PN, "PN") == String.Empty)
                {
                    return String.Empty;
                }
                // A packet number longer than three characters throws. A shorter one is padded, so
                // "42" reads as "042".
                if (_PN.Length > 3)
                {
                    throw new Exception("PN");
                }
                return _PN.PadLeft(3, '0');
            }
            set
            {
                _PN = value;
            }
        }

        #endregion


        /// <summary>
        /// Converts the CIMD2 header to a CIMD2 header PDU string.
        /// </summary>
        /// <returns>A CIMD2 header PDU string, for example: 01:003</returns>
        public string ToPDUString()
        {
            // For example, OC "1" and PN "3" give "01:003". The getters run here, so a value that
            // is too long throws from this call.
            return OC + ":" + PN;
        }
    }

    /// <summary>
    /// Base of every CIMD2 packet. It holds the header, the code constants and the helpers that
    /// write and read "code:value" fields.
    /// </summary>
    public class OzPDU_CIMD2 : OzPDU_UCPBase
    {
        /// <summary>
        /// The header of the PDU (e.g: OC, PN).
        /// </summary>
        public OzPDU_CIMD2Header Header;

        public object Tag;
        public string RawPDU;

        #region Constants

        public const char STX = (char)2; // Start Sign
        public const char ETX = (char)3; // End Sign
        public const char COLON = (char)58; // Parameter code and value separator
        public const char TAB = (char)9; // Parameter separator char

        /// <summary>
        /// Every response code shown equals its request code plus 50, for example login 01 and 51,
        /// deliver message 20 and 70, and alive 40 and 90. The codes 98 and 99 have no request.
        /// </summary>
        public const string OC_LOGIN_REQ = "01";

        public const string OC_LOGOUT_REQ = "02";

        public const string OC_SUBMIT_MESSAGE_REQ = "03";

        public const string OC_ENQUIRE_MESSAGE_STATUS_REQ = "04";

        public const string OC_DELIVERY_REQUEST_REQ = "05";

        public const string OC_CANCEL_MESSAGE_REQ = "06";

        public const string OC_SET_MESSAGE_REQ = "08";

        public const string OC_GET_MESSAGE_REQ = "09";

        public const string OC_ALIVE_REQ = "40";

        public const string OC_DELIVER_MESSAGE_REQ = "20";

        public const string OC_DELIVER_STATUS_REPORT_REQ = "23";

        public const string OC_DELIVER_STATUS_REPORT_RESP = "73";

        public const string OC_DELIVER_MESSAGE_RESP = "70";

        public const string OC_ALIVE_RESP = "90";

        public const string OC_GET_MESSAGE_RESP = "59";

        public const string OC_SET_MESSAGE_RESP = "58";

        public const string OC_CANCEL_MESSAGE_RESP = "56";

        public const string OC_DELIVERY_REQUEST_RESP = "55";

        public const string OC_ENQUIRE_MESSAGE_STATUS_RESP = "54";

        public const string OC_SUBMIT_MESSAGE_RESP = "53";

        public const string OC_LOGOUT_RESP = "52";

        public const string OC_LOGIN_RESP = "51";

        public const string OC_GENERAL_ERROR_RESP = "98";

        public const string OC_NACK_RESP = "99";

        // User Identity
        public const string PARAMID_USER_IDENTITY = "010";

        // Password
        public const string PARAMID_PASSWORD = "011";

        // Subaddress
        public const string PARAMID_SUBADDR = "012";

        // Window size
        public const string PARAMID_WINDOW_SIZE = "019";

        // Destination address
        public const string PARAMID_DESTINATION_ADDRESS = "021";

        // Originating Address
        public const string PARAMID_ORIGINATING_ADDRESS = "023";

        // Originating IMSI
        public const string PARAMID_ORIGINATING_IMSI = "026";

        // Alphanumeric Originating Address
        public const string PARAMID_ALPHANUMEIC_ORIGINATING_ADDRESS = "027";

        // Originated(visited) MSC Address
        public const string PARAMID_ORIGINATED_VISITED_MSC_ADDRESS = "028";

        // Data Coding Scheme
        public const string PARAMID_DATA_CODING_SCHEME = "030";

        // User data header
        public const string PARAMID_USER_DATA_HEADER = "032";

        // User data
        public const string PARAMID_USER_DATA = "033";

        // Binary user data
        public const string PARAMID_USER_DATA_BINARY = "034";

        // More messages to send
        public const string PARAMID_MORE_MESSAGES_TO_SEND = "044";


        // Validity period relative
        public const string PARAMID_VALIDITY_PERIOD_RELATIVE = "050";

        // Validity period absolute
        public const string PARAMID_VALIDITY_PERIOD_ABSOLUTE = "051";

        // Protocol Identifier
        public const string PARAMID_PROTOCOL_IDENTIFIER = "052";

        // First delivery time relative
        public const string PARAMID_FIRST_DELIVERY_TIME_RELATIVE = "053";

        // First delivery time absolute
        public const string PARAMID_FIRST_DELIVERY_TIME_ABSOLUTE = "054";

        // Reply path
        public const string PARAMID_REPLY_PATH = "055";

        // Status report request
        public const string PARAMID_STATUS_REPORT_REQUEST = "056";

        // Cancel-Enabled
        public const string PARAMID_CANCEL_ENABLED = "058";

        // Cancel-mode
        public const string PARAMID_CANCEL_MODE = "059";

        // Service centre time stamp
        public const string PARAMID_SERVICE_CENTRE_TIME_STAMP = "060";

        // Status code
        public const string PARAMID_STATUS_CODE = "061";


        // Status error code
        public const string PARAMID_STATUS_ERROR_CODE = "062";

        // Discharge time
        public const string PARAMID_DISCHARGE_TIME = "063";

        // Tariff Class
        public const string PARAMID_TARIFF_CLASS = "064";

        // Service Description
        public const string PARAMID_SERVICE_DESCRIPTION = "065";

        // Message Count, Number of messages enquired
        public const string PARAMID_MESSAGE_COUNT = "066";
        /// <summary>
        /// Code 500 is the GET parameter code and also sets the three-character width of
        /// ParameterCode. Codes 900 and 901 carry the error code and error text of negative
        /// replies.
        /// </summary>
        public const string PARAMID_PRIORITY = "067";
        public const string PARAMID_DELIVERY_REQUEST_MODE = "068";
        public const string PARAMID_SERVICE_CENTER_ADDRESS = "069";
        public const string PARAMID_GET_PARAMETER = "500";
        public const string PARAMID_SMS_CENTER_TIME = "501";
        public const string PARAMID_ERROR_CODE = "900";
        public const string PARAMID_ERROR_TEXT = "901";

        #endregion

        #region Methods

        /// <summary>
        /// Sets the PDU header.
        /// </summary>
        public void SetPDUHeader(string oc, string trn)
        {
            // Replaces any existing header, and trn becomes the packet number. Padding and length
            // checks wait until the header is written, so a packet number over three characters
            // throws from BuildPDU and not here.
            Header = new OzPDU_CIMD2Header();
            Header.OC = oc;
            Header.PN = trn;
        }

        /// <summary>
        /// Converts the PDU to a PDU string (without header).
        /// </summary>
        /// <returns>A PDU string.</returns>
        public virtual string ToPDUString() { return String.Empty; }

        #region Additional methods

        /// <summary>
        /// A null or empty value adds nothing, and a tab goes before every parameter except the
        /// first. Two calls give, for example, "021:123", a tab, then "023:456".
        /// </summary>
        protected void AddParameter(StringBuilder builder, string code, string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return;
            }
            if (builder.Length > 0)
            {
                builder.Append(TAB);
            }
            builder.Append(code).Append(COLON).Append(value);
        }


        protected string GetParameter(string paramID, string[] values)
        {
            // An empty array returns empty. A value that is absent and a value that is present but
            // empty give the same result.
            if (values.Length == 0)
            {
                return String.Empty;
            }
            foreach (string item in values)
            {
                // The first item whose code matches wins. Everything after the first colon is
                // returned as the value.
                string[] split = item.Split(new char[] { ':' }, 2);
                // Items without a colon are skipped, and a matching code with an empty value
                // returns empty.
                if (split.Length >= 2)
                {
                    if (split[0] == paramID)
                    {
                        return split[1];
                    }
                }
            }
            return String.Empty;
        }
        #endregion

        #endregion

        #region OzCIMD2PDU_Base
        /// <summary>
        /// Converts the CIMD2PDU object to a PDU string.
        /// </summary>
        /// <returns>A PDU string: the header and the parameters, each followed by a tab.</returns>
        public string BuildPDU()
        {
            // Without a header the result is empty, even when parameters are set.
            if (this.Header == null)
            {
                return String.Empty;
            }

            string pduString = this.ToPDUString();
            // For example, header "59:007" and parameters "500:12" give "59:007", a tab, "500:12"
            // and a tab. With no parameters the result is the header and one tab. STX, ETX and a
            // checksum are not added here.
            string tempPDU = this.Header.ToPDUString() + TAB;
            if (!String.IsNullOrEmpty(pduString))
            {
                tempPDU += pduString + TAB;
            }

            return tempPDU;
        }
        #endregion

        public override string ToString()
        {
            // Returns the class name, for example "OzPDU_CIMD2_99_Response_Nack", and not the
            // packet text.
            return this.GetType().Name;
        }

        # region Constructors

        public OzPDU_CIMD2()
        {
        }

        /// <summary>
        /// Constructor that sets the Presence dictionary to the given one.
        /// </summary>
        /// <param name="newPresence">The dictionary to use as the Presence values.</param>
        public OzPDU_CIMD2(Dictionary<string, string> newPresence)
        {
            // The dictionary is kept by reference, so later changes made by the caller show up
            // here.
            Presence = newPresence;
        }
        #endregion

        /// <summary>
        /// Drops every character before the first digit. Null gives null, and a string with no
        /// digit gives an empty string, because i then equals the length.
        /// </summary>
        public string TrimPDUString(string pduString)
        {
            if (pduString == null)
            {
                return null;
            }
            int i = 0;
            for (i = 0; i < pduString.Length; i++)
            {
                // For example, an STX followed by "01:001" stops at the "0", so only "01:001" is
                // returned.
                if (IsNumeric(pduString[i]))
                {
                    break;
                }
            }
            return pduString.Substring(i);
        }

        #region Tools

        public static bool IsNumeric(char ch)
        {
            return IsNumeric(ch.ToString());
        }

        /// <summary>
        /// Value consists only '0'-'9'
        /// </summary>
        /// <param name="str">The string to check if it's numeric</param>
        /// <returns>True if parameter is numeric, otherwise false.</returns>
        public static bool IsNumeric(string str)
        {
            // An empty string passes, because the loop finds no character to reject.
            foreach (char ch in str)
            {
                if (ch < '0' || ch > '9')
                {
                    return false;
                }
            }
            return true;
        }

        public static bool IsAddress(string str)
        {
            foreach (char ch in str)
            {
                // Accepts only digits and '+', in any position and any number of times. "+3612"
                // and "3+6" pass, while "36-12" fails; an empty string passes.
                if ((ch < '0' && ch != '+') || ch > '9')
                {
                    return false;
                }
            }
            return true;
        }

        public static bool IsHexString(string str)
        {
            foreach (char ch in str)
            {
                // Accepts hex digits in either case with no prefix, so "1fA0" passes and "0x1F"
                // fails on the 'x'.
                if ((ch < '0' || ch > '9') && (ch < 'A' || ch > 'F') && (ch < 'a' || ch > 'f'))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Every char value is in the range (32 - 126)
        /// </summary>
        /// <param name="str">The string to check.</param>
        /// <returns>True if parameter is (32 - 126), otherwise false.</returns>
        public static bool IsString(string str)
        {
            foreach (char ch in str)
            {
                // Printable ASCII only, so tabs and characters above 126 fail. An empty string
                // passes.
                if (ch < 32 || ch > 126)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Every char value is in the range (32 - 126) except
        /// for the characters $@]_`}
        /// </summary>
        /// <param name="str">The string to check.</param>
        /// <returns>True if parameter is (32 - 126), otherwise false.</returns>
        public static bool IsAlphaNumString(string str)
        {
            foreach (char ch in str)
            {
                if (ch < 32 || ch > 126 || ch == '$' || ch == '@' || ch == ']' || ch == '_' || ch == '`' || ch == '}')
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sums the character codes and keeps the low byte after each step, then writes two
        /// uppercase hex digits. For example, "AB" gives 65 + 66 = 131, which is "83"; an empty
        /// string gives "00".
        /// </summary>
        public static string CalculateChecksum(string checksumPart)
        {
            int c = 0;

            foreach (char ch in checksumPart.ToCharArray())
            {
                c += ch;
                c &= 0xFF;
            }

            return c.ToString("X2");
        }

        public static string StringToHexString(string instr)
        {
            StringBuilder instrhex = new StringBuilder(instr.Length * 2);
            foreach (char c in instr)
            {
                // Only the low byte of each character is kept, so "A" becomes "41" and a character
                // above 0xFF loses its upper byte.
                instrhex.Append((c & 0xFF).ToString("X2"));
            }

            return instrhex.ToString();
        }

        public static string HexStringToString(string instr)
        {
            // Check whether the string contains an even number of characters
            if (instr.Length % 2 != 0)
            {
                // An odd length returns null instead of a string.
                return null;
            }
            StringBuilder instrhex = new StringBuilder(instr.Length / 2);
            for (int i = 0; i < instr.Length; i += 2)
            {
                // Each pair of hex digits is parsed as one byte and turned into a character, so
                // "4142" becomes "AB". A pair that is not hex makes byte.Parse throw a
                // FormatException.
                instrhex.Append((char)byte.Parse(instr.Substring(i, 1) + instr.Substring(i + 1, 1), System.Globalization.NumberStyles.HexNumber));
            }

            return instrhex.ToString();
        }

        #endregion
    }

    /// <summary>
    /// Fields shared by message operations: addresses, data coding scheme and the text, header and
    /// binary user data. Presence entries come from each subclass.
    /// </summary>
    public abstract class OzPDU_CIMD2_MessageOperation : OzPDU_CIMD2_Operation
    {
        #region Private Members
        private string _DA;
        private string _OA;
        private string _DCS;
        private string _UDH;
        private string _UD;
        private string _UDB;
        #endregion

        #region Properties
        /// <summary>
        /// DA, Destination Address.
        /// </summary>
        public string DA
        {
            get
            {
                if (getMember(_DA, "DA") == String.Empty)
                {
                    return String.Empty;
                }
                return _DA;
            }
            set
            {
                _DA = value;
            }
        }

        /// <summary>
        /// OA, Originating Address.
        /// </summary>
        public string OA
        {
            get
            {
                if (getMember(_OA, "OA") == String.Empty)
                {
                    return String.Empty;
                }
                return _OA;
            }
            set
            {
                _OA = value;
            }
        }

        /// <summary>
        /// DCS, Data Coding Scheme.
        /// </summary>
        public string DCS
        {
            get
            {
                if (getMember(_DCS, "DCS") == String.Empty)
                {
                    return String.Empty;
                }
                return _DCS;
            }
            set
            {
                _DCS = value;
            }
        }

        /// <summary>
        /// UDH, User data header.
        /// </summary>
        public string UDH
        {
            get
            {
                if (getMember(_UDH, "UDH") == String.Empty)
                {
                    return String.Empty;
                }
                return _UDH;
            }
            set
            {
                _UDH = value;
            }
        }

        /// <summary>
        /// UD, User data.
        /// </summary>
        public string UD
        {
            get
            {
                if (getMember(_UD, "UD") == String.Empty)
                {
                    return String.Empty;
                }
                return _UD;
            }
            set
            {
                _UD = value;
            }
        }

        /// <summary>
        /// UDB, Binary user data.
        /// </summary>
        public string UDB
        {
            get
            {
                if (getMember(_UDB, "UDB") == String.Empty)
                {
                    return String.Empty;
                }
                return _UDB;
            }
            set
            {
                _UDB = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Common base for request packets. It adds no members of its own.
    /// </summary>
    public abstract class OzPDU_CIMD2_Operation : OzPDU_CIMD2
    {
    }
    /// <summary>
    /// Negative reply carrying an error code (900) and an optional error text (901).
    /// </summary>
    public class OzPDU_CIMD2_ResNegative : OzPDU_CIMD2_Res
    {
        #region Private Members
        private string _EC;

        private string _ET;
        #endregion

        public OzPDU_CIMD2_ResNegative()
        {
            Init();
        }

        /// <summary>
        /// The error code is padded to two digits, so 3 becomes "03" while 123 stays "123".
        /// </summary>
        public OzPDU_CIMD2_ResNegative(string oc, string trn, int value_EC, string value_ET)
            : this(oc, trn, value_EC.ToString().PadLeft(2, '0'), value_ET)
        {
        }

        public OzPDU_CIMD2_ResNegative(string oc, string trn, string value_EC, string value_ET)
        {
            SetPDUHeader(oc, trn);
            Init();

            if (!String.IsNullOrEmpty(value_EC))
            {
                EC = value_EC;
            }
            else
            {
                // An empty error code becomes "00", so EC always holds a value after these
                // constructors.
                EC = "00";
            }

            if (!String.IsNullOrEmpty(value_ET))
            {
                ET = value_ET;
            }
        }

        /// <summary>
        /// Subclasses may replace this. OzPDU_CIMD2_20_DeliverMessage_ResNegative does, keeping
        /// only EC.
        /// </summary>
        protected override void Init()
        {
            Presence = new Dictionary<string, string>();
            Presence.Add("EC", "M");
            Presence.Add("ET", "O");
        }

        #region Properties

        /// <summary>
        /// EC, Error code.
        /// </summary>
        public string EC
        {
            get
            {
                if (getMember(_EC, "EC") == String.Empty)
                {
                    return String.Empty;
                }
                return _EC;
            }
            set
            {
                _EC = value;
            }
        }
        /// <summary>
        /// ET, Error text.
        /// </summary>
        public string ET
        {
            get
            {
                if (getMember(_ET, "ET") == String.Empty)
                {
                    return String.Empty;
                }
                return _ET;
            }
            set
            {
                _ET = value;
            }
        }

        #endregion

        #region OzPDU_CIMD2_Base
        /// <summary>
        /// Converts the class to a PDU string.
        /// </summary>
        /// <returns>The PDU string of the class: the error code, then the error text.</returns>
        public override string ToPDUString()
        {
            // Gives for example "900:04", a tab, then "901:" with the text. With no error text
            // only the error code is written.
            StringBuilder PDU = new StringBuilder();

            AddParameter(PDU, PARAMID_ERROR_CODE, EC);
            AddParameter(PDU, PARAMID_ERROR_TEXT, ET);

            return PDU.ToString();
        }

        /// <summary>
        /// Initializes the components from a PDU string.
        /// </summary>
        /// <param name="Values">A string array of the current PDU.</param>
        protected override void SetValuesFromStrArray(OzLogSource logSource, string[] Values)
        {
            // A count other than two is logged only. A missing error text simply becomes empty.
            if (Values.Length != 2)
            {
                OzLogger.Log(logSource, LogLevel.Error, "For OzPDU_CIMD2_ResNegative, the number of fields must be 2, not " + Values.Length);
            }

            // The error code is read from the "900:" field and the text from "901:". A missing one
            // is stored as empty.
            EC = this.GetParameter(PARAMID_ERROR_CODE, Values);
            ET = this.GetParameter(PARAMID_ERROR_TEXT, Values);
        }
        #endregion
    }

    public class OzPDU_CIMD2_Res : OzPDU_CIMD2
    {
        /// <summary>
        /// Hook that response subclasses override to fill Presence. Each subclass constructor must
        /// call it, since this class never does.
        /// </summary>
        protected virtual void Init()
        {
        }
    }
    /// <summary>
    /// Base for positive replies. It adds nothing to OzPDU_CIMD2_Res.
    /// </summary>
    public class OzPDU_CIMD2_ResPositive : OzPDU_CIMD2_Res
    {
    }


}
