/*
 * Answers with the bare text "Connected" when the connection ID in "chatuser" is connected, and
 * "Disconnected" for any other state. It returns an empty string when the parameter is missing or
 * empty.
 */
using System;

namespace Ozeki
{
    public class Page_Availabilty : OzGPC
    {
        public const String HttpRequestParam_ChatUser = "chatuser";

        public override string IndexAsHTML(OzHttpRequestParams r)
        {
            if (!r.RequestParamList.ContainsKey(HttpRequestParam_ChatUser))
            {
                return "";
            }

            String ConnectionID = r.RequestParamList[HttpRequestParam_ChatUser];
            if (String.IsNullOrEmpty(ConnectionID))
            {
                return "";
            }
            if (OzAvailabilityManagerOfClient.Instance.GetConnectionState(ConnectionID) == OzConnectionState.Connected)
            {
                return "Connected";
            }
            else
            {
                return "Disconnected";
            }
        }
    }
}
