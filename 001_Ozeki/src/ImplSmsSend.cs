/*
 * Sends one SMS to a list of numbers through a web service client. It strips plus signs from the
 * numbers, packs the message fields into one request object, then builds a client for the given
 * URL and host with the username and password as credentials, and returns the service's submit
 * results.
 */
using System;

namespace Ozeki
{
    public static class ImplSmsSend
    {
        public static Ozeki.SendSmsService.SubmitResult[] sendSms(OzC_SMSSunrise host, string username, string password, string url, String[] addresses, String senderName,
        Ozeki.SendSmsService.ChargingInformation charging, String message, String correlator, bool receiptRequest, Ozeki.SendSmsService.SmppParam[] smppParams)
        {
            // Remove "+" signs from numbers
            for (int i = 0; i < addresses.Length; i++)
            {
                // The caller's array is changed in place, so "+4412" is still "4412" after the
                // call returns.
                if (addresses[i].Contains("+"))
                {
                    addresses[i] = addresses[i].Replace("+", "");
                }
            }

            // The specified flag copies receiptRequest, so a false request leaves the field out of
            // the request.
            Ozeki.SendSmsService.sendSms parameter = new Ozeki.SendSmsService.sendSms
            {
                addresses = addresses,
                senderName = senderName,
                charging = charging,
                message = message,
                correlator = correlator,
                receiptRequest = receiptRequest,
                receiptRequestSpecified = receiptRequest,
                smppParams = smppParams
            };

            var sendSmsService = new SendSmsAuth()
            {
                PreAuthenticate = true,
                Url = url,
                Host = host
            };

            System.Net.NetworkCredential tmpNetworkCredential = new System.Net.NetworkCredential(username, password);
            // If the URL is not absolute, this throws before anything is sent.
            var webServiceUri = new Uri(sendSmsService.Url);
            // GetCredential on a NetworkCredential returns the credential itself, whatever URI and
            // scheme are passed.
            System.Net.NetworkCredential networkCred = tmpNetworkCredential.GetCredential(webServiceUri, "Basic");
            sendSmsService.Credentials = networkCred;
            return sendSmsService.sendSms(parameter);
        }
    }
}
