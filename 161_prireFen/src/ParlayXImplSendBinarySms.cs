/*
 * Sends a message through the SendWAPPush client with Basic credentials. Any exception becomes a
 * false return with its text in errorMessage. On success, messageReference holds what SendMessage
 * returns.
 */
using System;
using System.Net;
using prireFen.SendWAPPushService;

namespace prireFen
{
    public static class ParlayXImplSendBinarySms
    {
        public static bool SendBinaryMessage(Main host, string url, string username, string password, string sender, string receiver, string messageText, string charging, out string messageReference, out string errorMessage)
        {
            errorMessage = "";
            messageReference = "";
            try
            {
                SendMessageServiceAuthenticated service = new SendMessageServiceAuthenticated();
                service.HostApplication = host;
                service.Url = url;
                service.PreAuthenticate = true;

                NetworkCredential myCreds = new NetworkCredential(username, password);

                Uri uri = new Uri(service.Url);
                ICredentials credentials = myCreds;
                service.Credentials = credentials;

                // The receiver is passed before the sender here.
                messageReference = service.SendMessage(receiver, sender, messageText);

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
