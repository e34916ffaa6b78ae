/*
 * Builds a small in-memory XML element tree that prints itself as text and finds children by name
 * and attribute value. It also defines an error record that prefixes its message by a numeric
 * code, and a base node class for WBXML tags. ozXMLElement keeps its attributes in two parallel
 * lists and prints itself by recursing through its children. ozXMLNode writes XML text from an
 * attribute hashtable and its child nodes, or emits WBXML through the ozBaseThingsForWBXML start
 * and end helpers; its fromXML and fromWBXML methods are empty virtual hooks.
 */
using System.Xml;

namespace Ozeki.WbXml
{
    /// <summary>
    /// An XML element is defined by this class. 
    /// </summary>
    public class ozXMLElement
    {
        /// <summary>
        /// Name of your XML element
        /// </summary>
        public string elementName = "";
        /// <summary>
        /// If your XML element has no content (it is displayed as the follow, for instance: &lt;a/&gt;) then you should
        /// set this member to true  
        /// </summary>
        public bool isEmpty = false;
        /// <summary>
        /// If your XML element has any attributes (e.g: &lt;a b="c"/&gt;), then add the attribute to the &lt;a&gt; element using this 
        /// variable. In the given example to add the given attribute use the following code segment:
        /// <code>
        /// anyAttribute.attributeNames.Add("b");
        /// anyAttribute.attributeValues.Add("c");
        /// </code>
        /// </summary>
        public System.Collections.Generic.List<string> attributeNames = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Holds the value for the name at the same index in attributeNames, so the two lists must
        /// stay the same length; ToString indexes this list using the count of names.
        /// </summary>
        public System.Collections.Generic.List<string> attributeValues = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Nested elements are printed in list order, after any textual content.
        /// </summary>
        public System.Collections.Generic.List<ozXMLElement> children = new System.Collections.Generic.List<ozXMLElement>();
        /// <summary>
        /// If you XML element has textual content (i.e. is displayed like &lt;element&gt;textual content&lt;/element&gt;), you should use this
        /// string member to hold it
        /// </summary>
        public string elementContent = "";

        public ozXMLElement (string name)
        {
            elementName  = name;
            isEmpty = false;
        }

        public ozXMLElement (string name, bool isEmptyElement)
        {
            elementName  = name;
            isEmpty = isEmptyElement;
        }

        /// <summary>
        /// Adds to both lists together, which keeps them aligned. Duplicate names are allowed, but
        /// getAttributeValue only ever returns the first one.
        /// </summary>
        public void addAttribute (string attrName, string attrValue)
        {
            attributeNames.Add(attrName);
            attributeValues.Add(attrValue);
        }

        public void addChild(ozXMLElement childElement)
        {
            children.Add(childElement);
        }

        public override string ToString()
        {
            // Passes an empty line separator, so the whole tree comes out on a single line.
            return ToString("");
        }

