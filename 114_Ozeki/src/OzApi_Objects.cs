/*
 * Defines the result objects the HTTP API returns and the table of response codes with their
 * message templates. OzApi_CommandResult is the base class. Its ToString, ToJson and ToXml are
 * virtual, and the base JSON and XML writers wrap whatever ToString returns in a fixed response,
 * action and data envelope. The Basic and Standard subclasses override these writers to emit
 * status, statuscode, errormessage, statusmessage, any ResponseParams and command; Standard uses
 * XmlSerializer for its XML form instead. Properties marked with OzA_Api_Param are found by
 * reflection, both to build POST form values and to render the parameter table of the help page.
 * OzApi_ResponseManager holds the code-to-message table behind a lazily created shared instance
 * and fills in the placeholders on request.
 */
using Ozeki.Common;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;

namespace Ozeki {
    [DataContract]
    public class OzApi_CommandResult {
        #region Public functions
        /// <summary>
        /// Returns a default result string of Ozeki 
        /// </summary>
        public override string ToString() {
            // Every serializer in this base class calls ToString, so this value is what the base
            // JSON, XML and URL-encoded forms carry unless a subclass overrides it.
            return "OK";
        }

        /// <summary>
        /// Returns a default result string of Ozeki without other formatting, escaped as a POST parameter
        /// </summary>
        public virtual string ToUrlEndoded() {
            // The whole text result goes into a single form field named data, so for this base
            // class the output is "data=" followed by the encoded "OK".
            return "data=" + CyneTraStrings.UrlEncode(this.ToString());
        }

