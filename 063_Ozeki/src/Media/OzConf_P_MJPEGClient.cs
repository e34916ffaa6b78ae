/*
 * Holds the MJPEG client's URL and optional credentials as serializable, form-bound settings; each
 * setter raises a property-changed notification carrying the property's name. The validator
 * rejects an empty URL, and MJPEGConnection needs an absolute URL to build its transport.
 * MJPEGConnection reads these values only when it is constructed, so later changes do not retarget
 * an existing connection.
 */
using System;
using Ozeki;
using Ozeki.Common;
using Ozeki.Media;
using System.Runtime.Serialization;

namespace Ozeki.Media
{
    [DataContract(Name = "OzConf_P_MJPEGClient", Namespace = "Ozeki.Media")]
    public class OzConf_P_MJPEGClient : Ozeki.OzConf_P
    {
        string _url;
        [DataMember]
        [Ozeki.OzA_Form(objectKey:"URL", Label="URL", Type = typeof(OzGPC_TextBox), GroupBox = "Source", Description = "The URL of the MJPEG stream server", TabPage = "General",CSSStyle ="width: 300px;")]
        [Ozeki.OzA_Validator(typeof(OzValidator_NotEmpty))]
        public string URL 
        {
            get { return _url; }
            set { _url = value; CallOnPropertyChanged("URL"); }
        }

        string _username;
        [DataMember]
        [Ozeki.OzA_Form(objectKey: "Username", Label = "Username", Type = typeof(OzGPC_TextBox), GroupBox = "Authentication", Description = "The authentication credentials", TabPage = "General")]
        public string Username
        {
            get { return _username; }
            set { _username = value; CallOnPropertyChanged("Username"); }
        }

        string _password;
        [DataMember]
        [Ozeki.OzA_Form(objectKey: "Password", Label = "Password", Type = typeof(OzGPC_PasswordBoxSimple), GroupBox = "Authentication", TabPage = "General")]
        public string Password
        {
            get { return _password; }
            set { _password = value; CallOnPropertyChanged("Password"); }
        }

        public OzConf_P_MJPEGClient()
            :base("MJPEG Connection")
        { }

        /// <summary>
        /// The credentials default to empty strings, which the request builder treats as no
        /// authentication; an Authorization header is sent only when both are non-empty.
        /// </summary>
        public OzConf_P_MJPEGClient(string url, string username = "", string password = "")
            : this()
        {
            URL = url;
            Username = username;
            Password = password;
        }
    }
}