        /// <summary>
        /// For example, element "a" with attribute b="c", content "x" and newLine "\n" gives &lt;a
        /// b="c"&gt;\nx\n&lt;/a&gt;\n. Names, values and content are appended exactly as they are
        /// stored.
        /// </summary>
        public string ToString(string newLine)
        {
            System.Text.StringBuilder sb = 
                new System.Text.StringBuilder();
            sb.Append("<" + elementName);
            for (int i = 0; i < attributeNames.Count; i++)
            {
                sb.Append(" " + attributeNames[i] + "=\"");
                sb.Append(attributeValues[i] + "\"");
            }

            // An empty element returns here, so any content or children it holds are not printed.
            if (isEmpty)
            { 
                sb.Append("/>" + newLine);
                return sb.ToString();
            }

            sb.Append(">" + newLine);

            if (elementContent != "")
                sb.Append(elementContent + newLine);

            for (int i = 0; i < children.Count; i++)
            {
                sb.Append(children[i].ToString(newLine));
            }

            sb.Append ("</"+elementName+">" + newLine);

            return sb.ToString();
        }
        /// <summary>
        /// Searches from index 0 and turns the "not found" index of -1 into null.
        /// </summary>
        public ozXMLElement getFirstMatchingChild(string childElementName,
            string attributeName, string attributeValue)
        {
            int index = getMatchingChildIndex(childElementName, attributeName, attributeValue, 0);
            if (index != -1)
                return children[index];
            
            return null;
        }
        /// <summary>
        /// Scans children from fromThis onward. A negative start returns -1, and a start at or past
        /// the end skips the loop and also returns -1. A caller can find later matches by calling
        /// again with the previous result plus one. Because getAttributeValue returns an empty
        /// string for a missing attribute, a child without that attribute matches when
        /// attributeValue is empty.
        /// </summary>
        public int getMatchingChildIndex(string childElementName, 
            string attributeName, string attributeValue, int fromThis)
        {
            
            if (fromThis  < 0)
                return -1;
            for (int i = fromThis ; i < children.Count ; i++)
            {
                ozXMLElement child = children[i];
                if (child.elementName == childElementName)
                {
                    string thisAttributeValue = child.getAttributeValue(attributeName);
                    if (thisAttributeValue != null && thisAttributeValue == attributeValue)
                        return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Does a linear search that returns the first name match, or an empty string when the name
        /// is absent.
        /// </summary>
        public string getAttributeValue(string attributeName)
        {
            for (int i = 0; i < attributeNames.Count; i++)
            {
                if (attributeNames[i] == attributeName)
                    return attributeValues[i];
            }
            return "";
        }
    }
    /// <summary>
    /// Error descriptor 
    /// </summary>
    class ozXMLError
    {
        /// <summary>
        /// Codes of the errors found while reading a WBXML stream (4 is the WBXML parse error of
        /// the table below).
        /// </summary>
        public enum errorCodes
        {
            /// <summary>
            /// Code 5 has no entry in the prefix table, so ToString prints it as "Error code: 5; "
            /// followed by the message.
            /// </summary>
            WBXMLParsingError = 4,
            UnexpectedEndOfFile = 5
        }

        public int errorCode;
        public string errorMessage;

        /// <summary>
        /// Maps error codes 0 to 4 to message prefixes. Each instance rebuilds this table in its
        /// constructor.
        /// </summary>
        protected System.Collections.Hashtable errs;

        public ozXMLError (int ec, string em)
        {
            buildErrHashtable();
            errorCode = ec;
            errorMessage = em;
        }
        protected void buildErrHashtable ()
        {
            errs = new System.Collections.Hashtable();
            errs.Add (0, "Error: ");
            errs.Add (1, "XML parse error: ");
            errs.Add (2, "IO error: ");
            errs.Add (3, "Syntax error: ");
            errs.Add (4, "WBXML parse error: ");
        }
        /// <summary>
        /// For example, code 4 with message "bad" gives "WBXML parse error: bad", and code 9 gives
        /// "Error code: 9; bad".
        /// </summary>
        public override string ToString()
        {
            if (!errs.ContainsKey(errorCode))
                return "Error code: " + errorCode.ToString() + "; " + errorMessage;
            else 
                return errs[errorCode] + errorMessage;
        }

        /// <summary>
        /// When showErrorType is false, only the bare message is returned; otherwise the result
        /// matches ToString().
        /// </summary>
        public string ToString(bool showErrorType)
        {
            if (!showErrorType)
                return errorMessage;
            
            if (!errs.ContainsKey(errorCode))
                return "Error code: " + errorCode.ToString() + "; " + errorMessage;
            else 
                return errs[errorCode] + errorMessage;
        }
    }
    /// <summary>
    /// base class for all wbxml tags
    /// </summary>
    public class ozXMLNode
    {
        /// <summary>
        /// Every entry is cast to ozXMLNode when serialized, so only ozXMLNode instances may be
        /// stored here.
        /// </summary>
        protected System.Collections.ArrayList children = new System.Collections.ArrayList();
        /// <summary>
        /// Attributes are printed in the Hashtable's enumeration order, which need not match the
        /// order they were added.
        /// </summary>
        public System.Collections.Hashtable attributes = new System.Collections.Hashtable();
        public string nodename = "UNKNOWN";
        public bool canHaveChild = false;

        public System.Collections.Hashtable possibleAttributeValuesAndItsByteCodes = new System.Collections.Hashtable();

        /// <summary>
        /// The tag's base token byte. The attribute and content bits are added on top of it, as
        /// decoded in fromWBXMLHasAttrAndHasCont.
        /// </summary>
        public int byteval = 0;
        protected bool hasContent = false;
        protected bool hasAttribute = false;

        protected System.Collections.Generic.List<string> namesOfMandatorySMLChildren = new System.Collections.Generic.List<string>();
        protected System.Collections.Generic.List<string> namesOfOptionalSMLChildren = new System.Collections.Generic.List<string>();
        public int maxAttributeCount = 0;

        public ozXMLNode ()
        {
        }

        /// <summary>
        /// Uses the offset of the read byte from byteval. An offset of 128 means attributes, 64
        /// means content and 192 means both, following the WBXML tag bits. For example, with
        /// byteval 0x05 and input 0x45, the offset is 64, which sets hasContent. Any other offset
        /// leaves the flags unchanged, and the flags are never cleared here.
        /// </summary>
        protected void fromWBXMLHasAttrAndHasCont (int byteValue)
        {
            switch (byteValue - byteval)
            {
                case 128: hasAttribute = true; break;
                case 64: hasContent = true; break;
                case 192: hasContent = true; hasAttribute = true; break;
            }
        }
        public virtual void fromXML (System.Xml.XmlTextReader xr, System.Collections.ArrayList errorList)
        {
        }
        /// <summary>
        /// A node that can have children always gets an open and close tag pair, even with no
        /// children; any other node is written self-closed. Every tag is followed by newLineString.
        /// </summary>
        public virtual void toXML (System.Text.StringBuilder sb, string newLineString)
        {
            
            System.Text.StringBuilder attrString  = new System.Text.StringBuilder();
            System.Collections.IDictionaryEnumerator ide = attributes.GetEnumerator();
            while (ide.MoveNext())
            {
                attrString.Append(" " + ide.Key + "=\"" + ide.Value+"\"");
            }
            if (canHaveChild)
            {
                sb.Append("<"+nodename+attrString.ToString()+">");
                sb.Append(newLineString);
                for (int i = 0; i < children.Count ; i++)
                {
                    ((ozXMLNode)children[i]).toXML(sb, newLineString);
                }
                sb.Append("</"+nodename+">");
                sb.Append(newLineString);
                return;
            }
            sb.Append("<"+nodename+attrString.ToString()+"/>");
            sb.Append(newLineString);
        }

        public virtual void fromWBXML (System.IO.StreamReader sr, System.Collections.ArrayList errorList)
        {
        }
        /// <summary>
        /// Passes the flags and byteval to the start helper, serializes children only when
        /// canHaveChild is true, and always calls the end helper afterwards.
        /// </summary>
        public virtual void toWBXML (System.Text.StringBuilder sb, System.Collections.ArrayList errorList)
        {
            ozBaseThingsForWBXML.tagStart2WBXML(sb, hasAttribute, hasContent, byteval);
            if (canHaveChild)
            {
                for (int i = 0 ; i < children.Count ; i++)
                {
                    ((ozXMLNode)children[i]).toWBXML(sb, errorList);
                }
            }
            ozBaseThingsForWBXML.tagEnd2WBXML(sb);
        }
        /// <summary>
        /// Hashtable.Add throws ArgumentException when the key already exists, so each attribute
        /// name can be set only once.
        /// </summary>
        protected void addAndSetAttributes (string attrType, string attrVal)
        {
            this.attributes.Add(attrType, attrVal);
        }
    }
}
