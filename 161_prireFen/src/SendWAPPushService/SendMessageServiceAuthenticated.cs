using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace prireFen.SendWAPPushService
{
    /// <summary>
    /// SOAP client of the operator's Parlay X message port used for binary messages (the
    /// SubmitWAPURL setting). Like SendSmsServiceAuthenticated it sends the Basic header with the
    /// first request and turns a SOAP fault into an exception with the operator's error text.
    /// </summary>
    [WebServiceBinding(Name = "SendMessageServiceSoapBinding", Namespace = "http://www.csapi.org/wsdl/parlayx/multimedia_message/v1_0/service")]
    public class SendMessageServiceAuthenticated : SoapHttpClientProtocol
    {
        public Main HostApplication;

        /// <summary>
        /// Sends message (the hex user data header and user data) from senderName to
        /// destinationAddress; returns the request identifier the operator gives it.
        /// </summary>
        [SoapRpcMethod("", RequestNamespace = "http://www.csapi.org/wsdl/parlayx/multimedia_message/v1_0/service", ResponseNamespace = "http://www.csapi.org/wsdl/parlayx/multimedia_message/v1_0/service")]
        [return: SoapElement("result")]
        public string SendMessage(string destinationAddress, string senderName, string message)
        {
            object[] results = this.Invoke("SendMessage", new object[] { destinationAddress, senderName, message });
            return (string)results[0];
        }

        protected override WebRequest GetWebRequest(Uri uri)
        {
            HttpWebRequest webRequest = (HttpWebRequest)base.GetWebRequest(uri);
            if (this.PreAuthenticate)
            {
                NetworkCredential networkCredential = this.Credentials.GetCredential(uri, "Basic");
                if (networkCredential == null)
                    throw new ApplicationException("No network credentials");
                byte[] credentialBuffer = new UTF8Encoding().GetBytes(networkCredential.UserName + ":" + networkCredential.Password);
                webRequest.Headers["Authorization"] = "Basic " + Convert.ToBase64String(credentialBuffer);
            }
            return webRequest;
        }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            WebResponse response = base.GetWebResponse(request);
            HttpWebResponse webResponse = response as HttpWebResponse;
            if (webResponse != null && webResponse.StatusCode == HttpStatusCode.InternalServerError)
            {
                string msg;
                using (StreamReader stream = new StreamReader(webResponse.GetResponseStream()))
                    msg = stream.ReadToEnd();

                Match m = Regex.Match(msg, @">([^<]*)</[^>]*ServiceException>");
                if (!m.Success)
                    m = Regex.Match(msg, @">([^<]*)</[^>]*PolicyException>");
                if (m.Success)
                    throw new Exception("SMSC returned the following error: " + m.Groups[1]);

                if (HostApplication != null)
                    HostApplication.MyError.Report(4902, "MSG", msg);
                throw new Exception("Internal Server Error returned by SMSC");
            }
            return response;
        }
    }
}