        /// <summary>
        /// Converts commandresults to namevalue collection for POST urlencoded requests
        /// </summary>
        public NameValueCollection ToNameValueCollection() {
            NameValueCollection values = new NameValueCollection();
            // Walks the public properties of the runtime type, so subclass properties are
            // included. Only properties carrying OzA_Api_Param contribute, and each is keyed by
            // the attribute's Name. For a Basic result with Code 200 and a null Message, this
            // yields only Code=200, because null values are skipped and Command has no attribute.
            foreach (PropertyInfo prop in this.GetType().GetProperties()) {
                foreach (var attr in prop.GetCustomAttributes(true)) {
                    var a = attr as OzA_Api_Param;
                    if (a != null) {
                        object value = prop.GetValue(this, null);
                        // The value is converted with ToString, so an int Code becomes its decimal
                        // text.
                        if (value != null)
                            values.Add(a.Name, value.ToString());
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Returns example response only valid XML.
        /// </summary>
        public virtual string GetExampleXmlResponse() {
            return null;
        }

        /// <summary>
        /// Returns the helpweb description webpage
        /// </summary>
        public virtual OzGPC GetHelp() {
            OzGPC_List_FullWidth list = new OzGPC_List_FullWidth("0");
            // Sections are added in the order description, then parameters, and a section that
            // comes back null is left out rather than added.
            OzGPC description = getDescription();
            if (description != null)
                list.Add(description);
            OzGPC parametersAsTable = getParameters();
            if (parametersAsTable != null)
                list.Add(parametersAsTable);


            return list;
        }

        private OzGPC getDescription() {
            // Reads OzA_Description from the runtime type, so a subclass without that attribute
            // gets no description section.
            OzA_Description att = OzReflection.GetCustomAttribute<OzA_Description>(this.GetType());
            if (att == null)
                return null;

            // Joins the three description texts in order, the first one in bold and the rest
            // separated by spaces. If all three are empty, the string stays "<p>" and the check
            // below returns null instead of an empty paragraph.
            string ret = "<p>";
            if (!String.IsNullOrEmpty(att.Description))
                ret += ("<b>" + att.Description + "</b>");
            if (!String.IsNullOrEmpty(att.Description100))
                ret += (" " + att.Description100);
            if (!String.IsNullOrEmpty(att.Description1000))
                ret += (" " + att.Description1000);

            if (ret.Equals("<p>"))
                return null;

            return new OzGPC_HtmlRaw(ret + "</p>");
        }

        private OzGPC getParameters() {
            // Find property with attribute of OzA_Api_Param
            var propsWithAttr = this.GetType().GetProperties().Where(x => x.GetCustomAttribute<OzA_Api_Param>() != null).OrderBy(x => x.GetCustomAttribute<OzA_Api_Param>().Name);
            // Stays empty when no property has the attribute; the method then returns null and
            // GetHelp leaves the table out.
            string paramRows = String.Empty;
            // Convert props to rows
            foreach (PropertyInfo p in propsWithAttr) {
                paramRows += getParameterRow(p.GetCustomAttribute<OzA_Api_Param>());
            }

            // Put props as rows inside table
            if (String.IsNullOrEmpty(paramRows))
                return null;

            return new OzGPC_HtmlRaw(getTable(paramRows));
        }

        private string getTable(string rows) {
            // Wraps the rows in a four-column table whose header order matches the cells that
            // getParameterRow writes.
            return "<h2>Parameters</h2><table><thead><tr><th>Parameter name</th><th>Example value</th><th>Description</th><th>Mandatory</th></tr></thead><tbody>" + rows + "</tbody></table>";
        }

        private string getParameterRow(OzA_Api_Param attr) {
            // Only the description has "<" replaced; the name and example value are inserted as
            // they are. Mandatory is shown as yes or no.
            return "<tr><td>" + attr.Name + "</td><td>" + attr.ExampleValue + "</td><td>" + attr.Description.Replace("<", "&lt") + "</td><td align=\"center\">" + (attr.Mandatory ? "yes" : "no") + "</td></tr>";
        }

        public virtual string ToJson(out int httpStatusCode) {
            // The base always reports HTTP 200. It delegates to the virtual ToJson, so the text
            // returned is whatever an override of ToJson() produces.
            httpStatusCode = 200;
            return ToJson();
        }

        /// <summary>
        /// Returns an Ozeki standard command result JSON string
        /// </summary>
        public virtual string ToJson() {
            StringBuilder ret = new StringBuilder();
            // Produces a response object with action "commandresult" and a data object holding a
            // single result key, whose value is the ToString text.
            ret.Append(JsonStart("commandresult"));
            // false drops the trailing comma because result is the last key before JsonEnd closes
            // data, response and the outer object.
            ret.Append(JsonKeyValue("result", ToString(), false));
            ret.Append(JsonEnd());

            return ret.ToString();
        }

        /// <summary>
        /// Writes a commandresult key with the ToString value, followed by a comma.
        /// </summary>
        protected virtual string GetJsonBody() { return JsonKeyValue("commandresult", ToString(), true); }

        /// <summary>
        /// The value goes through OzHttpUtility.JavaScriptStringEncode, while the key is inserted
        /// unescaped. Each line gets three tabs so it sits inside the data object opened by
        /// JsonStart.
        /// </summary>
        protected static string JsonKeyValue(string key, string value, bool commaAtEnd = true) { return "\t\t\t\"" + key + "\": " + OzHttpUtility.JavaScriptStringEncode(value, true) + (commaAtEnd ? ",\n" : "\n"); }
        /// <summary>
        /// This int overload writes the number bare, with no encoding.
        /// </summary>
        protected static string JsonKeyValue(string key, int value, bool commaAtEnd = true) { return "\t\t\t\"" + key + "\": " + value + (commaAtEnd ? ",\n" : "\n"); }

        protected string JsonStart(string actionName) {
            // Leaves the data object open, so callers must append key lines and then JsonEnd.
            // actionName is inserted unescaped.
            return "{\n"
                   + "\t\"response\": {\n"
                   + "\t\t\"action\": \"" + actionName + "\",\n"
                   + "\t\t\"data\": {\n";
        }
        /// <summary>
        /// Closes data, response and the outer object in that order, matching the three braces
        /// JsonStart opened.
        /// </summary>
        protected string JsonEnd() { return "\t\t}\n\t}\n}"; }

        /// <summary>
        /// Returns an Ozeki standard command result XML string
        /// </summary>
        public virtual string ToXml(bool includeDTDDeclaration) {
            StringBuilder ret = new StringBuilder();
            // The result text is XML-encoded and placed directly inside the data element; for the
            // base class that is OK.
            ret.Append(XMLStart("commandresult", includeDTDDeclaration));
            string result = this.ToString();
            ret.Append(result.XmlStringEncode());
            ret.Append(XMLEnd());

            return ret.ToString();
        }

        /// <summary>
        /// Opens response and data and leaves data open for the caller, who must finish with
        /// XMLEnd. The DOCTYPE line is written only when includeDTDDeclaration is true.
        /// </summary>
        protected string XMLStart(string actionName, bool includeDTDDeclaration, string DTDURL = "https://dtd-server.example/DTD/response.xml") {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n"
                   + (includeDTDDeclaration ? "<!DOCTYPE response PUBLIC \"-//OZEKI//DTD XML 1.0//EN\" \"" + DTDURL + "\">\r\n" : "")
                   + "<response>\r\n"
                   + "   <action>" + actionName + "</action>\r\n"
                   + "   <data>";
        }

        /// <summary>
        /// Closes the data and response elements opened by XMLStart.
        /// </summary>
        protected string XMLEnd() { return "   </data>\r\n</response>"; }

        public static string DTDUrlResponse(string file) {
            // Builds an https address from this machine's IP address and the configured web server
            // port: the IP, a colon, the port, a slash and then file.
            var ip = OzFeatureMyComputer.Instance.IPAddress;
            var port = OzWebserverGui.Instance.Conf_WebServer.Port;
            return "https://" + ip + ":" + port + "/" + file;
        }

        #endregion Public functions
    }


    /// <summary>
    /// A basic command result of Ozeki API. Can be formatted into text, xml and json. 
    /// Can be serialized into JSON and XML.
    /// </summary>
    [DataContract]
    public class OzApi_CommandResultBasic : OzApi_CommandResult {
        /// <summary>
        /// Command has no OzA_Api_Param here, so it is left out of ToNameValueCollection and the
        /// help table. ToJson and ToXml still write it when no action parameter is present.
        /// </summary>
        public string Command { get; set; }

        #region Properties
        [OzA_Api_Param("Code", "Returns the status code of the response.", "200", true, false)]
        public int Code { get; set; }

        [OzA_Api_Param("Message", "Returns the description of the response code.", "Command successfully executed", true, false)]
        public string Message { get; set; }

        /// <summary>
        /// Created on first access by the getter, so ResponseParams never returns null and each
        /// instance keeps its own dictionary.
        /// </summary>
        Dictionary<string, string> _responseParams;
        public Dictionary<string, string> ResponseParams {
            get {
                if (_responseParams != null)
                    return _responseParams;
                else
                    return _responseParams = new Dictionary<string, string>();
            }
        }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// A basic command result for Ozeki HTTP API output
        /// </summary>
        public OzApi_CommandResultBasic() { }

        /// <summary>
        /// A basic command result for Ozeki HTTP API output with a response code
        /// </summary>
        /// <param name="code">A default code from Ozeki standard</param>
        public OzApi_CommandResultBasic(OzApi_ResponseCodes code) {
            // Stores the enum's numeric value; ToJson and ToXml treat only 200 as success.
            this.Code = (int)code;
        }

        /// <summary>
        /// A basic command result for Ozeki HTTP API output with a response code and message
        /// </summary>
        /// <param name="code">A default code from Ozeki standard</param>
        /// <param name="message">A message explaining the situation</param>
        public OzApi_CommandResultBasic(OzApi_ResponseCodes code, string message) {
            this.Code = (int)code;
            this.Message = message;
        }
        #endregion Constructors

        #region Private functions
        /// <summary>
        /// Copies from the stream's current position to its end in 32 KB chunks. A Read result of
        /// zero or less ends the loop and returns what was gathered, so an empty stream yields an
        /// empty array.
        /// </summary>
        private byte[] ReadAll(Stream stream) {
            byte[] buffer = new byte[32768];
            byte[] result;
            using (MemoryStream ms = new MemoryStream()) {
                while (true) {
                    int read = stream.Read(buffer, 0, buffer.Length);
                    if (read <= 0) {
                        result = ms.ToArray();
                        break;
                    }
                    ms.Write(buffer, 0, read);
                }
            }

            return result;
        }
        #endregion Private functions

        #region Public functions
        /// <summary>
        /// Returns a default result string of Ozeki 
        /// </summary>
        public override string ToString() {
            // A null or empty Message gives the fixed "Undefined command result", so the base
            // serializers never receive empty text.
            if (String.IsNullOrEmpty(this.Message))
                return "Undefined command result";
            else {
                return this.Message;
            }
        }

        /// <summary>
        /// Returns example response only valid XML.
        /// </summary>
        public override string GetExampleXmlResponse() {
            // A fixed sample with Code 200 and the standard success message; it does not depend on
            // this instance's values.
            return "<?xml version=\"1.0\"?>\r\n<Response xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  " +
                "<Code>200</Code>\r\n" +
                "  <Message>Command successfully executed</Message>\r\n" +
                "</Response>";
        }

        /// <summary>
        /// Returns an Ozeki standard command result JSON string
        /// </summary>
        public override string ToJson() {
            Dictionary<string, object> result = new Dictionary<string, object>();
            // Success is decided only by Code == 200. Any other code gives ERROR, and the Message
            // then goes to errormessage instead of statusmessage. Example: Code 200, Message
            // "Command successfully executed", Command "help" and no parameters give status OK,
            // statuscode "200", errormessage "", that message as statusmessage, and command
            // "help".
            result.Add("status", Code == 200 ? "OK" : "ERROR");
            // statuscode is written as a string, not a number.
            result.Add("statuscode", Code.ToString());
            result.Add("errormessage", (Code == 200) ? "" : Message);

            if (!String.IsNullOrEmpty(Message) && Code == 200)
                result.Add("statusmessage", Message);

            bool hasAction = false;
            // Parameters are added with Dictionary.Add, so a key that repeats status, statuscode,
            // errormessage or a present statusmessage throws ArgumentException. The same holds for
            // a command key when no action key is present.
            foreach (var response in ResponseParams) {
                result.Add(response.Key, response.Value);
                if (response.Key == "action")
                    hasAction = true;
            }

            // The Command property is written only when no parameter named action is present and
            // Command is not empty.
            if (!hasAction && !String.IsNullOrEmpty(Command))
                result.Add("command", Command);

            return OzSerialize.SerializeNJSON(result);
        }

        /// <summary>
        /// Returns an Ozeki standard command result XML string
        /// </summary>
        public override string ToXml(bool includeDTDDeclaration) {
            StringBuilder ret = new StringBuilder();
            // XMLStart leaves the data element open and XMLEnd, appended last, closes it. Each
            // field becomes its own child element on its own line, in the same order and under the
            // same conditions as in ToJson.
            ret.AppendLine(XMLStart("commandresult", includeDTDDeclaration));
            ret.AppendLine("<status>" + (Code == 200 ? "OK" : "ERROR").XmlStringEncode() + "</status>");
            ret.AppendLine("<statuscode>" + Convert.ToString(Code).XmlStringEncode() + "</statuscode>");
            ret.AppendLine("<errormessage>" + (Code == 200 ? "" : Message).XmlStringEncode() + "</errormessage>");

            if (!String.IsNullOrEmpty(Message) && Code == 200)
                ret.AppendLine("<statusmessage>" + Message.XmlStringEncode() + "</statusmessage>");

            bool hasAction = false;
            foreach (var response in ResponseParams) {
                // Keys become element names without encoding, so they must be valid XML names;
                // values are XML-encoded. A key matching a fixed field such as status produces a
                // second element of that name rather than an error.
                ret.AppendLine("<" + response.Key + ">" + response.Value.XmlStringEncode() + "</" + response.Key + ">");
                if (response.Key == "action")
                    hasAction = true;
            }

            if (!hasAction && !String.IsNullOrEmpty(Command))
                ret.AppendLine("<command>" + Command.XmlStringEncode() + "</command>");

            ret.AppendLine(XMLEnd());

            return ret.ToString();
        }
        #endregion Public functions

    }


    /// <summary>
    /// Adds only NotificationName; ToString and all serializers are inherited, so its text, JSON
    /// and XML forms carry the base "OK".
    /// </summary>
    [DataContract]
    public class OzApi_CommandResultNotification : OzApi_CommandResult {

        #region Properties
        /// <summary>
        /// Appears in POST values and in the help table under the name NotificationName, and is
        /// skipped in POST values while null.
        /// </summary>
        [OzA_Api_Param("NotificationName", "Name of the notification request type.", "CallConnected", false, false)]
        public String NotificationName { get; set; }

        #endregion Properties

        #region Constructors
        /// <summary>
        /// A notification command result for Ozeki HTTP API output
        /// </summary>
        public OzApi_CommandResultNotification() { }
        #endregion Constructors


    }

    /// <summary>
    /// XmlRoot makes XmlSerializer name the root element Response instead of the class name, the
    /// same root GetExampleXmlResponse shows.
    /// </summary>
    [XmlRoot("Response")]
    [DataContract]
    public class OzApi_CommandResultStandard : OzApi_CommandResult {
        #region Serialized properties
        /// <summary>
        /// Unlike in the Basic result, Command carries OzA_Api_Param here, so it is sent in POST
        /// values and listed in the help table.
        /// </summary>
        [OzA_Api_Param("Command", "The original command request.", "help", true, false)]
        public string Command { get; set; }

        [OzA_Api_Param("Code", "Returns the status code of the response.", "200", true, false)]
        public int Code { get; set; }

        [OzA_Api_Param("Message", "Returns the description of the response code.", "Command successfully executed", true, false)]
        public string Message { get; set; }

        Dictionary<string, string> _responseParams;
        /// <summary>
        /// XmlSerializer cannot serialize a Dictionary, so this property is excluded and the
        /// parameters appear only in the JSON form. Without XmlIgnore, creating the serializer in
        /// ToXml would fail.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, string> ResponseParams {
            get {
                if (_responseParams != null)
                    return _responseParams;
                else
                    return _responseParams = new Dictionary<string, string>();
            }
        }
        #endregion Serialized properties

        #region Constructors
        /// <summary>
        /// For XmlSerializer
        /// </summary>
        public OzApi_CommandResultStandard() { }

        /// <summary>
        /// A special command result for OzApi responses
        /// </summary>
        /// <param name="code">A default code from Ozeki standard</param>
        public OzApi_CommandResultStandard(OzApi_ResponseCodes code) {
            this.Code = (int)code;
        }

        /// <summary>
        /// A special command result for OzApi responses
        /// </summary>
        /// <param name="code">A default code from Ozeki standard</param>
        /// <param name="message">A message explaining the situation</param>
        public OzApi_CommandResultStandard(OzApi_ResponseCodes code, string message) {
            this.Code = (int)code;
            this.Message = message;
        }
        #endregion Constructors

        #region Private functions
        /// <summary>
        /// Same chunked copy as in the Basic result; ToXml uses it to read back the serialized
        /// bytes.
        /// </summary>
        private byte[] ReadAll(Stream stream) {
            byte[] buffer = new byte[32768];
            byte[] result;
            using (MemoryStream ms = new MemoryStream()) {
                while (true) {
                    int read = stream.Read(buffer, 0, buffer.Length);
                    if (read <= 0) {
                        result = ms.ToArray();
                        break;
                    }
                    ms.Write(buffer, 0, read);
                }
            }

            return result;
        }
        #endregion Private functions

        #region Public functions
        /// <summary>
        /// Returns a default result string of Ozeki 
        /// </summary>
        public override string ToString() {
            if (String.IsNullOrEmpty(this.Message))
                return "Undefined command result";
            else {
                return this.Message;
            }
        }

        /// <summary>
        /// Returns example response only valid XML.
        /// </summary>
        public override string GetExampleXmlResponse() {
            return "<?xml version=\"1.0\"?>\r\n<Response xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  " +
                "<Code>200</Code>\r\n" +
                "  <Message>Command successfully executed</Message>\r\n" +
                "</Response>";
        }

        /// <summary>
        /// Returns an Ozeki standard command result JSON string
        /// </summary>
        public override string ToJson() {
            // Same fields and rules as the Basic result's ToJson, including the ArgumentException
            // when a parameter key repeats a fixed field.
            Dictionary<string, object> result = new Dictionary<string, object>();
            result.Add("status", Code == 200 ? "OK" : "ERROR");
            result.Add("statuscode", Code.ToString());
            result.Add("errormessage", (Code == 200) ? "" : Message);

            if (!String.IsNullOrEmpty(Message) && Code == 200)
                result.Add("statusmessage", Message);

            bool hasAction = false;
            foreach (var response in ResponseParams) {
                result.Add(response.Key, response.Value);
                if (response.Key == "action")
                    hasAction = true;
            }

            if (!hasAction && !String.IsNullOrEmpty(Command))
                result.Add("command", Command);

            return OzSerialize.SerializeNJSON(result);
        }

        /// <summary>
        /// Returns an Ozeki standard command result XML string
        /// </summary>
        public override string ToXml(bool includeDTDDeclaration) {
            string ret = null;
            // Serializes the runtime type, so a subclass's public read/write properties are
            // included. Here that gives Command, Code and Message under a Response root, and none
            // of the JSON status fields.
            var serializer = new XmlSerializer(this.GetType());
            using (MemoryStream mem = new MemoryStream()) {
                serializer.Serialize(mem, this);
                // Rewinds after writing; without this, ReadAll would start at the end, return no
                // bytes and give an empty string.
                mem.Position = 0;

                // Decodes the bytes as UTF-8, the encoding XmlSerializer writes to a stream by
                // default.
                ret = Encoding.UTF8.GetString(ReadAll(mem));
            }

            return ret;
        }
        #endregion Public functions
    }
    #region Serializable API response objects

    /// <summary>
    /// Pairs a response code with its message template and category. The private setters leave the
    /// constructor as the only way to set them in code.
    /// </summary>
    [DataContract]
    public class OzApi_ResponseInfo {
        public OzApi_ResponseInfo(OzApi_ResponseCodes code, string message, OzApi_CommandCategory category) {
            this.Code = code;
            this.Message = message;
            this.Category = category;
        }
        [DataMember]
        public OzApi_ResponseCodes Code { get; private set; }        
        [DataMember]
        public string Message { get; private set; }
        [DataMember]
        public OzApi_CommandCategory Category { get; private set; }
    }

    public class OzApi_ResponseManager {
        /// <summary>
        /// Shared instance, created on the first GetInstance call.
        /// </summary>
        private static OzApi_ResponseManager _instance;
        /// <summary>
        /// Holds every known code in the order the constructor adds them. GetResponses keeps this
        /// order and GetMessage takes the first match.
        /// </summary>
        ConcurrentList<OzApi_ResponseInfo> infos = new ConcurrentList<OzApi_ResponseInfo>();
        public OzApi_ResponseManager() {
            // Templates with {0} and {1} are filled by GetMessage from its argument array.
            // GetResponses returns the Misc entries for every request, whatever codes are asked
            // for.
            infos.Add(new OzApi_ResponseInfo(OzApi_ResponseCodes.Ok, "Command successfully executed", OzApi_CommandCategory.Misc));
            infos.Add(new OzApi_ResponseInfo(OzApi_ResponseCodes.InvalidParameter, "Missing or invalid parameter '{0}' for command '{1}'", OzApi_CommandCategory.Misc));
            infos.Add(new OzApi_ResponseInfo(OzApi_ResponseCodes.NotImplementedCommand, "Not implemented command: '{0}'", OzApi_CommandCategory.Misc));
            infos.Add(new OzApi_ResponseInfo(OzApi_ResponseCodes.InappropriateCommand, "Command '{0}' cannot be used here", OzApi_CommandCategory.Misc));
            infos.Add(new OzApi_ResponseInfo(OzApi_ResponseCodes.ParseError, "Error occured during parsing message: '{0}'", OzApi_CommandCategory.Misc));
            infos.Add(new OzApi_ResponseInfo(OzApi_ResponseCodes.AuthRequired, "Authentication required", OzApi_CommandCategory.Misc));
            infos.Add(new OzApi_ResponseInfo(OzApi_ResponseCodes.AuthFailed, "Authentication failed, bad username or password", OzApi_CommandCategory.Misc));
            infos.Add(new OzApi_ResponseInfo(OzApi_ResponseCodes.ForbiddenUser, "User is not allowed to use API in ACL", OzApi_CommandCategory.Misc));
            infos.Add(new OzApi_ResponseInfo(OzApi_ResponseCodes.ForbiddenAddress, "Use API from this address is forbidden", OzApi_CommandCategory.Misc));

            infos.Add(new OzApi_ResponseInfo(OzApi_ResponseCodes.CallConnectFailed, "Call connect to '{0}' failed with result state '{1}'", OzApi_CommandCategory.ApiExtension));
            infos.Add(new OzApi_ResponseInfo(OzApi_ResponseCodes.ApiExtensionUnavailable, "API extension '{0}' unavailable, please check configuration or permissions", OzApi_CommandCategory.ApiExtension));
            infos.Add(new OzApi_ResponseInfo(OzApi_ResponseCodes.SmsDestinationNotFound, "Destination of the SMS is not found", OzApi_CommandCategory.ApiExtension));
            infos.Add(new OzApi_ResponseInfo(OzApi_ResponseCodes.EmailDestinationNotFound, "Destination of the Email is not found", OzApi_CommandCategory.ApiExtension));
            infos.Add(new OzApi_ResponseInfo(OzApi_ResponseCodes.MessageQueueFull, "Message queue Full. Message not accepted.", OzApi_CommandCategory.ApiExtension));
            infos.Add(new OzApi_ResponseInfo(OzApi_ResponseCodes.MessageThrottled, "Message throttled (message sending speed exceeded the allowed limit). Message not accepted.", OzApi_CommandCategory.ApiExtension));
            infos.Add(new OzApi_ResponseInfo(OzApi_ResponseCodes.MessageQueueError, "Unknown error occured while enqueing. Message not accepted", OzApi_CommandCategory.ApiExtension));

            infos.Add(new OzApi_ResponseInfo(OzApi_ResponseCodes.CallNotFound, "Call not found with ID '{0}'", OzApi_CommandCategory.ThirdPartyCallControl));
            infos.Add(new OzApi_ResponseInfo(OzApi_ResponseCodes.InvalidCallState, "{0} command cannot be used if the call is not established.", OzApi_CommandCategory.ThirdPartyCallControl));

            infos.Add(new OzApi_ResponseInfo(OzApi_ResponseCodes.ConfigNotFound, "Configuration for type '{0}' not found", OzApi_CommandCategory.SystemConfiguration));
            infos.Add(new OzApi_ResponseInfo(OzApi_ResponseCodes.InvalidConfig, "Invalid configuration for type {0}", OzApi_CommandCategory.SystemConfiguration));
            infos.Add(new OzApi_ResponseInfo(OzApi_ResponseCodes.ConfigAlreadyExists, "Extension configuration already exists", OzApi_CommandCategory.SystemConfiguration));

            infos.Add(new OzApi_ResponseInfo(OzApi_ResponseCodes.CallSetupFailed, "Could not setup call.", OzApi_CommandCategory.ThirdPartyCallControl));
            infos.Add(new OzApi_ResponseInfo(OzApi_ResponseCodes.CommandNotFound, "Command not found.", OzApi_CommandCategory.Misc));
        }

        public static OzApi_ResponseManager GetInstance() {
            // Creates the instance on first use. The constructor stays public, so code can still
            // build separate tables.
            if (_instance == null)
                _instance = new OzApi_ResponseManager();
            return _instance;
        }

        public List<OzApi_ResponseInfo> GetResponses(List<OzApi_ResponseCodes> codes) {
            // Keeps every Misc entry plus any entry whose code is listed. Example: a list holding
            // only CallNotFound returns the Misc entries and CallNotFound, but not
            // InvalidCallState from the same category. codes must not be null once a non-Misc
            // entry is reached.
            return infos.Where(r => r.Category == OzApi_CommandCategory.Misc || codes.Contains(r.Code)).ToList();
        }

        public string GetMessage(OzApi_ResponseCodes code, object[] infoArgs) {
            // An unknown code returns an empty string rather than throwing.
            var info = infos.FirstOrDefault(i => i.Code == code);
            if (info == null)
                return "";
            try {
                // Example: InvalidParameter with the arguments "to" and "sendsms" gives "Missing
                // or invalid parameter 'to' for command 'sendsms'". Templates without placeholders
                // come back unchanged.
                return String.Format(info.Message, infoArgs);
            } catch (Exception) {
                // Any formatting exception, such as too few arguments for the placeholders or a
                // null array, returns the unfilled template instead.
                return info.Message;
            }
        }

    }
    #endregion Serializable API response objects
}
