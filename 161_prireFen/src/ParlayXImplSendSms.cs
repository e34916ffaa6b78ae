/*
 * Sends plain SMS through the ParlayX sendSms client. SendSmsMessage sets up a
 * SendSmsServiceAuthenticated with a URL and Basic credentials. That client adds the Authorization
 * header itself and turns SMSC HTTP 500 replies into exceptions carrying the SMSC error text.
 * Those exceptions reach SendSmsMessage's catch, which reports the failure through its false
 * return and errorMessage.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using prireFen.SendSmsService;

namespace prireFen
{
    public class SendSmsServiceAuthenticated : SendSmsService.SendSmsService
    {
        public Main HostApplication;
        public string Attachment;

        /// <summary>
        /// When PreAuthenticate is set, the header is built up front from the "Basic" credential.
        /// E.g. user "u" and password "p" give "Basic " plus Base64 of the UTF-8 bytes of "u:p".
        /// Without a matching credential, an exception is thrown and no request is returned.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri uri)
        {
            HttpWebRequest webRequest = (HttpWebRequest)base.GetWebRequest(uri);
            if (this.PreAuthenticate == true)
            {
                NetworkCredential networkCredential = this.Credentials.GetCredential(uri, "Basic");
                if (networkCredential != null)
                {
                    byte[] credentialBuffer = new UTF8Encoding().GetBytes(networkCredential.UserName + ":" + networkCredential.Password);
                    webRequest.Headers["Authorization"] = "Basic " + Convert.ToBase64String(credentialBuffer);
                }
                else
                {
                    throw new ApplicationException("No network credentials");
                }
            }

            return webRequest;
        }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            WebResponse response = base.GetWebResponse(request);
            if (response is HttpWebResponse)
            {
                HttpWebResponse webResponse = (HttpWebResponse)response;
                // Other status codes pass through unchanged for the base class to parse.
                if (webResponse.StatusCode == HttpStatusCode.InternalServerError)
                {
                    // Get the SMSC error error if present
                    StreamReader stream = new StreamReader(webResponse.GetResponseStream());
                    string msg = stream.ReadToEnd();
                    stream.Close();

                    // Takes the text right before a closing tag whose name ends in
                    // ServiceException, e.g. "<t>Invalid address</ns1:ServiceException>" gives
                    // "Invalid address". PolicyException is tried only if that fails.
                    Match m = Regex.Match(msg, @">([^<]*)</[^>]*ServiceException>");
                    if (!m.Success)
                    {
                        m = Regex.Match(msg, @">([^<]*)</[^>]*PolicyException>");
                    }

                    if (m.Success)
                    {
                        string errorMessage = m.Groups[1].ToString();

                        throw new Exception("SMSC returned the following error: " + errorMessage);
                    }
                    else
                    {
                        // The raw body is logged only when a host was set, and the thrown message
                        // is then generic.
                        if(HostApplication != null)
                        {
                            HostApplication.MyError.Report(4902, "MSG", msg);
                        }                        
                        throw new Exception("Internal Server Error returned by SMSC");
                    }
                }
            }
            return response;
        }
    }

    public static class ParlayXImplSendSms
    {
        public static bool SendSmsMessage(Main host, string url, string username, string password, string sender, string receiver, string messageText, string charging, out string messageReference, out string errorMessage)
        {
            errorMessage = "";
            messageReference = "";
            try
            {
                SendSmsServiceAuthenticated service = new SendSmsServiceAuthenticated();
                service.HostApplication = host;
                service.Url = url;
                service.PreAuthenticate = true;

                NetworkCredential myCreds = new NetworkCredential(username, password);

                Uri uri = new Uri(service.Url);
                // NetworkCredential.GetCredential returns the credential itself, so GetWebRequest
                // later finds it again under "Basic". A malformed url throws in the Uri
                // constructor and is reported through errorMessage.
                ICredentials credentials = myCreds.GetCredential(uri, "Basic");
                service.Credentials = credentials;

                // The service takes a set of destinations, and here it holds the single receiver.
                SendSmsService.EndUserIdentifier eui = new SendSmsService.EndUserIdentifier();
                eui.value = receiver;
                SendSmsService.EndUserIdentifier[] euis = new SendSmsService.EndUserIdentifier[] { eui };

                messageReference = service.sendSms(euis, sender, charging, messageText);



            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                return false;
            }
            return true;
        }
    }

}
