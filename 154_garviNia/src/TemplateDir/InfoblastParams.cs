/*
 * Declares the field and XML shapes used by the InfoBlast template: request and login fields,
 * three alternative readings of an rsp reply, and a lookup from reference codes to text.
 */
namespace garviNia.TemplateDir
{
    using System.Xml.Serialization;

    public class Infoblast_SendRequest
    {
        public string username;
        public string password;
        public string msgtype;
        public string message;
        public string to;
        public string hashkey;
        public string filename;
        public string transcid;
    }

    public class Login
    {
        public string username;
        public string password;
    }

    /// <summary>
    /// SessionId, Rsp and Rsp_Error all bind to an rsp root with a status attribute. Which one
    /// applies depends on the class the caller deserializes into, and they differ in the content
    /// they read.
    /// </summary>
    [XmlRoot("rsp")]
    public class SessionId
    {
        [XmlAttribute("status")]
        public string status;
        public string sessionid;
    }

    [XmlRoot("rsp")]
    public class Rsp
    {
        [XmlAttribute("status")]
        public string status;
        /// <summary>
        /// Takes the element's text content rather than a child element.
        /// </summary>
        [XmlText]
        public string response;
    }

    [XmlRoot("rsp")]
    public class Rsp_Error
    {
        [XmlAttribute("status")]
        public string status;
        public err err;
    }

    public class err
    {
        [XmlAttribute("returncode")]
        public int returncode;
        [XmlAttribute("desc")]
        public string desc;
    }

    public class Infoblast_SendResponse
    {
        public int RefCode;

        /// <summary>
        /// Static and independent of RefCode. 1 means success, and any code not listed, including
        /// 0, gives "Unknown error code".
        /// </summary>
        public static string GetResponseCode(int refCode)
        {
            switch (refCode)
            {
                case 1:
                    return "Success";
                case -1:
                    return "Server error";
                case -2:
                    return "Login error";
                case -3:
                    return "Wrong hashkey";
                case -4:
                    return "No destination number";
                case -5:
                    return "Invalid msgtype";
                case -6:
                    return "Invalid method";
            }
            return "Unknown error code";
        }
    }
}
