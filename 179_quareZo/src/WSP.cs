/*
 * Runs the WSP session layer on top of a WTP object: connecting, sending GET, POST and
 * acknowledgement PDUs, and parsing replies and redirects. The request builders produce raw PDU
 * strings in which each char carries one byte. sendPDU hands a PDU to wtp.postData and counts as
 * success only a Reply PDU whose status is OK or Accepted. connect makes at most three tries; on a
 * redirect it replaces the WTP with one aimed at the new gateway and raises onGatewayChanged.
 * WSPConstants maps status bytes to readable text for logging, and processSettings decodes
 * operator names from the settings into a sorted list.
 */
using System;
using System.Text;
using System.Collections;
using CyneTra;

namespace quareZo
    {
    public class WSP
        {
        /// <summary>
        /// Declared as chars because PDUs are assembled as strings in which each char stands for
        /// one byte.
        /// </summary>
        public const char
            // WSP Header Constants
            WSP_PDUTYPE_CONNECT = '\x01',							WSP_PDUTYPE_CONNECT_REPLY = '\x02',	WSP_PDUTYPE_CONNECT_REDIRECTY= '\x03',
            WSP_PDUTYPE_REPLY = '\x04',								WSP_PDUTYPE_DISCONNECT = '\x05',		WSP_PDUTYPE_PUSH = '\x06',
            WSP_PDUTYPE_CONFIRMED_PUSH = '\x07',					WSP_PDUTYPE_SUSPENDED = '\x08',			WSP_PDUTYPE_RESUME = '\x09',
            WSP_PDUTYPE_GET = '\x40',								WSP_PDUTYPE_OPTIONS = '\x41',			WSP_PDUTYPE_HEAD = '\x42',
            WSP_PDUTYPE_DELETE = '\x43',							WSP_PDUTYPE_TRACE = '\x44',				WSP_PDUTYPE_POST = '\x60',
            WSP_PDUTYPE_PUT = '\x61',								WSP_PDUTYPE_DATA_FRAGMENT = '\x80',		WSP_HEADER_USERAGENT = '\x29',
            WAP_PROTOCOL_VERSION_V1_0 = '\x10',


            // these are written to the _APP header and go to the server (client to server)
            WSP_ACCEPT_TYPE = '\x00',	WSP_ACCPET_CHARSET = '\x01',		WSP_ACCEPT_LANGUAGE = '\x03',	CHARSET_UTF8 = '\x6A',
            LANGUAGE_ENGLISH = '\x19',

            // Status Code Constants			
            WSP_STATUS_OK = '\x20',					WSP_STATUS_ACCEPTED = '\x22',			WSP_STATUS_MOVED_PERM = '\x31',			WSP_STATUS_MOVED_TEMP = '\x32',
            WSP_STATUS_AUTHREQ = '\x41';

        /// <summary>
        /// Replaced by applyRedirect, so every later request goes to the redirected gateway.
        /// </summary>
        private WTP wtp;
        /// <summary>
        /// Becomes true only after a Connect Reply has been acknowledged; once true, connect skips
        /// its loop entirely.
        /// </summary>
        private bool connected = false;
        private MMSError error;
        /// <summary>
        /// Invoked with the new gateway address as dotted text whenever a redirect is parsed; when
        /// it is null, no one is notified.
        /// </summary>
        public onNewGatewayType onGatewayChanged = null;
        private WSPConstants wspconst;
        /// <summary>
        /// Sent as the User-Agent value in the Connect, Get and Post PDUs.
        /// </summary>
        private string userAgent = "LG-CU500 Obigo/WAP2.0 Profile/MIDP-2.0 Configuration/CLDC-1.1 UP.Link/6.3.0.0.0";

        /// <summary>
        /// Bit masks tested against the redirect flags byte; encode1 also uses
        /// FLAG_PERMANENT_REDIRECT as the 0x80 it adds to each char.
        /// </summary>
        public const int
           FLAG_PERMANENT_REDIRECT = 0x80,               FLAG_REUSE_SECURITY_SESSION = 0x40;

        public WSP(OzLogger logger, string WAPGatewayIP, int WAPGatewayPort)
            {
            error = new MMSError(logger);
            wtp = new WTP(error.Logger, WAPGatewayIP, WAPGatewayPort);
            wspconst = new WSPConstants();
            }

        /// <summary>
        /// Each try posts the same Connect PDU. A Connect Reply is logged and then acknowledged,
        /// and the result of the ack decides the outcome. A redirect replaces the gateway and the
        /// loop tries again. An empty reply is logged as 4351 and followed by a 2 second wait. Any
        /// other first byte fails at once with a hex dump of the reply.
        /// </summary>
        public bool connect(out string errorMessage)
            {
            errorMessage = "";
            string pdu = buildPDUConnect();
            int cnt = 3;
            string res = "";
            while ((!connected) && (cnt > 0))
                {
                cnt--;
                wtp.postData(pdu, out res, out errorMessage);
                if (res.Length > 0)
                    {
                    if (res[0] == WSP_PDUTYPE_CONNECT_REPLY)
                        {
                        parsePDUConnectReply(res);
                        this.connected = wtp.ack(out errorMessage);
                        return (this.connected);
                        }
                    else if (res[0] == WSP_PDUTYPE_CONNECT_REDIRECTY)
                        {
                        applyRedirect(res, out errorMessage);
                        }
                    else
                        {
                        errorMessage = this.error.Report(4302, "PDU", CyneTraStrings.ToHexString(res));
                        return (false);
                        }
                    }
                else
                    {
                    // Only logged here: errorMessage keeps whatever postData set, and if the loop
                    // ends, the 4301 report below replaces it.
                    this.error.Report(4351);
                    System.Threading.Thread.Sleep(2000);
                    }
                }

            // Reached when all three tries were used without a Connect Reply, including the case
            // where a redirect on the third try left no try for the new gateway.
            if (cnt < 1)
                {
                errorMessage = this.error.Report(4301, "MSG", "Maximum number of WSP connect tries (3) exceeded.");
                return (false);
                }
            // Reached only when connected was already true on entry, so the loop never ran and
            // nothing was sent.
            return (true);
            }

        public bool get(string URL, out string respData, out string errorMessage)
            {
            string pdu = buildPDUGet(URL);
            return (this.sendPDU(pdu, out respData, out errorMessage));
            }

        public bool post(string URL, string contentType, string postData, out string respData, out string errorMessage)
            {
            string pdu = this.buildPDUPost(URL, contentType, postData);
            return (this.sendPDU(pdu, out respData, out errorMessage));
            }

        public bool ack(string URL, string transactionID, out string respData, out string errorMessage)
            {
            string pdu = buildPDUAck(URL, transactionID);
            return (this.sendPDU(pdu, out respData, out errorMessage));
            }

        /// <summary>
        /// Succeeds only if postData succeeds, the reply is not empty, its first byte is the Reply
        /// type 0x04, it parses, and its status is 0x20 or 0x22. The body after the header is
        /// returned in respData whether the status passes or not.
        /// </summary>
        bool sendPDU(string pdu, out string respData, out string errorMessage)
            {
            char statusCode;
            string rawResp = "";
            respData = "";
            if (!wtp.postData(pdu, out rawResp, out errorMessage))
                {
                return (false);
                }
            if (rawResp.Length > 0)
                {
                if (rawResp[0] == WSP_PDUTYPE_REPLY)
                    {
                    if (!parsePDUPostReply(rawResp, out statusCode, out respData, out errorMessage))
                        {
                        return (false);
                        }

                    bool isSuccess = false;
                    switch (statusCode)
                        {
                        case (WSP_STATUS_OK):
                            errorMessage = "";
                            isSuccess = true;
                            break;

                        case (WSP_STATUS_ACCEPTED):
                            errorMessage = "";
                            isSuccess = true;
                            break;

                        // Authorization and both moved statuses count as failures; no login or
                        // redirect is attempted.
                        case (WSP_STATUS_AUTHREQ):
                            errorMessage = error.Report(4308, "WSP Authorization requested.");
                            isSuccess = false;
                            break;


                        case (WSP_STATUS_MOVED_TEMP):
                            errorMessage = error.Report(4308, "No response received. Requested content moved permanently.");
                            isSuccess = false;
                            break;
                
                        case (WSP_STATUS_MOVED_PERM):
                            errorMessage = error.Report(4308, "No response received. Requested content moved permanently.");
                            isSuccess = false;
                            break;

                        // Any other status, such as 0x44 for 404 Not Found, is reported with the
                        // status byte in hex.
                        default:
                            errorMessage = error.Report(4308, "MSG", "Invalid status code " + CyneTraStrings.ToHexString(statusCode.ToString()));
                            isSuccess = false;
                            break;
                      }
                    return (isSuccess);
                    }
                // A non-empty reply of another PDU type is error 4307, and an empty reply is error
                // 4306.
                errorMessage = this.error.Report(4307, "MSG", CyneTraStrings.ToHexString(rawResp));
                return (false);
                }
            errorMessage = this.error.Report(4306);
            return (false);
            }

        /// <summary>
        /// Builds a POST PDU to mmscurl whose body is a short binary message. The body starts with
        /// encode1 codes: encode1 adds 0x80 to each char, so '\x0C' becomes 0x8C and '\x15' becomes
        /// 0x95. The transaction ID follows as NUL-terminated text.
        /// </summary>
        string buildPDUAck(string mmscurl, string transactionID)
            {
            StringBuilder ack = new StringBuilder();
            ack.Append(encode1('\x0C'));
            ack.Append('\x83');
            // 0x80 + 24 gives the byte 0x98.
            ack.Append((char)(0x80 + 24));	// Transaction ID
            ack.Append(transactionID + "\x00");
            ack.Append(encode1('\x0D'));
            ack.Append(encode1(WAP_PROTOCOL_VERSION_V1_0));
            ack.Append(encode1('\x15'));

            ack.Append("\x81");
            ack.Append(encode1('\x11'));
            ack.Append(encode1('\x00'));

            StringBuilder pdu = new StringBuilder();
            pdu.Append('\x60');
            // The URL length goes in as a single char taken directly from mmscurl.Length.
            pdu.Append((char)mmscurl.Length);
            // The header length of 5 matches the five bytes appended after the URL (0xBE 0x80 0xBE
            // 0xC7 0x80), so changing those bytes means changing this count as well.
            pdu.Append('\x05');
            pdu.Append(mmscurl);

            pdu.Append('\xBE');
            pdu.Append('\x80');

            pdu.Append('\xBE');
            pdu.Append('\xC7');
            pdu.Append('\x80');


            pdu.Append(ack.ToString());
            return (pdu.ToString());
            }




        /// <summary>
        /// The GET PDU is type 0x40, then a URL length char and the URL, then the headers with no
        /// length field of their own. 0x80 is the Accept code 0x00 with the high bit set, followed
        /// by the content type text and a NUL. 0xA9 is User-Agent 0x29 with the high bit set,
        /// followed by the agent string and a NUL.
        /// </summary>
        string buildPDUGet(string URL)
            {
            string extraHeader =
                "\x80" + "application/vnd.wap.mms-message" + "\x00" +"\xA9"+ userAgent + "\x00";

            StringBuilder res = new StringBuilder();
            res.Append(WSP_PDUTYPE_GET);
            res.Append((char)URL.Length);
            res.Append(URL);
            res.Append(extraHeader);
            return (res.ToString());
            }

        string buildPDUPost(string URL, string contentType, string postData)
            {
            // The header length counts the content type text, both NULs, the 0xA9 byte and the
            // agent string. For example, a 3-char content type gives 3 + 1 + 1 + userAgent.Length
            // + 1.
            string extraHeader = contentType + "\x00"+"\xA9"+ userAgent + "\x00";

            int URLLength = URL.Length;
            int headerLength = extraHeader.Length;

            StringBuilder pdu = new StringBuilder();
            pdu.Append(WSP_PDUTYPE_POST);
            pdu.Append((char)URLLength);
            // Unlike GET, POST carries a header length, so the receiver can tell where the headers
            // end and postData begins.
            pdu.Append((char)headerLength);
            pdu.Append(URL);
            pdu.Append(extraHeader);
            pdu.Append(postData);
            return (pdu.ToString());
            }


        /// <summary>
        /// The Connect PDU is type 0x01, version 0x10, one char each for the capability and header
        /// lengths, then both blocks. The capabilities are two entries, each starting with the
        /// length byte 0x04 and then 0x80 or 0x81 followed by the LittleEndianEncode result. The
        /// headers are the encoded User-Agent code with the agent string, then a text header name
        /// and value, each ending in NUL.
        /// </summary>
        string buildPDUConnect()
            {
            string MMSEncodingVersion = CyneTraStrings.LittleEndianEncode(340000);

            string capabilities = "\x04\x80" + MMSEncodingVersion + "\x04\x81" + MMSEncodingVersion;
            string headers =
                encode1(WSP_HEADER_USERAGENT) +
                userAgent+"\x00" +
                "Encoding-Version" + "\x00" + "1.3" + "\x00";
            StringBuilder pdu = new StringBuilder();
            pdu.Append(WSP_PDUTYPE_CONNECT);
            pdu.Append(WAP_PROTOCOL_VERSION_V1_0);
            pdu.Append((char)capabilities.Length);
            pdu.Append((char)headers.Length);
            pdu.Append(capabilities);
            pdu.Append(headers);
            return (pdu.ToString());
            }


        /// <summary>
        /// Only logs the reply. It skips the type char, reads the session ID, capability length and
        /// header length, takes capLength chars as capabilities and shows the rest with NULs
        /// replaced by spaces. Nothing is stored, and a parse failure is logged as 4352 and
        /// swallowed, so connect still goes on to the ack.
        /// </summary>
        public void parsePDUConnectReply(string wspresp)
            {
            try
                {
				string raw = wspresp;
                CyneTraStrings.Splitchar(ref raw);
                uint wspSessionID = CyneTraStrings.SplitUIntVal(ref raw);
                uint capLength = CyneTraStrings.SplitUIntVal(ref raw);
                uint headerLength = CyneTraStrings.SplitUIntVal(ref raw);
                string capabilities = CyneTraStrings.Splitnum((int)capLength, ref raw);
                string headers = raw.Replace('\x00', ' ');
                error.Report(4381, "MSG", "MMS Transfer : S-Connect.res: Session ID=" + wspSessionID + "; Capabilities length=" + capLength + ";Headers length=" + headerLength + ";capabilites=" + capabilities + ";headers=" + headers + ";");
                }
            catch
                {
                this.error.Report(4352, "PDU", CyneTraStrings.ToHexString(wspresp));
                }
            }

        /// <summary>
        /// If connected is already true, connect returns true at once without sending a Connect to
        /// the new gateway.
        /// </summary>
        public bool parsePDURedirect(string pdu, out string errorMessage)
            {
            if (!applyRedirect(pdu, out errorMessage))
                {
                return (false);
                }
            return (this.connect(out errorMessage));
            }

        /// <summary>
        /// Skips two chars and reads the flags char. When the permanent bit is set, one more char
        /// is discarded. When the reuse bit is set, a 16-bit port is read; otherwise the port is
        /// 9201. The next four chars become the IPv4 octets. For example, flags 0xC0 set both bits,
        /// while 0x80 leaves the port at 9201.
        /// </summary>
        bool applyRedirect(string pdu, out string errorMessage)
            {           
            errorMessage = "";

            int port;
            string newIP;

            // raw keeps the whole PDU for the error report, because the Splitchar calls read pdu
            // forward one value at a time.
            string raw = pdu;
            try
                {
                CyneTraStrings.Splitchar(ref pdu); // 0x01;
                CyneTraStrings.Splitchar(ref pdu); // transactionID;

                bool permanentRedirect = false;
                bool reuseSecuritySession = false;
                char redirectFlag = CyneTraStrings.Splitchar(ref pdu); // redirect flags;
                if ((redirectFlag & FLAG_PERMANENT_REDIRECT) > 0)
                    {
                    permanentRedirect = true;
                    }
                if ((redirectFlag & FLAG_REUSE_SECURITY_SESSION) > 0)
                    {
                    reuseSecuritySession = true;
                    }

                if (permanentRedirect == true)
                    {
                    CyneTraStrings.Splitchar(ref pdu); // discard 0x80; // this becomes the new default address
                    }

                 port = 9201;
                if (reuseSecuritySession == true)
                    {
                         port = CyneTraStrings.SplitUint16(ref pdu);
                    }

 // new default address
                 newIP = (int)pdu[0] + "." + (int)pdu[1] + "." + (int)pdu[2] + "." + (int)pdu[3];
                // The handler runs inside the try and before the new WTP is built, so an exception
                // it throws is reported as error 4305 and the gateway is not switched.
                if (this.onGatewayChanged != null)
                    {
                    this.onGatewayChanged(newIP);
                    }               
                }
            catch(Exception e)
                {
                errorMessage = this.error.Report(4305, "PDU", CyneTraStrings.ToHexString(raw), "MSG",e.Message);
                return(false);
                }
           // From here on, connect retries and requests go through this WTP at newIP and port.
           this.wtp = new WTP(error.Logger, newIP, port);
            return (true);
            }


        /// <summary>
        /// Shortens text for logging. Text of 1024 or 1025 chars passes unchanged, while a
        /// 2000-char string becomes its first 1023 chars plus "...", 1026 chars in all.
        /// </summary>
        string niceString(string ts)
            {
            if (ts.Length > 1025)
                {
                return (ts.Substring(0, 1023) + "...");
                }
            return (ts);
            }

        /// <summary>
        /// Char 1 is the status, and char 2 is the header length as a single char. The header is
        /// logged starting at index 2 for that many chars, and the content starts at header length
        /// + 3. For example, a length of 5 puts the content at index 8. An index error sets the
        /// status to 255 and reports 4307.
        /// </summary>
        bool parsePDUPostReply(string respPdu,out char statusCode, out string responseData,out string errorMessage)
            {
            try
                {
                statusCode = respPdu[1];
                // Hashtable returns null for a status missing from the table, so the log then
                // shows nothing after the dash.
                string scd = (string)wspconst.WSPStatus[statusCode];
                error.Report(4381, "MSG", "REPLY received - " + scd);

                // the 3rd char tells us where the header ends
                // we go to the end of the header and read the content-type
                char wspHeaderLength = respPdu[2];
                error.Report(4381, "MSG", "Header: " + respPdu.Substring(2, wspHeaderLength));
                error.Report(4381, "MSG", "Header (HEX): " + CyneTraStrings.ToHexString(respPdu.Substring(2, wspHeaderLength)));
                responseData = respPdu.Substring(wspHeaderLength + 3, respPdu.Length - (wspHeaderLength + 3));
                error.Report(4381, "MSG", "Content: " + niceString(responseData));
                errorMessage = "";
                return true;
                }
            catch (Exception e)
                {
                statusCode = (char)255;
                responseData = "";
                errorMessage = error.Report(4307, "MSG", e.Message);
                return (false);
                }
            }

		/// <summary>
		/// Decodes each key of mmscList with WDP.decodeName using a fixed keyword and offset 12,
		/// which decodeName reduces to 0. It trims the result, stores it with the original value in
		/// myNiceSettings and adds it to operatorNames, which is then sorted. Hashtable.Add throws
		/// on a duplicate, so two keys that decode to the same trimmed name stop the loop.
		/// </summary>
		public static void processSettings(quareZoSettings mySettings)
            {
            string keyword = "Your IP address has been reported to ozeki.";
			string name = ""; 
                    
            foreach (DictionaryEntry op in mySettings.mmscList)
                {
                name = (string)op.Key;
                name = WDP.decodeName(12, keyword, name).Trim();                
                mySettings.myNiceSettings.Add(name, op.Value);
                mySettings.operatorNames.Add(name);
                }
            mySettings.operatorNames.Sort();
            }

        public string encode1(char bytec) { return (encode1(bytec.ToString())); }


        /// <summary>
        /// Adds 0x80 to every char, setting the high bit on values below 0x80; for example, '\x29'
        /// becomes '\xA9'.
        /// </summary>
        public string encode1(string bytes)
            {
            string result = "";
            for (int i = 0; i < bytes.Length; i++)
                {
                result += ((char)(bytes[i] + FLAG_PERMANENT_REDIRECT)).ToString();
                }
            return (result);
            }
        }

    /// <summary>
    /// Holds field-name codes, parameter codes and charset numbers as constants; of its members,
    /// only WSPStatus is read in the code shown, by parsePDUPostReply.
    /// </summary>
    public class WSPConstants
     {
    public const char FN_ACCEPT = '\x00';
    public const char FN_ACCEPT_CHARSET_DEP = '\x01';
    public const char FN_ACCEPT_ENCODING_DEP = '\x02';
    public const char FN_ACCEPT_LANGUAGE = '\x03';
    public const char FN_ACCEPT_RANGES = '\x04';
    public const char FN_AGE = '\x05';
    public const char FN_ALLOW = '\x06';
    public const char FN_AUTHORIZATION = '\x07';
    public const char FN_CACHE_CONTROL_DEP = '\x08';
    public const char FN_CONNECTION = '\x09';
    public const char FN_CONTENT_BASE = '\x0A';
    public const char FN_CONTENT_ENCODING = '\x0B';
    public const char FN_CONTENT_LANGUAGE = '\x0C';
    public const char FN_CONTENT_LENGTH = '\x0D';
    public const char FN_CONTENT_LOCATION = '\x0E';
    public const char FN_CONTENT_MD5 = '\x0F';
    public const char FN_CONTENT_RANGE_DEP = '\x10';
    public const char FN_CONTENT_TYPE = '\x11';
    public const char FN_DATE = '\x12';
    public const char FN_ETAG = '\x13';
    public const char FN_EXPIRES = '\x14';
    public const char FN_FROM = '\x15';
    public const char FN_HOST = '\x16';
    public const char FN_IF_MODIFIED_SINCE = '\x17';
    public const char FN_IF_MATCH = '\x18';
    public const char FN_IF_NONE_MATCH = '\x19';
    public const char FN_IF_RANGE = '\x1A';
    public const char FN_IF_UNMODIFIED_SINCE = '\x1B';
    public const char FN_LOCATION = '\x1C';
    public const char FN_LAST_MODIFIED = '\x1D';
    public const char FN_MAX_FORWARDS = '\x1E';
    public const char FN_PRAGMA = '\x1F';
    public const char FN_PROXY_AUTHENTICATE = '\x20';
    public const char FN_PROXY_AUTHORIZATION = '\x21';
    public const char FN_PUBLIC = '\x22';
    public const char FN_RANGE = '\x23';
    public const char FN_REFERER = '\x24';
    public const char FN_RETRY_AFTER = '\x25';
    public const char FN_SERVER = '\x26';
    public const char FN_TRANSFER_ENCODING = '\x27';
    public const char FN_UPGRADE = '\x28';
    public const char FN_USER_AGENT = '\x29';
    public const char FN_VARY = '\x2A';
    public const char FN_VIA = '\x2B';
    public const char FN_WARNING = '\x2C';
    public const char FN_WWW_AUTHENTICATE = '\x2D';
    public const char FN_CONTENT_DISPOSITION = '\x2E';
    public const char FN_X_WAP_APPLICATION_ID = '\x2F';
    public const char FN_X_WAP_CONTENT_URI = '\x30';
    public const char FN_X_WAP_INITIATOR_URI = '\x31';
    public const char FN_ACCEPT_APPLICATION = '\x32';
    public const char FN_BEARER_INDICATION = '\x33';
    public const char FN_PUSH_FLAG = '\x34';
    public const char FN_PROFILE = '\x35';
    public const char FN_PROFILE_DIFF = '\x36';
    public const char FN_PROFILE_WARNING = '\x37';
    public const char FN_EXPECT = '\x38';
    public const char FN_TE = '\x39';
    public const char FN_TRAILER = '\x3A';
    public const char FN_ACCEPT_CHARSET = '\x3B';
    public const char FN_ACCEPT_ENCODING = '\x3C';
    public const char FN_CACHE_CONTROL = '\x3D';
    public const char FN_CONTENT_RANGE = '\x3E';
    public const char FN_X_WAP_TOD = '\x3F';
    public const char FN_CONTENT_ID = '\x40';
    public const char FN_SET_COOKIE = '\x41';
    public const char FN_COOKIE = '\x42';
    public const char FN_ENCODING_VERSION = '\x43';
    public const char FN_PROFILE_WARNING14 = '\x44';
    public const char FN_CONTENT_DISPOSITION14 = '\x45';
    public const char FN_X_WAP_SECURITY = '\x46';
    public const char FN_CACHE_CONTROL14 = '\x47';
    public const char FN_EXPECT15 = '\x48';
    public const char FN_X_WAP_LOC_INVOCATION = '\x49';
    public const char FN_X_WAP_LOC_DELIVERY = '\x4A';

    public const char WSP_PARAMETER_Q = '\x00';
    public const char WSP_PARAMETER_Charset = '\x01';
    public const char WSP_PARAMETER_Level = '\x02';
    public const char WSP_PARAMETER_Type = '\x03';
    public const char WSP_PARAMETER_Name = '\x05';
    public const char WSP_PARAMETER_Filename = '\x06';
    public const char WSP_PARAMETER_Padding = '\x08';
    public const char WSP_PARAMETER_Start = '\x0A';
    public const char WSP_PARAMETER_Start_info = '\x0B';
    public const char WSP_PARAMETER_Comment = '\x0C';
    public const char WSP_PARAMETER_Domain = '\x0D';
    public const char WSP_PARAMETER_Max_Age = '\x0E';
    public const char WSP_PARAMETER_Path = '\x0F';
    public const char WSP_PARAMETER_Secure = '\x10';
    public const char WSP_PARAMETER_SEC = '\x11';
    public const char WSP_PARAMETER_MAC = '\x12';
    public const char WSP_PARAMETER_Creation_date = '\x13';
    public const char WSP_PARAMETER_Modification_date = '\x14';
    public const char WSP_PARAMETER_Read_date = '\x15';
    public const char WSP_PARAMETER_Size = '\x16';

    public const int WSP_CHARSET_default = 0x00;
    public const int WSP_CHARSET_big5 = 0x07EA;
    public const int WSP_CHARSET_iso_10646_ucs_2 = 0x03E8;
    public const int WSP_CHARSET_iso_8859_1 = 0x04;
    public const int WSP_CHARSET_iso_8859_2 = 0x05;
    public const int WSP_CHARSET_iso_8859_3 = 0x06;
    public const int WSP_CHARSET_iso_8859_4 = 0x07;
    public const int WSP_CHARSET_iso_8859_5 = 0x08;
    public const int WSP_CHARSET_iso_8859_6 = 0x09;
    public const int WSP_CHARSET_iso_8859_7 = 0x0A;
    public const int WSP_CHARSET_iso_8859_8 = 0x0B;
    public const int WSP_CHARSET_iso_8859_9 = 0x0C;
    public const int WSP_CHARSET_shift_JIS = 0x11;
    public const int WSP_CHARSET_us_ascii = 0x03;
    public const int WSP_CHARSET_utf_8 = 0x6A;

    /// <summary>
    /// Keys are boxed chars and values are "code reason" text; each instance fills the table once
    /// in its constructor.
    /// </summary>
    public Hashtable WSPStatus = new Hashtable();
    public WSPConstants()
        {
        this.init_WSPStatus();
        }


    void init_WSPStatus()
        {
        // Status bytes run in groups. For example, 0x4A maps to 410 Gone, and the 4xx codes
        // continue past 0x4F, so 0x50 is 416.
        WSPStatus.Add('\x10', "100 Continue");
        WSPStatus.Add('\x11', "101 Switching Protocols");
        WSPStatus.Add('\x20', "200 OK");
        WSPStatus.Add('\x21', "201 Created");
        WSPStatus.Add('\x22', "202 Accepted");
        WSPStatus.Add('\x23', "203 Non-Authoritative Information");
        WSPStatus.Add('\x24', "204 No Content");
        WSPStatus.Add('\x25', "205 Reset Content");
        WSPStatus.Add('\x26', "206 Partial Content");
        WSPStatus.Add('\x30', "300 Multiple Choices");
        WSPStatus.Add('\x31', "301 Moved Permanently");
        WSPStatus.Add('\x32', "302 Moved Temporarily");
        WSPStatus.Add('\x33', "303 See Other");
        WSPStatus.Add('\x34', "304 Not Modified");
        WSPStatus.Add('\x35', "305 Use Proxy");
        WSPStatus.Add('\x37', "307 Temporary Redirect");
        WSPStatus.Add('\x40', "400 Bad Request");
        WSPStatus.Add('\x41', "401 Unauthorised");
        WSPStatus.Add('\x42', "402 Payment Required");
        WSPStatus.Add('\x43', "403 Forbidden");
        WSPStatus.Add('\x44', "404 Not Found");
        WSPStatus.Add('\x45', "405 Method Not Allowed");
        WSPStatus.Add('\x46', "406 Not Acceptable");
        WSPStatus.Add('\x47', "407 Proxy Authentication Required");
        WSPStatus.Add('\x48', "408 Request Timeout");
        WSPStatus.Add('\x49', "409 Conflict");
        WSPStatus.Add('\x4A', "410 Gone");
        WSPStatus.Add('\x4B', "411 Length Required");
        WSPStatus.Add('\x4C', "412 Precondition Failed");
        WSPStatus.Add('\x4D', "413 Request Entity Too Large");
        WSPStatus.Add('\x4E', "414 Request-URI Too Large");
        WSPStatus.Add('\x4F', "415 Unsupported Media Type");
        WSPStatus.Add('\x50', "416 Requested Range Not Satisfiable");
        WSPStatus.Add('\x51', "417 Expectation Failed");
        WSPStatus.Add('\x60', "500 Internal Server Error");
        WSPStatus.Add('\x61', "501 Not Implemented");
        WSPStatus.Add('\x62', "502 Bad Gateway");
        WSPStatus.Add('\x63', "503 Service Unavailable");
        WSPStatus.Add('\x64', "504 Gateway Timeout");
        WSPStatus.Add('\x65', "505 WSP/HTTP Version Not Supported");
        }
     }

    }
