/*
 * Builds a node tree for a WBXML provisioning document and converts it between XML text and WBXML
 * codes; errors are added to a caller-supplied ArrayList as ozXMLError entries rather than thrown.
 * A CHARACTERISTIC-LIST node reads from an XmlTextReader or a StreamReader of WBXML codes, creates
 * an ozXMLNodeCharacteristic for each child it meets, and passes the same reader to that child so
 * parsing continues inside it. Each PARM subclass fixes its NAME, the code written for that name,
 * and either a table from allowed VALUE strings to byte codes or a byte-length limit; its fromXML
 * checks VALUE against that and reads nothing from the reader. StringLengthComparer orders strings
 * by length, then by string.CompareTo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;

namespace Ozeki.WbXml
{
    /// <summary>
    /// ozXMLNodeCharacteristicList extends the ozXMLNode class, and it is the implementation of the CHARACTERISTIC-LIST element.
    /// </summary>
    public class ozXMLNodeCharacteristicList : ozXMLNode
    {
        #region constructors

        /// <summary>
        /// Parameterless form for parsing from XML, where fromXML fills the node afterwards.
        /// </summary>
        public ozXMLNodeCharacteristicList()
        {
            construct();
        }

        /// <summary>
        /// Form for parsing from WBXML: byteValue is the tag code already read from the stream,
        /// including its flag bits. construct runs first, so nodename, byteval and the limits are
        /// set before fromWBXMLHasAttrAndHasCont receives the code.
        /// </summary>
        public ozXMLNodeCharacteristicList(int byteValue)
        {
            construct();
            fromWBXMLHasAttrAndHasCont(byteValue);
        }

        #endregion

        #region constructors support methods

        /// <summary>
        /// Sets the fixed description of the element. Because maxAttributeCount is 0, fromXML
        /// reports any attribute on CHARACTERISTIC-LIST as an error, and canHaveChild marks it as a
        /// container of CHARACTERISTIC nodes.
        /// </summary>
        protected void construct()
        {
            nodename = "CHARACTERISTIC-LIST";
            canHaveChild = true;
            maxAttributeCount = 0;
            byteval = (0x05);
        }

        #endregion

        #region modified XML <==> XML methods

        /// <summary>
        /// Expects the reader to be on the CHARACTERISTIC-LIST start tag. Within this method an
        /// empty tag, an extra attribute or a missing CHARACTERISTIC child adds an error instead of
        /// throwing, and an exception raised during reading is caught and added as code 2
        /// (IOException) or code 0 (anything else).
        /// </summary>
        public override void fromXML(XmlTextReader xr, ArrayList errorList)
        {
            Object ERR_0;

            try
            {
                // An empty tag has no end element for the read loop below to stop at, so it is
                // reported as code 1 and parsing stops here.
                if (xr.IsEmptyElement)
                {
                    ERR_0 = new ozXMLError(1, nodename + " mustn't be empty tag!");
                    errorList.Add(ERR_0);
                    return;
                }
                else while (xr.MoveToNextAttribute())
                    {
                        // Values are trimmed, so VALUE=" x " is stored as "x". The reader is left
                        // on the last attribute, and the next xr.Read moves on to the first node
                        // after the start tag.
                        attributes.Add(xr.Name, xr.Value.Trim());
                    }

                // With a limit of 0, a single attribute is enough to fail: error code 3 is added
                // and the method returns before any child is read, leaving the reader inside the
                // element.
                if (attributes.Count > maxAttributeCount)
                {
                    hasAttribute = true;
                    ERR_0 = new ozXMLError(3, nodename + " mustn't be more attributes than " + maxAttributeCount.ToString() + "!");
                    errorList.Add(ERR_0);
                    return;
                }
                else if (attributes.Count > 0) hasAttribute = true;



                bool end = false;
                bool gotChild = false;

                // Reads until the end tag whose upper-cased name equals nodename. Text, whitespace
                // and comment nodes fall through the switch and are ignored.
                while (xr.Read())
                {
                    switch (xr.NodeType)
                    {
                        case XmlNodeType.Element:
                            // The name is compared in upper case, so <characteristic> and
                            // <Characteristic> are both accepted.
                            if (xr.Name.ToUpper().Equals("CHARACTERISTIC"))
                            {
                                hasContent = true;
                                gotChild = true;
                                ozXMLNode newNode = new ozXMLNodeCharacteristic();
                                children.Add(newNode);
                                // The child reads from the same reader, so the loop resumes at
                                // whatever node the child's fromXML stopped on.
                                newNode.fromXML(xr, errorList);
                                break;
                            }
                            // An unknown element adds error code 1, but the loop keeps reading.
                            // Its content is scanned in this same loop, and its end tag does not
                            // stop parsing unless it is named CHARACTERISTIC-LIST.
                            ERR_0 = new ozXMLError(1, "Unknown XML tag in this context: " + xr.Name + "!");
                            errorList.Add(ERR_0);
                            break;
                        case XmlNodeType.EndElement:
                            // Only an end tag named like this node stops the loop. For example,
                            // </characteristic-list> upper-cases to CHARACTERISTIC-LIST and
                            // matches; other end tags are skipped.
                            if (xr.Name.ToUpper().Equals(nodename)) end = true;
                            break;
                    }
                    if (end == true) break;
                }
                // Reported even when the reader ran out before the closing tag, as long as no
                // CHARACTERISTIC start tag was seen.
                if (!gotChild)
                {
                    ERR_0 = new ozXMLError(1, nodename + " mustn't be empty!");
                    errorList.Add(ERR_0);
                }
            }
            catch (System.Exception ex)
            {
                if (ex is System.IO.IOException)
                {
                    ERR_0 = new ozXMLError(2, ex.Message);
                    errorList.Add(ERR_0);
                }
                else
                {
                    ERR_0 = new ozXMLError(0, ex.Message);
                    errorList.Add(ERR_0);
                }
            }
        }

        #endregion

        #region WBXML <==> modified XML methods

        // WBXML to XML
        public override void fromWBXML(StreamReader sr, ArrayList errorList)
        {
            // Reads one code at a time until WBXML END (0x01) or the end of the stream. Each
            // CHARACTERISTIC tag code creates a child, which then reads its own part of the same
            // stream.
            Object ERR_0;

            try
            {
                bool end = false;
                // Peek returns -1 at the end of the stream, so the loop also stops when the input
                // runs out without an END code.
                while (sr.Peek() >= 0)
                {
                    int intValue = sr.Read();
                    switch (intValue)
                    {
                        // 0x06 is the CHARACTERISTIC tag; the other three are the same tag with
                        // the WBXML attribute bit (0x80), the content bit (0x40), or both set,
                        // e.g. 0x06|0x80|0x40 = 0xC6.
                        case 0x06:
                        case 0x86:
                        case 0x46:
                        case 0xC6:
                            fromWBXMLCreateAndAddChildNode(intValue, sr, errorList);
                            break;
                        // WBXML END closes this list. Any END codes inside a child are consumed by
                        // that child's own fromWBXML before control returns here.
                        case 0x01:
                            end = true;
                            break;
                        default:
                            // An unexpected code is reported in hex as error code 4 and then
                            // skipped, so parsing continues with the next code rather than
                            // stopping.
                            string hexCode = String.Format("{0:X2}", intValue);
                            ERR_0 = new ozXMLError(4, "Code " + hexCode + " is not CHARACTERISTIC element!");
                            errorList.Add(ERR_0);
                            break;
                    }
                    if (end) break;
                }

                // Reached when the stream ended before 0x01, i.e. the list was cut short.
                if (!end)
                {
                    ERR_0 = new ozXMLError(4, "No end for " + nodename + "!");
                    errorList.Add(ERR_0);
                }
            }
            catch (System.Exception ex)
            {
                if (ex is System.IO.IOException)
                {
                    ERR_0 = new ozXMLError(2, ex.Message);
                    errorList.Add(ERR_0);
                }
                else
                {
                    ERR_0 = new ozXMLError(0, ex.Message);
                    errorList.Add(ERR_0);
                }
            }
        }

        #endregion

        #region private help methods for conversions

        /// <summary>
        /// The child gets the full tag code, including its flag bits, and reads its attributes and
        /// content from the shared stream before the caller's loop reads the next code.
        /// </summary>
        protected void fromWBXMLCreateAndAddChildNode(int byteValue, StreamReader sr, ArrayList errorList)
        {
            ozXMLNode newNode = new ozXMLNodeCharacteristic(byteValue);
            children.Add(newNode);
            newNode.fromWBXML(sr, errorList);
        }

        #endregion
    }

    #region helper class for SMSPushRpt

    /// <summary>
    /// Common base for PARM elements. These always carry exactly the NAME and VALUE attributes and
    /// are encoded in WBXML as tag 0x07, followed by a name code and then either a value code or an
    /// inline string. Each subclass sets NAME, bytevalOfName and its VALUE rule in its constructor.
    /// </summary>
    class ozXMLNodeParm : ozXMLNode
    {
        #region fields

        /// <summary>The attribute names of a PARM element, in upper case.</summary>
        public const string WAP_OTA_parm_node_attribute_name_string = "NAME";
        public const string WAP_OTA_parm_node_attribute_value_string = "VALUE";

        /// <summary>
        /// Upper bound for VALUE, used by ParmValueValueCheck only when
        /// possibleAttributeValuesAndItsByteCodes is empty. Subclasses that fill the table leave it
        /// at 0.
        /// </summary>
        protected int maxLengthInBytes;

        /// <summary>
        /// The code written right after the PARM tag in toWBXML to identify which parameter this
        /// is, e.g. 0x14 for PORT.
        /// </summary>
        public int bytevalOfName;

        /// <summary>
        /// Maps a VALUE string to a List&lt;string&gt; of PARM names that go with it; in this file
        /// only the bearer subclass fills it and optionalParmNames.
        /// </summary>
        public Hashtable mandatoryParmNames = new Hashtable();

        public Hashtable optionalParmNames = new Hashtable();

        #endregion

        #region constructor

        /// <summary>
        /// Subclass constructors call this implicitly before their own body runs, so the NAME and
        /// VALUE keys already exist when they assign through the indexer, and nodename is already
        /// "PARM".
        /// </summary>
        protected ozXMLNodeParm()
        {
            construct();
        }

        #endregion

        #region private construct

        protected void construct()
        {
            nodename = "PARM";
            canHaveChild = false;
            maxAttributeCount = 2;
            byteval = (0x07);

            // Both keys are added up front, so GetNameOfName, GetValueOfValue and toWBXML find
            // them even on a node whose subclass never sets VALUE.
            attributes.Add("NAME", "");
            attributes.Add("VALUE", "");
        }

        #endregion

        #region special methods for help

        /// <summary>
        /// Reverse lookup from a WBXML value code to its VALUE string. For a bearer node, 0x46 sets
        /// VALUE to "GSM/SMS". A code that is not in the table leaves VALUE unchanged. The table is
        /// scanned fully, so if two keys shared a code, the one enumerated last would win.
        /// </summary>
        public void setAttrValue(int valueByte)
        {
            if (possibleAttributeValuesAndItsByteCodes.ContainsValue(valueByte))
            {
               IDictionaryEnumerator IDE = possibleAttributeValuesAndItsByteCodes.GetEnumerator();
               while (IDE.MoveNext()) 
                    
               {
                   // Both sides are boxed ints here, so Equals compares the numbers, which matches
                   // how the table values are stored in the subclass constructors.
                   if (IDE.Value.Equals(valueByte))
                   {
                       attributes["VALUE"] = IDE.Key.ToString();
                   }
               }
            }
        }
        #endregion
        #region special protected methods to check VALUE values

        /// <summary>
        /// Validates VALUE in one of two modes. If a value table exists, VALUE must be one of its
        /// keys exactly; for example PORT accepts "9201" and rejects "8080" with error code 3.
        /// Otherwise VALUE is checked against maxLengthInBytes through
        /// ozBaseThingsForWBXML.isGoodStringLengthInBytes. Returns false after adding the error.
        /// </summary>
        protected virtual bool ParmValueValueCheck(ArrayList errorList)
        {
            if (possibleAttributeValuesAndItsByteCodes.Count != 0)
            {
                if (!possibleAttributeValuesAndItsByteCodes.ContainsKey(attributes["VALUE"].ToString()))
                {
                    ozXMLError ERR_0 = new ozXMLError(3, "VALUE=\"" + attributes["VALUE"].ToString() + "\" in not possible in "+attributes["NAME"].ToString()+" named " + nodename + "!");
                    errorList.Add(ERR_0);
                    return false;
                }
            }
            else if (!ozBaseThingsForWBXML.isGoodStringLengthInBytes(attributes["VALUE"].ToString(), maxLengthInBytes))
            {
                ozXMLError ERR_0 = new ozXMLError(3, "\"" + attributes["VALUE"].ToString() + "\" is longer than " + maxLengthInBytes.ToString() + " byte(s)!");
                errorList.Add(ERR_0);
                return false;
            }

            return true;
        }

        public string GetNameOfName()
        {
            return attributes["NAME"].ToString();
        }

        public string GetValueOfValue()
        {
            return attributes["VALUE"].ToString();
        }

        #endregion
        
        #region modified XML <==> XML methods
        
        /// <summary>
        /// Writes a self-closing element such as &lt;PARM NAME="PORT" VALUE="9201"/&gt; followed by
        /// newLineString, passing both attribute values through CyneTraStrings.XmlStringEncode.
        /// </summary>
        public override void toXML(StringBuilder sb, string newLineString)
        {
            StringBuilder hparmstr = new StringBuilder();
            //open standard parm
            hparmstr.Append(" NAME=\"" + CyneTraStrings.XmlStringEncode(attributes["NAME"].ToString()) + "\"");
            if (attributes.ContainsKey("VALUE"))
            {
                hparmstr.Append(" VALUE=\"" + CyneTraStrings.XmlStringEncode(attributes["VALUE"].ToString()) + "\"");
            }
            sb.Append("<" + nodename + hparmstr.ToString() + "/>");
            sb.Append(newLineString);

        }
        
        #endregion

        #region WBXML <==> modified XML methods

        //XML to WBXML
        public override void toWBXML(StringBuilder sb, ArrayList errorList)
        {
            // Emits the tag start from byteval and the hasAttribute and hasContent flags, then the
            // name code. For PORT with VALUE "9201" the next code is 0x61 from the table; for a
            // free-text value such as PROXY it is 0x11 followed by the inline string. The closing
            // tag is written last.
            ozBaseThingsForWBXML.tagStart2WBXML(sb, hasAttribute, hasContent, byteval);
            sb.Append((char)bytevalOfName);
            if (possibleAttributeValuesAndItsByteCodes.Count != 0)
            {
                // The VALUE has to be a key of the table here, which is what ParmValueValueCheck
                // verifies. The boxed int is unboxed and then narrowed to a char.
                sb.Append((char)(int)possibleAttributeValuesAndItsByteCodes[attributes["VALUE"]]);
            }
            else
            {
                sb.Append((char)(0x11));
                ozBaseThingsForWBXML.inlineString2WBXML(sb, attributes["VALUE"].ToString());
            }
            ozBaseThingsForWBXML.tagEnd2WBXML(sb);
        }
        
        #endregion
    }

#region standard app-id parm elements

    /// <summary>
    /// extends the ozXMLNode class and it is the implementation of the PARM element with NAME="BEARER" attribute
    /// </summary>
    class ozXMLNodeParmBearer : ozXMLNodeParm
    {
        /// <summary>
        /// The bearer type decides which other PARM elements belong with it. Each of the five
        /// allowed VALUE strings gets its own mandatory and optional name list. For example,
        /// GSM/SMS requires PROXY and SMS_SMSC_ADDRESS and allows PORT.
        /// </summary>
        public ozXMLNodeParmBearer(string Value, bool hasAttr)
        {
            bytevalOfName = (0x12);
            attributes["NAME"] = "BEARER";
            attributes["VALUE"] = Value;
            hasAttribute = hasAttr;
            possibleAttributeValuesAndItsByteCodes["GSM/CSD"] = (0x45);//69
            possibleAttributeValuesAndItsByteCodes["GSM/SMS"] = (0x46);//70
            possibleAttributeValuesAndItsByteCodes["GSM/USSD"] = (0x47);//71
            possibleAttributeValuesAndItsByteCodes["IS-136/CSD"] = (0x48);//72
            possibleAttributeValuesAndItsByteCodes["GPRS"] =(0x49);//73
            // A fresh list is created before each Add, so every bearer key owns its own list and
            // none are shared between the two tables.
            List<string> list;
            list = new List<string>();
            list.Add("PORT");
            list.Add("CSD_CALLTYPE");
            list.Add("CSD_CALLSPEED");
            list.Add("PPP_AUTHTYPE");
            list.Add("PPP_AUTHNAME");
            list.Add("PPP_AUTHSECRET");
            list.Add("PPP_LOGINTYPE");
            list.Add("PROXY_AUTHNAME");
            list.Add("PROXY_AUTHSECRET");
            list.Add("PROXY_LOGINTYPE");
            list.Add("ISP_NAME");
            // GSM/CSD and IS-136/CSD get the same mandatory pair, PROXY and CSD_DIALSTRING. Their
            // optional lists differ only in that GSM/CSD also allows the CSD call type and speed.
            optionalParmNames.Add("GSM/CSD", list);
            list = new List<string>();
            list.Add("PROXY");
            list.Add("CSD_DIALSTRING");
            mandatoryParmNames.Add("GSM/CSD", list);
            
	        list = new List<string>();
            list.Add("PORT");
            optionalParmNames.Add("GSM/SMS", list);
            list = new List<string>();
            list.Add("PROXY");
            list.Add("SMS_SMSC_ADDRESS");
            mandatoryParmNames.Add("GSM/SMS", list);
            list = new List<string>();
            list.Add("PORT");
            optionalParmNames.Add("GSM/USSD", list);
            list = new List<string>();
            list.Add("PROXY");
            list.Add("PROXY_TYPE");
            list.Add("USSD_SERVICE_CODE");
            mandatoryParmNames.Add("GSM/USSD", list);
	        list = new List<string>();
            list.Add("PORT");
            list.Add("PPP_AUTHTYPE");
            list.Add("PPP_AUTHNAME");
            list.Add("PPP_AUTHSECRET");
            list.Add("PPP_LOGINTYPE");
            list.Add("PROXY_AUTHNAME");
            list.Add("PROXY_AUTHSECRET");
            list.Add("PROXY_LOGINTYPE");
            list.Add("ISP_NAME");
            optionalParmNames.Add("IS-136/CSD", list);
            list = new List<string>();
            list.Add("PROXY");
            list.Add("CSD_DIALSTRING");
            mandatoryParmNames.Add("IS-136/CSD", list);

	
            // GPRS is the only bearer whose optional names include GPRS_ACCESSPOINTNAME and whose
            // mandatory list is just PROXY.
            list = new List<string>();
	        list.Add("PORT");
	        list.Add("GPRS_ACCESSPOINTNAME");
	        list.Add("PPP_AUTHTYPE");
	        list.Add("PPP_AUTHNAME");
	        list.Add("PPP_AUTHSECRET");
	        list.Add("PPP_LOGINTYPE");
	        list.Add("PROXY_AUTHNAME");
	        list.Add("PROXY_AUTHSECRET");
	        list.Add("PROXY_LOGINTYPE");
	        list.Add("ISP_NAME");
            optionalParmNames.Add("GPRS", list);
	        list = new List<string>();
            list.Add("PROXY");
            mandatoryParmNames.Add("GPRS", list);
	
        }


        /// <summary>
        /// VALUE is already set by the constructor, so parsing here means only validating it. The
        /// reader is not moved, and the bool result is dropped; failures show up only in errorList.
        /// </summary>
        public override void fromXML(XmlTextReader xr, ArrayList errorList)
        {
            ParmValueValueCheck(errorList);
        }
    }

    /// <summary>
    /// extends the ozXMLNode class and it is the implementation of the PARM element with NAME="CSD_CALLSPEED" attribute
    /// </summary>
    class ozXMLNodeParmCSDCallspeed : ozXMLNodeParm
    {
        /// <summary>
        /// A fixed set of line speeds, each with its own value code. Any other speed string fails
        /// ParmValueValueCheck.
        /// </summary>
        public ozXMLNodeParmCSDCallspeed(string Value, bool hasAttr)
        {
            bytevalOfName = (0x29);
            attributes["NAME"] = "CSD_CALLSPEED";
            attributes["VALUE"] = Value;
            hasAttribute = hasAttr;
            possibleAttributeValuesAndItsByteCodes["AUTO"] = (0x6A);//106
            possibleAttributeValuesAndItsByteCodes["9600"] = (0x6B);//107
            possibleAttributeValuesAndItsByteCodes["14400"] = (0x6C);//108
            possibleAttributeValuesAndItsByteCodes["19200"] = (0x6D);//109
            possibleAttributeValuesAndItsByteCodes["28800"] = (0x6E);//110
            possibleAttributeValuesAndItsByteCodes["38400"] = (0x6F);//111
            possibleAttributeValuesAndItsByteCodes["43200"] = (0x74);//116
            possibleAttributeValuesAndItsByteCodes["57600"] = (0x75);//117

        }

        public override void fromXML(XmlTextReader xr, ArrayList errorList)
        {
            ParmValueValueCheck(errorList);
        }
    }

    /// <summary>
    /// extends the ozXMLNode class and it is the implementation of the PARM element with NAME="CSD_CALLTYPE" attribute
    /// </summary>
    class ozXMLNodeParmCSDCallType : ozXMLNodeParm
    {
        /// <summary>
        /// Only ANALOGUE and ISDN are accepted; the match is case-sensitive because it is an exact
        /// table key lookup.
        /// </summary>
        public ozXMLNodeParmCSDCallType(string Value, bool hasAttr)
        {
            bytevalOfName = (0x28);
            attributes["NAME"] = "CSD_CALLTYPE";
            attributes["VALUE"] = Value;
            hasAttribute = hasAttr;
            possibleAttributeValuesAndItsByteCodes["ANALOGUE"] = (0x72);//114
            possibleAttributeValuesAndItsByteCodes["ISDN"] = (0x73);//115
        }

        public override void fromXML(XmlTextReader xr, ArrayList errorList)
        {
            ParmValueValueCheck(errorList);
        }
    }

    /// <summary>
    /// extends the ozXMLNode class and it is the implementation of the PARM element with NAME="CSD_DIALSTRING" attribute
    /// </summary>
    class ozXMLNodeParmCSDDialstring : ozXMLNodeParm
    {
        /// <summary>
        /// A free-text value limited to 21 bytes, so toWBXML writes it as 0x11 plus an inline
        /// string.
        /// </summary>
        public ozXMLNodeParmCSDDialstring(string Value, bool hasAttr)
        {
            bytevalOfName = (0x21);
            maxLengthInBytes = 21;
            attributes["NAME"] = "CSD_DIALSTRING";
            attributes["VALUE"] = Value;
            hasAttribute = hasAttr;
        }

        public override void fromXML(XmlTextReader xr, ArrayList errorList)
        {
            ParmValueValueCheck(errorList);
        }
    }

    /// <summary>
    /// extends the ozXMLNode class and it is the implementation of the PARM element with NAME="GPRS_ACCESSPOINTNAME" attribute
    /// </summary>
    class ozXMLNodeParmGPRSAccessPointName : ozXMLNodeParm
    {
        /// <summary>
        /// Free-text value of at most 100 bytes, written inline in WBXML.
        /// </summary>
        public ozXMLNodeParmGPRSAccessPointName(string Value, bool hasAttr)
        {
            bytevalOfName = (0x1C);
            maxLengthInBytes = 100;
            attributes["NAME"] = "GPRS_ACCESSPOINTNAME";
            attributes["VALUE"] = Value;
            hasAttribute = hasAttr;
        }

        public override void fromXML(XmlTextReader xr, ArrayList errorList)
        {
            ParmValueValueCheck(errorList);
        }
    }

    /// <summary>
    /// extends the ozXMLNode class and it is the implementation of the PARM element with NAME="ISP_NAME" attribute
    /// </summary>
    class ozXMLNodeParmISPName : ozXMLNodeParm
    {
        /// <summary>
        /// Free-text value of at most 20 bytes.
        /// </summary>
        public ozXMLNodeParmISPName(string Value, bool hasAttr)
        {
            bytevalOfName = (0x7E);
            maxLengthInBytes = 20;
            attributes["NAME"] = "ISP_NAME";
            attributes["VALUE"] = Value;
            hasAttribute = hasAttr;
        }

        public override void fromXML(XmlTextReader xr, ArrayList errorList)
        {
            ParmValueValueCheck(errorList);
        }
    }

    /// <summary>
    /// extends the ozXMLNode class and it is the implementation of the PARM element with NAME="NAME" attribute
    /// </summary>
    class ozXMLNodeParmName : ozXMLNodeParm
    {
        /// <summary>
        /// The byte limit for VALUE depends on the CHARACTERISTIC this PARM belongs to. For
        /// example, "bookmark" upper-cases to BOOKMARK and allows 50 bytes. An unsupported type
        /// throws instead of adding to an error list, so the caller must catch it. nodename in that
        /// message is already "PARM" from the base constructor.
        /// </summary>
        public ozXMLNodeParmName(string typeOfCharacteristic, string Value, bool hasAttr)
        {
            switch (typeOfCharacteristic.ToUpper())
	        {
                case "NAME":
                    maxLengthInBytes = 20;
		            break;
                case "BOOKMARK":
                    maxLengthInBytes = 50;
                    break;
                case "ID":
                    maxLengthInBytes = 8;
                    break;
                default:
                    throw new System.Exception("CHARACTERISTIC type " + typeOfCharacteristic + " does not support "+nodename+" NAME=\"NAME\"!");
            }
            bytevalOfName = (0x15);
            
            attributes["NAME"] = "NAME";
            attributes["VALUE"] = Value;
            hasAttribute = hasAttr;
        }

        public override void fromXML(XmlTextReader xr, ArrayList errorList)
        {
            ParmValueValueCheck(errorList);
        }
    }

    /// <summary>
    /// extends the ozXMLNode class and it is the implementation of the PARM element with NAME="PORT" attribute
    /// </summary>
    class ozXMLNodeParmPort : ozXMLNodeParm
    {
        /// <summary>
        /// Only the four listed port numbers are accepted, each mapped to its own code from 0x60 to
        /// 0x63.
        /// </summary>
        public ozXMLNodeParmPort(string Value, bool hasAttr)
        {
            bytevalOfName = (0x14);
            attributes["NAME"] = "PORT";
            attributes["VALUE"] = Value;
            hasAttribute = hasAttr;
            possibleAttributeValuesAndItsByteCodes["9200"] = (0x60);//96
            possibleAttributeValuesAndItsByteCodes["9201"] = (0x61);//97
            possibleAttributeValuesAndItsByteCodes["9202"] = (0x62);//98
            possibleAttributeValuesAndItsByteCodes["9203"] = (0x63);//99

        }

        public override void fromXML(XmlTextReader xr, ArrayList errorList)
        {
            ParmValueValueCheck(errorList);
        }
    }

    /// <summary>
    /// extends the ozXMLNode class and it is the implementation of the PARM element with NAME="PPP_AUTHNAME" attribute
    /// </summary>
    class ozXMLNodeParmPPPAuthname : ozXMLNodeParm
    {
        /// <summary>
        /// Free-text value of at most 32 bytes.
        /// </summary>
        public ozXMLNodeParmPPPAuthname(string Value, bool hasAttr)
        {
            bytevalOfName = (0x23);
            maxLengthInBytes = 32;
            attributes["NAME"] = "PPP_AUTHNAME";
            attributes["VALUE"] = Value;
            hasAttribute = hasAttr;
        }

        public override void fromXML(XmlTextReader xr, ArrayList errorList)
        {
            ParmValueValueCheck(errorList);
        }
    }

    /// <summary>
    /// extends the ozXMLNode class and it is the implementation of the PARM element with NAME="PPP_AUTHSECRET" attribute
    /// </summary>
    class ozXMLNodeParmPPPAuthsecret : ozXMLNodeParm
    {
        /// <summary>
        /// Free-text value of at most 20 bytes.
        /// </summary>
        public ozXMLNodeParmPPPAuthsecret(string Value, bool hasAttr)
        {
            bytevalOfName = (0x24);
            maxLengthInBytes = 20;
            attributes["NAME"] = "PPP_AUTHSECRET";
            attributes["VALUE"] = Value;
            hasAttribute = hasAttr;
        }

        public override void fromXML(XmlTextReader xr, ArrayList errorList)
        {
            ParmValueValueCheck(errorList);
        }
    }

    /// <summary>
    /// extends the ozXMLNode class and it is the implementation of the PARM element with NAME="PPP_AUTHTYPE" attribute
    /// </summary>
    class ozXMLNodeParmPPPAuthtype : ozXMLNodeParm
    {
        /// <summary>
        /// The codes jump from 0x71 to 0x78 for MS_CHAP, so the table, not arithmetic, gives each
        /// value its code.
        /// </summary>
        public ozXMLNodeParmPPPAuthtype(string Value, bool hasAttr)
        {
            bytevalOfName = (0x22);
            attributes["NAME"] = "PPP_AUTHTYPE";
            attributes["VALUE"] = Value;
            hasAttribute = hasAttr;
            possibleAttributeValuesAndItsByteCodes["PAP"] = (0x70);//112
            possibleAttributeValuesAndItsByteCodes["CHAP"] = (0x71);//113
            possibleAttributeValuesAndItsByteCodes["MS_CHAP"] = (0x78);//120
        }

        public override void fromXML(XmlTextReader xr, ArrayList errorList)
        {
            ParmValueValueCheck(errorList);
        }
    }

    /// <summary>
    /// extends the ozXMLNode class and it is the implementation of the PARM element with NAME="PPP_LOGINTYPE" attribute
    /// </summary>
    class ozXMLNodeParmPPPLogintype : ozXMLNodeParm
    {
        /// <summary>
        /// Uses the same two value codes as PROXY_LOGINTYPE; the preceding name code (0x1D here)
        /// tells the two parameters apart in WBXML.
        /// </summary>
        public ozXMLNodeParmPPPLogintype(string Value, bool hasAttr)
        {
            bytevalOfName = (0x1D);
            attributes["NAME"] = "PPP_LOGINTYPE";
            attributes["VALUE"] = Value;
            hasAttribute = hasAttr;
            possibleAttributeValuesAndItsByteCodes["AUTOMATIC"] = (0x64);//100
            possibleAttributeValuesAndItsByteCodes["MANUAL"] = (0x65);//101
        }

        public override void fromXML(XmlTextReader xr, ArrayList errorList)
        {
            ParmValueValueCheck(errorList);
        }
    }

    /// <summary>
    /// extends the ozXMLNode class and it is the implementation of the PARM element with NAME="PROXY" attribute
    /// </summary>
    class ozXMLNodeParmProxy : ozXMLNodeParm
    {
        /// <summary>
        /// Free-text value of at most 21 bytes, written inline in WBXML.
        /// </summary>
        public ozXMLNodeParmProxy(string Value, bool hasAttr)
        {
            bytevalOfName = (0x13);
            maxLengthInBytes = 21;
            attributes["NAME"] = "PROXY";
            attributes["VALUE"] = Value;
            hasAttribute = hasAttr;
        }

        public override void fromXML(XmlTextReader xr, ArrayList errorList)
        {
            ParmValueValueCheck(errorList);
        }
    }

    /// <summary>
    /// extends the ozXMLNode class and it is the implementation of the PARM element with NAME="PROXY_AUTHNAME" attribute
    /// </summary>
    class ozXMLNodeParmProxyAuthname : ozXMLNodeParm
    {
        /// <summary>
        /// Free-text value of at most 32 bytes.
        /// </summary>
        public ozXMLNodeParmProxyAuthname(string Value, bool hasAttr)
        {
            bytevalOfName = (0x18);
            maxLengthInBytes = 32;
            attributes["NAME"] = "PROXY_AUTHNAME";
            attributes["VALUE"] = Value;
            hasAttribute = hasAttr;
        }

        public override void fromXML(XmlTextReader xr, ArrayList errorList)
        {
            ParmValueValueCheck(errorList);
        }
    }

    /// <summary>
    /// extends the ozXMLNode class and it is the implementation of the PARM element with NAME="PROXY_AUTHSECRET" attribute
    /// </summary>
    class ozXMLNodeParmProxyAuthsecret : ozXMLNodeParm
    {
        /// <summary>
        /// Free-text value of at most 20 bytes.
        /// </summary>
        public ozXMLNodeParmProxyAuthsecret(string Value, bool hasAttr)
        {
            bytevalOfName = (0x19);
            maxLengthInBytes = 20;
            attributes["NAME"] = "PROXY_AUTHSECRET";
            attributes["VALUE"] = Value;
            hasAttribute = hasAttr;
        }

        public override void fromXML(XmlTextReader xr, ArrayList errorList)
        {
            ParmValueValueCheck(errorList);
        }
    }

    /// <summary>
    /// extends the ozXMLNode class and it is the implementation of the PARM element with NAME="PROXY_LOGINTYPE" attribute
    /// </summary>
    class ozXMLNodeParmProxyLogintype : ozXMLNodeParm
    {
        /// <summary>
        /// Shares AUTOMATIC and MANUAL codes with PPP_LOGINTYPE but is identified by name code
        /// 0x1E.
        /// </summary>
        public ozXMLNodeParmProxyLogintype(string Value, bool hasAttr)
        {
            bytevalOfName = (0x1E);
            attributes["NAME"] = "PROXY_LOGINTYPE";
            attributes["VALUE"] = Value;
            hasAttribute = hasAttr;
            possibleAttributeValuesAndItsByteCodes["AUTOMATIC"] = (0x64);//100
            possibleAttributeValuesAndItsByteCodes["MANUAL"] = (0x65);//101
        }

        public override void fromXML(XmlTextReader xr, ArrayList errorList)
        {
            ParmValueValueCheck(errorList);
        }
    }

    /// <summary>
    /// extends the ozXMLNode class and it is the implementation of the PARM element with NAME="PROXY_TYPE" attribute
    /// </summary>
    class ozXMLNodeParmProxyType : ozXMLNodeParm
    {
        /// <summary>
        /// Only MSISDN_NO and IPV4 are accepted as VALUE.
        /// </summary>
        public ozXMLNodeParmProxyType(string Value, bool hasAttr)
        {
            bytevalOfName = (0x16);
            attributes["NAME"] = "PROXY_TYPE";
            attributes["VALUE"] = Value;
            hasAttribute = hasAttr;
            possibleAttributeValuesAndItsByteCodes["MSISDN_NO"] = (0x76);//118
            possibleAttributeValuesAndItsByteCodes["IPV4"] = (0x77);//119
        }

        public override void fromXML(XmlTextReader xr, ArrayList errorList)
        {
            ParmValueValueCheck(errorList);
        }
    }

    /// <summary>
    /// extends the ozXMLNode class and it is the implementation of the PARM element with NAME="SMS_SMSC_ADDRESS" attribute
    /// </summary>
    class ozXMLNodeParmSMSSMSCAddress : ozXMLNodeParm
    {
        /// <summary>
        /// Free-text value of at most 21 bytes.
        /// </summary>
        public ozXMLNodeParmSMSSMSCAddress(string Value, bool hasAttr)
        {
            bytevalOfName = (0x1A);
            maxLengthInBytes = 21;
            attributes["NAME"] = "SMS_SMSC_ADDRESS";
            attributes["VALUE"] = Value;
            hasAttribute = hasAttr;
        }

        public override void fromXML(XmlTextReader xr, ArrayList errorList)
        {
            ParmValueValueCheck(errorList);
        }
    }

    /// <summary>
    /// extends the ozXMLNode class and it is the implementation of the PARM element with NAME="URL" attribute
    /// </summary>
    class ozXMLNodeParmURL : ozXMLNodeParm
    {
        /// <summary>
        /// Free-text value of at most 255 bytes, the largest limit among these PARM classes.
        /// </summary>
        public ozXMLNodeParmURL(string Value, bool hasAttr)
        {
            bytevalOfName = (0x17);
            maxLengthInBytes = 255;
            attributes["NAME"] = "URL";
            attributes["VALUE"] = Value;
            hasAttribute = hasAttr;
        }

        public override void fromXML(XmlTextReader xr, ArrayList errorList)
        {
            ParmValueValueCheck(errorList);
        }
    }

    /// <summary>
    /// extends the ozXMLNode class and it is the implementation of the PARM element with NAME="USSD_SERVICE_CODE" attribute
    /// </summary>
    class ozXMLNodeParmUSSDServiceCode : ozXMLNodeParm
    {
        /// <summary>
        /// Free-text value of at most 10 bytes.
        /// </summary>
        public ozXMLNodeParmUSSDServiceCode(string Value, bool hasAttr)
        {
            bytevalOfName = (0x1B);
            maxLengthInBytes = 10;
            attributes["NAME"] = "USSD_SERVICE_CODE";
            attributes["VALUE"] = Value;
            hasAttribute = hasAttr;
        }

        public override void fromXML(XmlTextReader xr, ArrayList errorList)
        {
            ParmValueValueCheck(errorList);
        }
    }
#endregion

    #endregion

    #region other helper class

    /// <summary>
    /// Sort strings by their lengths.
    /// </summary>
    class StringLengthComparer : IComparer<string>
    {
        /// <summary>
        /// Returns negative, zero or positive as for any IComparer. A null sorts before every
        /// string, and two nulls are equal. Shorter strings come first, so "PORT" precedes "PROXY"
        /// (4 &lt; 5). Equal lengths fall back to string.CompareTo, which is culture-sensitive.
        /// </summary>
        public int Compare(string x, string y)
        {
            // Handle nulls.
            if (x == null)
            {
                if (y == null)
                {
                    return 0;
                }
                return -1;
            }
            if (y == null)
            {
                return 1;
            }
            // The length comparison.
            int lengthCompare = x.Length.CompareTo(y.Length);
            // Only a length tie reaches the alphabetical step below, e.g. "ABC" versus "ABD".
            if (lengthCompare != 0)
            {
                // If not 0, test complete, return the result
                return lengthCompare;
            }
            // The default alphabetical comparison for second test.
            return x.CompareTo(y);
        }
    }
    #endregion
}
