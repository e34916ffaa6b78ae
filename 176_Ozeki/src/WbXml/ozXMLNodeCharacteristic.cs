/*
 * Models one CHARACTERISTIC element of a WAP over-the-air settings document and converts it
 * between textual XML, an in-memory node holding TYPE/VALUE attributes plus typed PARM children,
 * and WBXML bytes. Reading XML collects the attributes, validates them with AttributeCheck, turns
 * each PARM tag into a typed node through ParmReader, then runs ChildCheck, which applies per-TYPE
 * rules and may reorder the children. Reading WBXML decodes the type byte and optional inline
 * VALUE, then decodes each PARM tag by its name code. Writing runs the other way, and the per-TYPE
 * canHaveChild flags decide whether children are emitted. Validation problems are appended to the
 * caller's errorList, and both readers catch exceptions into that same list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Ozeki.WbXml
{
    /// <summary>
    /// Represents the WAP WBXML CHARACTERISTIC element.
    /// </summary>
    class ozXMLNodeCharacteristic : ozXMLNode
    {
        /// <summary>
        /// ADDRESS is the TYPE that carries connection PARMs. The string is the XML spelling, and
        /// the byte is the WBXML attribute code that fromWBXML maps back to this string. construct
        /// also uses the same constant as this element's own tag byte.
        /// </summary>
        public const string WAP_OTA_characteristic_type_is_address_string = "ADDRESS";
        public const int WAP_OTA_characteristic_type_is_address = 0x06;
        /// <summary>
        /// AttrCountCheck compares this flag for equality with "the XML element is not empty", so
        /// true means the element both may and must contain PARMs. toXML and toWBXML read the same
        /// flag to decide whether children are written.
        /// </summary>
        public bool canHaveChildAddress = true;
        /// <summary>
        /// ChildCheck requires a PARM with this name under an ADDRESS characteristic and moves it
        /// to index 0. Its VALUE then selects which sibling PARMs are allowed, through
        /// ParmPartnerCheck.
        /// </summary>
        public string mandatoryFirstParmIfTypeIsAddress = "BEARER";

        public const string WAP_OTA_characteristic_type_is_url_string = "URL";
        public const int WAP_OTA_characteristic_type_is_url = 0x07;
        /// <summary>
        /// This flag is left at the bool default of false. A URL characteristic must therefore be
        /// an empty element that carries its data in VALUE, and it is written without children or a
        /// WBXML tag end.
        /// </summary>
        public bool canHaveChildURL;
        /// <summary>
        /// This is the limit on VALUE measured in bytes rather than characters, enforced by
        /// LengthOfAttrCheck during AttributeCheck.
        /// </summary>
        public const int WAP_OTA_characteristic_type_is_url_value_max_size_in_bytes = 100;

        public const string WAP_OTA_characteristic_type_is_mmsurl_string = "MMSURL";
        public const int WAP_OTA_characteristic_type_is_mmsurl = 0x7C;
        /// <summary>
        /// This flag also defaults to false, so an MMSURL characteristic follows the same
        /// empty-element rules as URL.
        /// </summary>
        public bool canHaveChildMMSURL;
        public const int WAP_OTA_characteristic_type_is_mmsurl_value_max_size_in_bytes = 100;

        public const string WAP_OTA_characteristic_type_is_name_string = "NAME";
        public const int WAP_OTA_characteristic_type_is_name = 0x08;
        public bool canHaveChildName = true;
        /// <summary>
        /// CheckMandatoryParms requires every listed name to be present and allows no more children
        /// than names listed. A NAME characteristic must therefore hold exactly one PARM, whose
        /// NAME is "NAME".
        /// </summary>
        public string[] mandatoryParmsIfTypeIsName = new string[] { "NAME" };

        public const string WAP_OTA_characteristic_type_is_id_string = "ID";
        public const int WAP_OTA_characteristic_type_is_id = 0x7D;
        public bool canHaveChildId = true;
        /// <summary>
        /// An ID characteristic has the same rule as NAME: exactly one PARM, named NAME.
        /// </summary>
        public string[] mandatoryParmsIfTypeIsId = new string[] { "NAME" };

        public const string WAP_OTA_characteristic_type_is_bookmark_string = "BOOKMARK";
        public const int WAP_OTA_characteristic_type_is_bookmark = 0x7F;
        public bool canHaveChildBookmark = true;
        /// <summary>
        /// A BOOKMARK needs both PARMs. [NAME, URL] passes, [NAME] fails as URL is missing, and
        /// [NAME, URL, URL] fails because three children exceed the two names listed.
        /// </summary>
        public string[] mandatoryParmsIfTypeIsBookmark = new string[] { "NAME", "URL" };

        public ozXMLNodeCharacteristic()
        {
            // Both constructors share construct, so the defaults are identical whether the node is
            // built for XML or WBXML input.
            construct();
        }

        /// <summary>
        /// Used when decoding WBXML. The defaults are set first, then the tag byte goes to the
        /// inherited helper. fromWBXML later branches on hasAttribute and hasContent.
        /// </summary>
        public ozXMLNodeCharacteristic(int byteValue)
        {
            construct();
            this.fromWBXMLHasAttrAndHasCont(byteValue);
        }

        protected void construct()
        {
            // The upper-case nodename is compared with the upper-cased end-tag name in fromXML,
            // and it appears in every error message.
            this.nodename = "CHARACTERISTIC";
            this.canHaveChild = true;
            // maxAttributeCount allows TYPE plus VALUE, the only two attributes fromXML stores.
            this.maxAttributeCount = 2;
            // byteval is the tag byte that toWBXML passes to tagStart2WBXML.
            this.byteval = ozXMLNodeCharacteristic.WAP_OTA_characteristic_type_is_address;
        }

        /// <summary>
        /// Expects the reader to be positioned on a CHARACTERISTIC start tag. It stores TYPE
        /// (upper-cased) and VALUE (trimmed), validates them, reads PARM children up to the
        /// matching end tag, and then checks the children. For example, &lt;characteristic
        /// type="address"&gt; holding PARMs stores TYPE=ADDRESS, passes AttributeCheck with
        /// hasChild=true, and reaches ChildCheck. Nothing is thrown to the caller; every problem
        /// becomes an ozXMLError in errorList.
        /// </summary>
        public override void fromXML(XmlTextReader xr, ArrayList errorList)
        {
            try
            {
                // The emptiness is captured before MoveToNextAttribute moves the reader onto
                // attribute nodes, because it later decides whether children are read and whether
                // PARMs are required.
                bool emptyElement = false;
                if (xr.IsEmptyElement)
                    emptyElement = true;
                while (xr.MoveToNextAttribute())
                {
                    switch (xr.Name.ToUpper())
                    {           
                        case "TYPE":
                            // TYPE is upper-cased so that "url" and "URL" both match the type
                            // constants. VALUE keeps its case and loses only surrounding
                            // whitespace.
                            this.attributes.Add("TYPE", xr.Value.ToUpper());
                            break;
                        case "VALUE":        
                            this.attributes.Add("VALUE", xr.Value.Trim());
                            break;
                        // An unknown attribute is only recorded, and the loop goes on to the
                        // remaining attributes.
                        default:
                            ozXMLError errAttr = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                                this.nodename + " has unknown attribute: " + xr.Name + "!");
                            errorList.Add(errAttr);
                            break;
                    }
                }
                // hasChild is "element not empty". If the attributes fail, children are neither
                // read nor checked. This guarantees TYPE exists whenever ParmReader or ChildCheck
                // run.
                if (this.AttributeCheck(!emptyElement, errorList) == false)
                    return;
                if (emptyElement == false)
                {
                    bool endDetectTagForNode = false;
                    // Each Read advances through the element's content until the end tag named
                    // CHARACTERISTIC is met, or the input runs out.
                    while (xr.Read())
                    {
                        switch (xr.NodeType)
                        {
                            case XmlNodeType.Element:
                                if (xr.Name.ToUpper().Equals("PARM"))
                                {
                                    // hasContent is set as soon as a PARM tag is seen, even if
                                    // ParmReader then rejects that PARM. toWBXML passes this flag
                                    // to tagStart2WBXML.
                                    this.hasContent = true;
                                    // ParmReader only inspects the PARM's attributes and chooses
                                    // the subclass. The new node's own fromXML then continues on
                                    // the same reader, and a null result means the PARM was
                                    // rejected and its error already recorded.
                                    ozXMLNode newNode = this.ParmReader(xr, errorList);
                                    if (newNode != null)
                                    {
                                        this.children.Add(newNode);
                                        newNode.fromXML(xr, errorList);
                                    }
                                }
                                else
                                {
                                    // A non-PARM element is recorded as an error and not added.
                                    // Reading then continues with whatever the reader meets next.
                                    ozXMLError errChild = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_TAG,
                                        "Unknown XML tag in this context: " + xr.Name + "!");
                                    errorList.Add(errChild);
                                }
                                break;
                            case XmlNodeType.EndElement:
                                // The name is compared after upper-casing, so </characteristic>
                                // also ends the loop.
                                if (xr.Name.ToUpper().Equals(this.nodename))
                                    endDetectTagForNode = true;
                                break;
                        }
                        if (endDetectTagForNode)
                            break;
                    }
                }
                // This runs for empty elements too, where there are no children. Any rule
                // violations are only added to errorList.
                this.ChildCheck(errorList);
            }
            catch (Exception e)
            {
                // IOException is kept apart from all other failures so the caller can tell read
                // failures from general ones by error code.
                if (e is System.IO.IOException)
                {
                    ozXMLError errIO = new ozXMLError(ozBaseThingsForXML.ERROR_READING_IO,
                    e.Message);
                    errorList.Add(errIO);
                }
                else
                {
                    ozXMLError errGen = new ozXMLError(ozBaseThingsForXML.ERROR_READING_GENERAL,
                    e.Message);
                    errorList.Add(errGen);
                }
            }
        }

        /// <summary>
        /// Validates one PARM start tag and returns the ozXMLNodeParm subclass named by its NAME
        /// attribute, holding the trimmed VALUE. It returns null, with an error recorded, when the
        /// tag is not empty, has an unknown attribute, lacks NAME or VALUE, or names an unknown
        /// PARM. For example, &lt;parm name="port" value=" 9201 "/&gt; yields
        /// ozXMLNodeParmPort("9201", true).
        /// </summary>
        protected ozXMLNodeParm ParmReader(XmlTextReader xr, ArrayList errorList)
        {
            Hashtable ht = new Hashtable();
            // The table is seeded with empty strings so both keys exist before any attribute is
            // read.
            ht.Add(ozXMLNodeParm.WAP_OTA_parm_node_attribute_name_string, "");
            ht.Add(ozXMLNodeParm.WAP_OTA_parm_node_attribute_value_string, "");
            ozXMLError err = null;
            // A PARM must be self-closing. Any other form is rejected before its attributes are
            // looked at.
            if (!xr.IsEmptyElement)
            {
                err = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR, "PARM must be empty tag!");
                errorList.Add(err);
                return null;
            }
            bool foundAttrName = false;
            bool foundAttrValue = false;
            while (xr.MoveToNextAttribute())
            {
                switch (xr.Name.ToUpper())
                {
                    case ozXMLNodeParm.WAP_OTA_parm_node_attribute_name_string:
                        // A repeated NAME is reported, but parsing continues and the later value
                        // overwrites the earlier one.
                        if (foundAttrName)
                        {
                            err = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                                "PARM must contain only one (" + xr.Name + ") attribute in this context!");
                            errorList.Add(err);
                        }
                        // NAME is upper-cased to match the switch below. VALUE is only trimmed.
                        ht[ozXMLNodeParm.WAP_OTA_parm_node_attribute_name_string] = xr.Value.ToUpper();
                        foundAttrName = true;
                        break;
                    case ozXMLNodeParm.WAP_OTA_parm_node_attribute_value_string:
                        if (foundAttrValue)
                        {
                            err = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                                "PARM must contain only one (" + xr.Name + ") attribute in this context!");
                            errorList.Add(err);
                        }
                        ht[ozXMLNodeParm.WAP_OTA_parm_node_attribute_value_string] = xr.Value.Trim();
                        foundAttrValue = true;
                        break;
                    // An unknown attribute ends the whole PARM with null, unlike a repeated NAME
                    // or VALUE, which only adds an error.
                    default:
                        err = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                            "PARM has unknown attribute (" + xr.Name + ") in this context!");
                        errorList.Add(err);
                        return null;
                }
            }
            // Both attributes must appear at least once. Missing either makes the PARM rejected.
            if (!foundAttrName || !foundAttrValue)
            {
                err = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                    "PARM must contain NAME and VALUE attributes!");
                errorList.Add(err);
                return null;
            }
            switch (ht[ozXMLNodeParm.WAP_OTA_parm_node_attribute_name_string].ToString())
            {
                case "BEARER":
                    return new ozXMLNodeParmBearer(ht[ozXMLNodeParm.WAP_OTA_parm_node_attribute_value_string].ToString(), true);
                case "PPP_AUTHTYPE":
                    return new ozXMLNodeParmPPPAuthtype(ht[ozXMLNodeParm.WAP_OTA_parm_node_attribute_value_string].ToString(), true);
                case "PPP_AUTHNAME":
                    return new ozXMLNodeParmPPPAuthname(ht[ozXMLNodeParm.WAP_OTA_parm_node_attribute_value_string].ToString(), true);
                case "PPP_AUTHSECRET":
                    return new ozXMLNodeParmPPPAuthsecret(ht[ozXMLNodeParm.WAP_OTA_parm_node_attribute_value_string].ToString(), true);
                case "PPP_LOGINTYPE":
                    return new ozXMLNodeParmPPPLogintype(ht[ozXMLNodeParm.WAP_OTA_parm_node_attribute_value_string].ToString(), true);
                case "PROXY":
                    return new ozXMLNodeParmProxy(ht[ozXMLNodeParm.WAP_OTA_parm_node_attribute_value_string].ToString(), true);
                case "PROXY_TYPE":
                    return new ozXMLNodeParmProxyType(ht[ozXMLNodeParm.WAP_OTA_parm_node_attribute_value_string].ToString(), true);
                case "PROXY_AUTHNAME":
                    return new ozXMLNodeParmProxyAuthname(ht[ozXMLNodeParm.WAP_OTA_parm_node_attribute_value_string].ToString(), true);
                case "PROXY_AUTHSECRET":
                    return new ozXMLNodeParmProxyAuthsecret(ht[ozXMLNodeParm.WAP_OTA_parm_node_attribute_value_string].ToString(), true);
                case "PROXY_LOGINTYPE":
                    return new ozXMLNodeParmProxyLogintype(ht[ozXMLNodeParm.WAP_OTA_parm_node_attribute_value_string].ToString(), true);
                case "PORT":
                    return new ozXMLNodeParmPort(ht[ozXMLNodeParm.WAP_OTA_parm_node_attribute_value_string].ToString(), true);
                case "CSD_DIALSTRING":
                    return new ozXMLNodeParmCSDDialstring(ht[ozXMLNodeParm.WAP_OTA_parm_node_attribute_value_string].ToString(), true);
                case "CSD_CALLTYPE":
                    return new ozXMLNodeParmCSDCallType(ht[ozXMLNodeParm.WAP_OTA_parm_node_attribute_value_string].ToString(), true);
                case "CSD_CALLSPEED":
                    return new ozXMLNodeParmCSDCallspeed(ht[ozXMLNodeParm.WAP_OTA_parm_node_attribute_value_string].ToString(), true);
                case "ISP_NAME":
                    return new ozXMLNodeParmISPName(ht[ozXMLNodeParm.WAP_OTA_parm_node_attribute_value_string].ToString(), true);
                case "SMS_SMSC_ADDRESS":
                    return new ozXMLNodeParmSMSSMSCAddress(ht[ozXMLNodeParm.WAP_OTA_parm_node_attribute_value_string].ToString(), true);
                case "USSD_SERVICE_CODE":
                    return new ozXMLNodeParmUSSDServiceCode(ht[ozXMLNodeParm.WAP_OTA_parm_node_attribute_value_string].ToString(), true);
                case "GPRS_ACCESSPOINTNAME":
                    return new ozXMLNodeParmGPRSAccessPointName(ht[ozXMLNodeParm.WAP_OTA_parm_node_attribute_value_string].ToString(), true);
                case "NAME":
                    // The NAME PARM is the only one also given this characteristic's TYPE. TYPE is
                    // present here because fromXML returns before reading children when
                    // AttributeCheck fails, and that check succeeds only when TYPE exists.
                    return new ozXMLNodeParmName(this.attributes["TYPE"].ToString(),ht[ozXMLNodeParm.WAP_OTA_parm_node_attribute_value_string].ToString(), true);
                case "URL":
                    return new ozXMLNodeParmURL(ht[ozXMLNodeParm.WAP_OTA_parm_node_attribute_value_string].ToString(), true);
                // The error names the upper-cased NAME value, and null tells fromXML to skip this
                // PARM.
                default:
                    err = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                        "PARM has unknown NAME value (" + ht[ozXMLNodeParm.WAP_OTA_parm_node_attribute_name_string].ToString() + ") in this context!");
                    errorList.Add(err);
                    return null;
            }
        }

        /// <summary>
        /// Checks the children as a whole. First, every repeated PARM name is reported. Then the
        /// per-TYPE rule runs: ADDRESS needs BEARER first plus valid partners, BOOKMARK/ID/NAME
        /// need exactly their listed PARMs, and URL/MMSURL need none. It returns that rule's
        /// result, or false when TYPE is missing or unknown.
        /// </summary>
        protected bool ChildCheck(ArrayList errorList)
        {
            List<string> tmpParmNameList = new List<string>();
            for (int i = 0; i < this.children.Count; i++)
            {
                // Casting every child to ozXMLNodeParm is sound because both readers add only
                // ozXMLNodeParm instances.
                tmpParmNameList.Add(((ozXMLNodeParm)this.children[i]).GetNameOfName());
            }
            for (int i = 0; i < tmpParmNameList.Count; i++)
            {
                // A name is reported whenever a later copy of it exists. For [BEARER, PORT,
                // BEARER], i=0 finds last index 2 > 0 and reports BEARER, while i=2 finds 2, not >
                // 2. So n copies of a name give n-1 errors.
                if (tmpParmNameList.LastIndexOf(tmpParmNameList[i]) > i)
                {
                    ozXMLError errParm = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                        this.nodename + " (TYPE is " + this.attributes["TYPE"].ToString() + ") contains same named PARM names (" + tmpParmNameList[i] + ")!");
                    errorList.Add(errParm);
                }
            }
            // The duplicate check above does not stop the type-specific check, so both kinds of
            // error can be reported together.
            if (this.attributes.ContainsKey("TYPE"))
            {
                switch (this.attributes["TYPE"].ToString())
                {
                    case WAP_OTA_characteristic_type_is_address_string:
                        return CheckParmAndMoveToFirstPlaceIfNecessary(this.mandatoryFirstParmIfTypeIsAddress, WAP_OTA_characteristic_type_is_address_string, errorList);
                    case WAP_OTA_characteristic_type_is_bookmark_string:
                        return CheckMandatoryParms(this.mandatoryParmsIfTypeIsBookmark, WAP_OTA_characteristic_type_is_bookmark_string, errorList);
                    case WAP_OTA_characteristic_type_is_id_string:
                        return CheckMandatoryParms(this.mandatoryParmsIfTypeIsId, WAP_OTA_characteristic_type_is_id_string, errorList);
                    case WAP_OTA_characteristic_type_is_name_string:
                        return CheckMandatoryParms(this.mandatoryParmsIfTypeIsName, WAP_OTA_characteristic_type_is_name_string, errorList);
                    case WAP_OTA_characteristic_type_is_url_string:
                        return CheckMandatoryParmsURLMMSURL(WAP_OTA_characteristic_type_is_url_string, errorList);
                    case WAP_OTA_characteristic_type_is_mmsurl_string:
                        return CheckMandatoryParmsURLMMSURL(WAP_OTA_characteristic_type_is_mmsurl_string, errorList);
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the first child whose name is parmName. If none exists, it records an error and
        /// returns false. Otherwise that child moves to index 0, which sets its position in the XML
        /// and WBXML output, and its partners are validated. For example, [PROXY, BEARER, PORT]
        /// becomes [BEARER, PROXY, PORT] before ParmPartnerCheck runs on BEARER.
        /// </summary>
        protected bool CheckParmAndMoveToFirstPlaceIfNecessary(string parmName, string chType, ArrayList errorList)
        {
            bool ok = false;
            int index = -1;
            for (int i = 0; i < this.children.Count; i++)
            {
                if (((ozXMLNodeParm)this.children[i]).GetNameOfName() == parmName)
                {
                    ok = true;
                    index = i;
                    break;
                }
            }
            if (ok == false)
            {
                ozXMLError errParm = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                    this.nodename + " type is " + chType + " but does not cointain " + parmName + " named PARM!");
                errorList.Add(errParm);
                return false;
            }
            // RemoveAt before Insert(0) keeps the order of the other children. [A, B, BEARER]
            // becomes [BEARER, A, B].
            if (index != 0)
            {
                object tmp = this.children[index];
                this.children.RemoveAt(index);
                this.children.Insert(0, tmp);
                index = 0;
            }
            return ParmPartnerCheck((ozXMLNodeParm)this.children[index], errorList);
        }

        /// <summary>
        /// Reports only the first required name that is missing, then returns false. With all names
        /// present, it fails when there are more children than required names. Together with the
        /// duplicate check in ChildCheck, this allows only the listed PARMs, each once.
        /// </summary>
        protected bool CheckMandatoryParms(string[] parmNames, string chType, ArrayList errorList)
        {
            bool[] ok = new bool[parmNames.Length];
            for (int i = 0; i < ok.Length; i++)
            {
                ok[i] = false;
            }
            // The child names are gathered once so each required name is found with a single
            // Contains call.
            List<string> tmpParmNameList = new List<string>();
            for (int i = 0; i < this.children.Count; i++)
            {
                tmpParmNameList.Add(((ozXMLNodeParm)this.children[i]).GetNameOfName());
            }
            for (int i = 0; i < parmNames.Length; i++)
            {
                if (tmpParmNameList.Contains(parmNames[i]))
                {
                    ok[i] = true;
                }
            }
            for (int i = 0; i < ok.Length; i++)
            {
                if ( ok[i] == false)
                {
                    ozXMLError errParm = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                        this.nodename + " type is " + chType + " but does not cointain " + parmNames[i] + " named PARM!");
                    errorList.Add(errParm);
                    return false;
                }
            }
            // This runs only when every required name is present. An extra child therefore has to
            // be either another PARM name or a repeat. For example, a NAME characteristic holding
            // [NAME, URL] fails here with 2 > 1.
            if (parmNames.Length < this.children.Count)
            {
                // The required names are joined with ", " for the message, for example "NAME, URL"
                // for a BOOKMARK.
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < parmNames.Length; i++)
                {
                    sb.Append(parmNames[i]);
                    if (i != (parmNames.Length - 1))
                        sb.Append(", ");
                }
                ozXMLError errParm = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                    this.nodename + " type is " + chType + " cointains other PARMs than " + sb.ToString() + "!");
                errorList.Add(errParm);
                return false;
            }
            return true;
        }

        /// <summary>
        /// URL and MMSURL keep their data in the VALUE attribute, so any PARM child is an error,
        /// whatever its name.
        /// </summary>
        protected bool CheckMandatoryParmsURLMMSURL(string chType, ArrayList errorList)
        {
            if (this.children.Count != 0)
            {
                ozXMLError errParm = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                this.nodename + " type is " + chType + " even so cointains PARM!");
                errorList.Add(errParm);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Validates the siblings of the first-place PARM (BEARER for ADDRESS). Its VALUE attribute
        /// selects a mandatory and an optional list of PARM names from that PARM's own tables.
        /// Every mandatory name must appear among the children, and every child must be mandatory,
        /// optional, or the first-place PARM itself. It stops at the first violation with false.
        /// </summary>
        protected bool ParmPartnerCheck(ozXMLNodeParm nodeParm, ArrayList errorList)
        {
            List<string> tmpMandatoryParmNameList = (List<string>)nodeParm.mandatoryParmNames[nodeParm.attributes[ozXMLNodeParm.WAP_OTA_parm_node_attribute_value_string]];
            List<string> tmpOptionalParmNameList = (List<string>)nodeParm.optionalParmNames[nodeParm.attributes[ozXMLNodeParm.WAP_OTA_parm_node_attribute_value_string]];
            List<string> tmpParmNameList = new List<string>();
            for (int i = 0; i < this.children.Count; i++)
            {
                tmpParmNameList.Add(((ozXMLNodeParm)this.children[i]).GetNameOfName());
            }
            // Only the first missing mandatory PARM is reported before returning false.
            for (int i = 0; i < tmpMandatoryParmNameList.Count; i++)
            {
                if (!tmpParmNameList.Contains(tmpMandatoryParmNameList[i]))
                {
                    ozXMLError errPPC = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                        "PARM attribute name is " + nodeParm.GetNameOfName() + ", attribute value is " + nodeParm.GetValueOfValue() + " but does not cointain a mandatory PARM (" + tmpMandatoryParmNameList[i] + ") of CHARACTERISTIC!");
                    errorList.Add(errPPC);
                    return false;
                }
            }
            // The index walks the children and tmpParmNameList together. Both have the same length
            // because the list was built from the children just above.
            for (int i = 0; i < this.children.Count; i++)
            {
                bool found = false;
                if (tmpMandatoryParmNameList.Contains(tmpParmNameList[i]))
                {
                    found = true;
                }
                if (tmpOptionalParmNameList.Contains(tmpParmNameList[i]))
                {
                    found = true;
                }
                // The first-place PARM is allowed by comparing against its own NAME attribute,
                // because its name need not appear in its own partner lists.
                if ((!found) && (tmpParmNameList[i] != nodeParm.attributes[ozXMLNodeParm.WAP_OTA_parm_node_attribute_name_string].ToString()))
                {
                    ozXMLError errPPC = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                        this.nodename + " type is " + this.attributes["TYPE"].ToString() + " so PARM (" + ((ozXMLNodeParm)this.children[i]).GetNameOfName() + ") is not valid here!");
                    errorList.Add(errPPC);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Validates the attribute set read by fromXML. More than maxAttributeCount attributes only
        /// adds an error. One or two attributes without TYPE, or none at all, fail at once.
        /// Otherwise the TYPE picks the count, child and length rules. For example, TYPE=ADDRESS
        /// with VALUE has two attributes where AttrCountCheck expects one, so it fails. TYPE=URL
        /// with a VALUE of 120 bytes fails the 100-byte limit.
        /// </summary>
        protected bool AttributeCheck(bool hasChild, ArrayList errorList)
        {
            // hasAttribute is set even on this error path, and evaluation continues to the TYPE
            // switch below.
            if (this.attributes.Count > this.maxAttributeCount)
            {
                this.hasAttribute = true;
                ozXMLError errAttr = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                    this.nodename + " mustn't be more attributes than " + this.maxAttributeCount + "!");
                errorList.Add(errAttr);
            }
            else if (this.attributes.Count != 0)
            {
                this.hasAttribute = true;
                if (!this.attributes.ContainsKey("TYPE"))
                {
                    ozXMLError errAttr = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                        this.nodename + " must contain attribute TYPE!");
                    errorList.Add(errAttr);
                    return false;
                }
            }
            else if (this.attributes.Count == 0)
            {
                ozXMLError errAttr = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                    this.nodename + " must contain attribute TYPE at least!");
                errorList.Add(errAttr);
                return false;
            }
            // The last return false is reached only when there are too many attributes and no
            // TYPE, because every other way in either returns earlier or enters this switch.
            if (this.attributes.ContainsKey("TYPE"))
            {
                switch (this.attributes["TYPE"].ToString())
                {
                    case WAP_OTA_characteristic_type_is_address_string:
                        // ADDRESS, BOOKMARK, ID and NAME allow only TYPE, so the expected count is
                        // 1. URL and MMSURL expect TYPE and VALUE, giving 2.
                        return AttrCountCheck(hasChild, canHaveChildAddress, 1, this.attributes["TYPE"].ToString(), errorList);
                    case WAP_OTA_characteristic_type_is_bookmark_string:
                        return AttrCountCheck(hasChild, canHaveChildBookmark, 1, this.attributes["TYPE"].ToString(), errorList);
                    case WAP_OTA_characteristic_type_is_id_string:
                        return AttrCountCheck(hasChild, canHaveChildId, 1, this.attributes["TYPE"].ToString(), errorList);
                    case WAP_OTA_characteristic_type_is_name_string:
                        return AttrCountCheck(hasChild, canHaveChildName, 1, this.attributes["TYPE"].ToString(), errorList);
                    case WAP_OTA_characteristic_type_is_url_string:
                        return AttrCountAndLengthCheckURLMMSURL(hasChild, canHaveChildURL, 2, WAP_OTA_characteristic_type_is_url_value_max_size_in_bytes, this.attributes["TYPE"].ToString(), errorList);
                    case WAP_OTA_characteristic_type_is_mmsurl_string:
                        return AttrCountAndLengthCheckURLMMSURL(hasChild, canHaveChildMMSURL, 2, WAP_OTA_characteristic_type_is_mmsurl_value_max_size_in_bytes, this.attributes["TYPE"].ToString(), errorList);
                    // An unrecognised TYPE value fails here, so ChildCheck never runs for it.
                    default:
                        ozXMLError errAttr = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                            this.nodename + " type is " + this.attributes["TYPE"].ToString() + ". It is unknown in this context!");
                        errorList.Add(errAttr);
                        return false;
                }
            }
            return false;
        }

        /// <summary>
        /// hasChild must equal canHaveChildType, so the flag means "must have PARMs" as well as
        /// "may have PARMs". The two messages separate the two ways of mismatching. The attribute
        /// count must then equal maxAttrCount exactly, despite the name. For example, ADDRESS
        /// written as an empty element gives hasChild false against flag true, so the "must contain
        /// PARM(s)" error is recorded.
        /// </summary>
        protected bool AttrCountCheck(bool hasChild, bool canHaveChildType, int maxAttrCount, string chType, ArrayList errorList)
        {
            if (hasChild != canHaveChildType)
            {
                ozXMLError errAttr = null;
                if (!canHaveChildType)
                {
                    errAttr = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                            this.nodename + " mustn't contain PARM(s) if TYPE is " + chType + "!");
                }
                else
                {
                    errAttr = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                            this.nodename + " must contain PARM(s) if TYPE is " + chType + "!");
                }
                errorList.Add(errAttr);
                return false;
            }
            if (this.attributes.Count != maxAttrCount)
            {
                ozXMLError errAttr = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                                        this.nodename + " must contain " + maxAttrCount + " attribute(s) if TYPE is " + chType + "!");
                errorList.Add(errAttr);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs in order: the child/count check, then VALUE presence, then VALUE length. Each step
        /// runs only if the previous one passed, so at most one of these errors is added per call.
        /// </summary>
        protected bool AttrCountAndLengthCheckURLMMSURL(bool hasChild, bool canHaveChildType, int maxAttrCount, int maxAttrLength, string chType, ArrayList errorList)
        {
            if (this.AttrCountCheck(hasChild, canHaveChildType, maxAttrCount, chType, errorList))
            {
                // Two attributes with TYPE among them does not guarantee the second is VALUE when
                // the table was filled in other ways, so the key is checked explicitly.
                if (!this.attributes.ContainsKey("VALUE"))
                {
                    ozXMLError errAttr = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                        this.nodename + " must contain attribute VALUE if TYPE is " + chType + "!");
                    errorList.Add(errAttr);
                    return false;
                }
                return LengthOfAttrCheck(this.attributes["VALUE"].ToString(), maxAttrLength, chType, errorList);
            }
            return false;
        }

        /// <summary>
        /// The limit is in bytes as measured by isGoodStringLengthInBytes, so multi-byte characters
        /// count more than once toward the 100.
        /// </summary>
        protected bool LengthOfAttrCheck(string attrValue, int maxLength, string chType, ArrayList errorList)
        {
            if (!ozBaseThingsForWBXML.isGoodStringLengthInBytes(attrValue, maxLength))
            {
                ozXMLError errAttr = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                    "Length in bytes of attribute VALUE of " + this.nodename + " is greater than " + maxLength + " (TYPE is " + chType + ")!");
                errorList.Add(errAttr);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the element with TYPE and, when present, VALUE, escaped through XmlStringEncode.
        /// It expects TYPE to be set, because TYPE is read before any check. If the TYPE's
        /// canHaveChild flag is true, it writes an open tag, every child's toXML, and a close tag,
        /// each followed by newLineString. Otherwise, including for an unknown TYPE, it writes a
        /// self-closing tag and no children.
        /// </summary>
        public override void toXML(StringBuilder sb, string newLineString)
        {
            StringBuilder openText = new StringBuilder();
            openText.Append(" TYPE=\"" + CyneTraStrings.XmlStringEncode(this.attributes["TYPE"].ToString()) + "\"");
            if (this.attributes.ContainsKey("VALUE"))
                openText.Append(" VALUE=\"" + CyneTraStrings.XmlStringEncode(this.attributes["VALUE"].ToString()) + "\"");
            // putChild depends only on TYPE, not on the number of children. An ADDRESS with no
            // children still gets separate open and close tags.
            bool putChild = false;
            if (this.attributes.ContainsKey("TYPE"))
            {
                switch (this.attributes["TYPE"].ToString())
                {
                    case WAP_OTA_characteristic_type_is_address_string:
                        putChild = this.canHaveChildAddress;
                        break;
                    case WAP_OTA_characteristic_type_is_bookmark_string:
                        putChild = this.canHaveChildBookmark;
                        break;
                    case WAP_OTA_characteristic_type_is_id_string:
                        putChild = this.canHaveChildId;
                        break;
                    case WAP_OTA_characteristic_type_is_name_string:
                        putChild = this.canHaveChildName;
                        break;
                    case WAP_OTA_characteristic_type_is_url_string:
                        putChild = this.canHaveChildURL;
                        break;
                    case WAP_OTA_characteristic_type_is_mmsurl_string:
                        putChild = this.canHaveChildMMSURL;
                        break;
                    default:
                        break;
                }
            }
            if (putChild)
            {
                sb.Append("<" + this.nodename + openText.ToString() + ">");
                sb.Append(newLineString);
                for (int i = 0; i < this.children.Count; i++)
                {
                    ((ozXMLNode)this.children[i]).toXML(sb, newLineString);
                }
                sb.Append("</" + this.nodename + ">");
                sb.Append(newLineString);
            }
            else
            {
                sb.Append("<" + this.nodename + openText.ToString() + "/>");
                sb.Append(newLineString);
            }
        }

        /// <summary>
        /// Writes the tag start with the hasAttribute and hasContent flags and byteval, then
        /// delegates to toWBXMLType with the TYPE's attribute byte and child flag. When TYPE is
        /// absent or unknown, only the tag start is written.
        /// </summary>
        public override void toWBXML(StringBuilder sb, ArrayList errorList)
        {
            ozBaseThingsForWBXML.tagStart2WBXML(sb, this.hasAttribute, this.hasContent, this.byteval);
            if (this.attributes.ContainsKey("TYPE"))
            {
                switch (this.attributes["TYPE"].ToString())
                {
                    case WAP_OTA_characteristic_type_is_address_string:
                        toWBXMLType(sb, ozXMLNodeCharacteristic.WAP_OTA_characteristic_type_is_address, canHaveChildAddress, errorList);
                        break;
                    case WAP_OTA_characteristic_type_is_bookmark_string:
                        toWBXMLType(sb, ozXMLNodeCharacteristic.WAP_OTA_characteristic_type_is_bookmark, canHaveChildBookmark, errorList);
                        break;
                    case WAP_OTA_characteristic_type_is_id_string:
                        toWBXMLType(sb, ozXMLNodeCharacteristic.WAP_OTA_characteristic_type_is_id, canHaveChildId, errorList);
                        break;
                    case WAP_OTA_characteristic_type_is_name_string:
                        toWBXMLType(sb, ozXMLNodeCharacteristic.WAP_OTA_characteristic_type_is_name, canHaveChildName, errorList);
                        break;
                    case WAP_OTA_characteristic_type_is_url_string:
                        toWBXMLType(sb, ozXMLNodeCharacteristic.WAP_OTA_characteristic_type_is_url, canHaveChildURL, errorList);
                        break;
                    case WAP_OTA_characteristic_type_is_mmsurl_string:
                        toWBXMLType(sb, ozXMLNodeCharacteristic.WAP_OTA_characteristic_type_is_mmsurl, canHaveChildMMSURL, errorList);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Emits the attribute list and, for types that take children, the content. For URL the
        /// sequence is: type byte, value token, inline string, END, and nothing more, since
        /// canHaveChildURL is false. For ADDRESS it is: type byte, END, each PARM's WBXML, then the
        /// tag end.
        /// </summary>
        protected void toWBXMLType(StringBuilder sb, int byteValue, bool canHaveChildType, ArrayList errorList)
        {
            // Each WBXML byte is stored as one char in the StringBuilder. The same convention is
            // used for every token appended here.
            sb.Append((char)byteValue);
            if (this.attributes.ContainsKey("VALUE"))
            {
                sb.Append((char)ozBaseThingsForWBXML.WAP_OTA_value);
                ozBaseThingsForWBXML.inlineString2WBXML(sb, this.attributes["VALUE"].ToString());
            }        
            // This END closes the attribute list. It is always written, whether or not VALUE was
            // present.
            sb.Append((char)ozBaseThingsForWBXML.WAP_OTA_end);
            if (canHaveChildType)
            {
                for (int i = 0; i < this.children.Count; i++)
                {
                    ((ozXMLNode)this.children[i]).toWBXML(sb, errorList);
                }
                // The tag end is written only for types that take children, matching the
                // hasContent decision made when the node was read.
                ozBaseThingsForWBXML.tagEnd2WBXML(sb);
            }
        }

        /// <summary>
        /// Reads in two phases, with the stream positioned just after this element's tag byte. The
        /// attribute phase turns type bytes into TYPE, and for URL/MMSURL also the following VALUE,
        /// until END. The content phase, run only when hasContent is set, decodes PARM tags until
        /// END. Without hasAttribute, only an error is recorded and nothing is read.
        /// </summary>
        public override void fromWBXML(System.IO.StreamReader sr, ArrayList errorList)
        {
            try
            {
                if (this.hasAttribute)
                {
                    bool wasEnd = false;
                    // Peek returns -1 at the end of the stream, so a truncated attribute list
                    // simply ends the loop. No error is recorded for that.
                    while (sr.Peek() >= 0)
                    {
                        int tmpInt = sr.Read();
                        switch (tmpInt)
                        {
                            // A later type byte overwrites TYPE through addAndSetAttributes, so
                            // the last type code in the list wins.
                            case ozXMLNodeCharacteristic.WAP_OTA_characteristic_type_is_address:
                                this.addAndSetAttributes("TYPE", ozXMLNodeCharacteristic.WAP_OTA_characteristic_type_is_address_string);
                                break;
                            case ozXMLNodeCharacteristic.WAP_OTA_characteristic_type_is_bookmark:
                                this.addAndSetAttributes("TYPE", ozXMLNodeCharacteristic.WAP_OTA_characteristic_type_is_bookmark_string);
                                break;
                            case ozXMLNodeCharacteristic.WAP_OTA_characteristic_type_is_id:
                                this.addAndSetAttributes("TYPE", ozXMLNodeCharacteristic.WAP_OTA_characteristic_type_is_id_string);
                                break;
                            case ozXMLNodeCharacteristic.WAP_OTA_characteristic_type_is_name:
                                this.addAndSetAttributes("TYPE", ozXMLNodeCharacteristic.WAP_OTA_characteristic_type_is_name_string);
                                break;
                            case ozXMLNodeCharacteristic.WAP_OTA_characteristic_type_is_url:
                                this.fromWBXMLAddAndSetAttributesURLMMSURL(sr, "TYPE", WAP_OTA_characteristic_type_is_url_string, errorList);
                                break;
                            case ozXMLNodeCharacteristic.WAP_OTA_characteristic_type_is_mmsurl:
                                this.fromWBXMLAddAndSetAttributesURLMMSURL(sr, "TYPE", WAP_OTA_characteristic_type_is_mmsurl_string, errorList);
                                break;
                            case ozBaseThingsForWBXML.WAP_OTA_end:
                                wasEnd = true;
                                break;
                            // Byte 126 is matched explicitly, but like any other unlisted byte it
                            // is skipped without an error.
                            case 126:
                                break;
                            default:
                                break;
                        }
                        if (wasEnd)
                            break;
                    }
                }
                else
                {
                    ozXMLError errAttr = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                        this.nodename + " must contain attribute(s)!");
                    errorList.Add(errAttr);
                    return;
                }
                if (this.hasContent)
                {
                    bool wasEnd = false;
                    while (sr.Peek() >= 0)
                    {
                        int tmpInt = sr.Read();
                        switch (tmpInt)
                        {
                            // These four codes are one tag value with the standard WBXML flag
                            // bits: 0x80 marks attributes and 0x40 marks content, which is what
                            // the boolean pairs passed on show. The helper accepts only the
                            // attributes-only form 0x87. The other three record an error.
                            case 0x07:
                                fromWBXMLCreateAndAddChildNode(false, false, sr, errorList);
                                break;
                            case 0x87:
                                fromWBXMLCreateAndAddChildNode(true, false, sr, errorList);
                                break;
                            case 0x47:
                                fromWBXMLCreateAndAddChildNode(false, true, sr, errorList);
                                break;
                            case 0xC7:
                                fromWBXMLCreateAndAddChildNode(true, true, sr, errorList);
                                break;
                            case ozBaseThingsForWBXML.WAP_OTA_end:
                                wasEnd = true;
                                break;
                            // An unexpected byte is reported in two-digit hex, and reading
                            // continues with the next byte instead of stopping.
                            default:
                                string tmpStr = string.Format("{0:X2}", tmpInt);
                                ozXMLError errChild = new ozXMLError(ozBaseThingsForXML.ERROR_READING_TAG_END,
                                    "Code " + tmpStr + " is not PARM element!");
                                errorList.Add(errChild);
                                break;
                        }
                        if (wasEnd)
                            break;
                    }
                    // Running out of stream before END in the content phase is reported. The
                    // children decoded so far remain attached.
                    if (!wasEnd)
                    {
                        ozXMLError errInconsist = new ozXMLError(ozBaseThingsForXML.ERROR_READING_TAG_END,
                            "No end for " + this.nodename + "!");
                        errorList.Add(errInconsist);
                    }
                }
            }
            catch (Exception e)
            {
                if (e is System.IO.IOException)
                {
                    ozXMLError errIO = new ozXMLError(ozBaseThingsForXML.ERROR_READING_IO,
                    e.Message);
                    errorList.Add(errIO);
                }
                else
                {
                    ozXMLError errGen = new ozXMLError(ozBaseThingsForXML.ERROR_READING_GENERAL,
                    e.Message);
                    errorList.Add(errGen);
                }
            }
        }

        /// <summary>
        /// Decodes one PARM after its tag byte. The first byte is the name code. The bytes up to
        /// END are then either a value token followed by an inline string, or a single value code.
        /// The name code selects the subclass. Enumerated PARMs get valueCode through setAttrValue,
        /// and string PARMs get valueInString. For example, bytes [bearer name code, v, END]
        /// produce an ozXMLNodeParmBearer with setAttrValue(v).
        /// </summary>
        protected void fromWBXMLCreateAndAddChildNode(bool hasAttr, bool hasCont, System.IO.StreamReader sr, ArrayList errorList)
        {
            // -1 and "" mark "nothing read". A PARM whose value was never read receives -1 or an
            // empty string.
            int nameCode = -1;
            int valueCode = -1;
            string valueInString = "";
            if (hasAttr)
            {
                // The name code is taken before the loop, so the first attribute byte is always
                // treated as the PARM name, whatever it is.
                if (sr.Peek() >= 0)
                    nameCode = sr.Read();
                bool wasEnd = false;
                while (sr.Peek() >= 0)
                {
                    int tmpInt = sr.Read();
                    switch (tmpInt)
                    {
                        case ozBaseThingsForWBXML.WAP_OTA_end:
                            wasEnd = true;
                            break;
                        case ozBaseThingsForWBXML.WAP_OTA_value:
                            if (sr.Peek() >= 0)
                            {
                                // The value token must be followed by the inline-string start.
                                // Otherwise the PARM is dropped with an error and nothing is
                                // added.
                                if (sr.Read() == ozBaseThingsForWBXML.WAP_OTA_inline_string_start)
                                    valueInString = ozBaseThingsForWBXML.fromWBXMLInlineStringReader(sr, errorList);
                                else
                                {
                                    ozXMLError errAttr = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                                        "PARM VALUE should be inline string (code of name is " + string.Format("{0:X2}", nameCode) + ")! Inline string start missing!");
                                    errorList.Add(errAttr);
                                    return;
                                }
                            }
                            break;
                        default:
                            // Any other byte is taken as the enumerated value code. If there are
                            // several, the last one read before END is kept.
                            valueCode = tmpInt;
                            break;
                    }
                    if (wasEnd)
                        break;
                }
            }
            else
            {
                ozXMLError errAttr = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                            "PARM has no attributes!");
                errorList.Add(errAttr);
                return;
            }
            // This check comes after the attribute bytes have been consumed, so a PARM that
            // wrongly carries content is rejected with its attributes already read.
            if (hasCont)
            {
                ozXMLError errAttr = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                            "PARM mustn't contain child elements!");
                errorList.Add(errAttr);
                return;
            }
            // When the stream ended before a name code could be read, no PARM is added and no
            // error is recorded here.
            if (nameCode != -1)
            {
                ozXMLNodeParm nodeParm = null;
                switch (nameCode)
                {
                    case ozBaseThingsForWBXML.WAP_OTA_ParmNameBearerByte:
                        nodeParm = new ozXMLNodeParmBearer("", hasAttr);
                        nodeParm.setAttrValue(valueCode);
                        break;
                    case ozBaseThingsForWBXML.WAP_OTA_ParmNamePPPAuthtypeByte:
                        nodeParm = new ozXMLNodeParmPPPAuthtype("", hasAttr);
                        nodeParm.setAttrValue(valueCode);
                        break;
                    case ozBaseThingsForWBXML.WAP_OTA_ParmNamePPPAuthnameByte:
                        nodeParm = new ozXMLNodeParmPPPAuthname(valueInString, hasAttr);
                        break;
                    case ozBaseThingsForWBXML.WAP_OTA_ParmNamePPPAuthsecretByte:
                        nodeParm = new ozXMLNodeParmPPPAuthsecret(valueInString, hasAttr);
                        break;
                    case ozBaseThingsForWBXML.WAP_OTA_ParmNamePPPLogintypeByte:
                        nodeParm = new ozXMLNodeParmPPPLogintype("", hasAttr);
                        nodeParm.setAttrValue(valueCode);
                        break;
                    case ozBaseThingsForWBXML.WAP_OTA_ParmNameProxyByte:
                        nodeParm = new ozXMLNodeParmProxy(valueInString, hasAttr);
                        break;
                    case ozBaseThingsForWBXML.WAP_OTA_ParmNameProxyTypeByte:
                        nodeParm = new ozXMLNodeParmProxyType("", hasAttr);
                        nodeParm.setAttrValue(valueCode);
                        break;
                    case ozBaseThingsForWBXML.WAP_OTA_ParmNameProxyAuthnameByte:
                        nodeParm = new ozXMLNodeParmProxyAuthname(valueInString, hasAttr);
                        break;
                    case ozBaseThingsForWBXML.WAP_OTA_ParmNameProxyAuthsecretByte:
                        nodeParm = new ozXMLNodeParmProxyAuthsecret(valueInString, hasAttr);
                        break;
                    case ozBaseThingsForWBXML.WAP_OTA_ParmNameProxyLogintypeByte:
                        nodeParm = new ozXMLNodeParmProxyLogintype("", hasAttr);
                        nodeParm.setAttrValue(valueCode);
                        break;
                    case ozBaseThingsForWBXML.WAP_OTA_ParmNamePortByte:
                        nodeParm = new ozXMLNodeParmPort("", hasAttr);
                        nodeParm.setAttrValue(valueCode);
                        break;
                    case ozBaseThingsForWBXML.WAP_OTA_ParmNameCSDDialstringByte:
                        nodeParm = new ozXMLNodeParmCSDDialstring(valueInString, hasAttr);
                        break;
                    case ozBaseThingsForWBXML.WAP_OTA_ParmNameCSDCallTypeByte:
                        nodeParm = new ozXMLNodeParmCSDCallType("", hasAttr);
                        nodeParm.setAttrValue(valueCode);
                        break;
                    case ozBaseThingsForWBXML.WAP_OTA_ParmNameCSDCallspeedByte:
                        nodeParm = new ozXMLNodeParmCSDCallspeed("", hasAttr);
                        nodeParm.setAttrValue(valueCode);
                        break;
                    case ozBaseThingsForWBXML.WAP_OTA_ParmNameISPNameByte:
                        nodeParm = new ozXMLNodeParmISPName(valueInString, hasAttr);
                        break;
                    case ozBaseThingsForWBXML.WAP_OTA_ParmNameSMSSMSCAddressByte:
                        nodeParm = new ozXMLNodeParmSMSSMSCAddress(valueInString, hasAttr);
                        break;
                    case ozBaseThingsForWBXML.WAP_OTA_ParmNameUSSDServiceCodeByte:
                        nodeParm = new ozXMLNodeParmUSSDServiceCode(valueInString, hasAttr);
                        break;
                    case ozBaseThingsForWBXML.WAP_OTA_ParmNameGPRSAccessPointNameByte:
                        nodeParm = new ozXMLNodeParmGPRSAccessPointName(valueInString, hasAttr);
                        break;
                    case ozBaseThingsForWBXML.WAP_OTA_ParmNameNameByte:
                        // As in ParmReader, the NAME PARM takes this characteristic's TYPE, which
                        // the attribute phase of fromWBXML has already set from its type byte.
                        nodeParm = new ozXMLNodeParmName(this.attributes["TYPE"].ToString(), valueInString, hasAttr);
                        break;
                    case ozBaseThingsForWBXML.WAP_OTA_ParmNameURLByte:
                        nodeParm = new ozXMLNodeParmURL(valueInString, hasAttr);
                        break;
                    // An unknown name code is reported in decimal, unlike the hex codes in
                    // fromWBXML. nodeParm stays null, so nothing is added.
                    default:
                        ozXMLError errParm = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR, 
                            "PARM has unknown NAME value code (" + nameCode.ToString() + ") in this context!");
                        errorList.Add(errParm);
                        break;
                }
                if(nodeParm != null)
                    this.children.Add(nodeParm);
            }
        }    

        /// <summary>
        /// Stores TYPE, then expects the value token followed by the inline-string start, and reads
        /// the string into VALUE. For URL the expected bytes after the type code are: value token,
        /// inline-string start, string. If another byte follows the type code, that byte is
        /// consumed and an error is recorded. If the stream ends right after the value token, the
        /// method returns with TYPE set and no VALUE and no error.
        /// </summary>
        protected void fromWBXMLAddAndSetAttributesURLMMSURL(System.IO.StreamReader sr, string attrType, string attrVal, ArrayList errorList)
        {
            this.addAndSetAttributes(attrType, attrVal);
            if (sr.Peek() >= 0)
            {
                if (sr.Read() == ozBaseThingsForWBXML.WAP_OTA_value)
                {
                    if (sr.Peek() >= 0)
                    {
                        if (sr.Read() == ozBaseThingsForWBXML.WAP_OTA_inline_string_start)
                        {
                            this.addAndSetAttributes("VALUE", ozBaseThingsForWBXML.fromWBXMLInlineStringReader(sr, errorList));
                            return;
                        }
                        // Reached when the byte after the value token is not the inline-string
                        // start. That byte has already been consumed.
                        ozXMLError errAttr = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                            this.nodename + " type is " + attrVal + " but attribute URL is not an inline string!");
                        errorList.Add(errAttr);
                        return;
                    }
                }
                else
                {
                    ozXMLError errAttr = new ozXMLError(ozBaseThingsForXML.ERROR_READING_UNKNOWN_ATTR,
                            this.nodename + " type is " + attrVal + " but does not contain URL value!");
                    errorList.Add(errAttr);
                    return;
                }
            }
        }
    }
}
