/*
 * Parses an MM4 forward response. The status text and recipients headers are stored as optional
 * parameters, and every other header goes to the base parser. GetRequestStatus then turns the
 * stored status code into Ok or Error.
 */
namespace dorlaNex
{
    public class ElreZo_ForwardRes : ElreZo_Message
    {
        public const string MessageType = "MM4_forward.RES";

        public override void ParseParameter(string key, string value)
        {
            switch(key = key.ToLower())
            {
                case "x-mms-status-text":
					// Add is used here, so a repeated header of this name throws ArgumentException
					// instead of overwriting the value as the base default does.
					OptionalParameters.Add(key, value);
					break;
                case "x-mms-request-recipients":
					OptionalParameters.Add(key, value);
					break;
                default:
                    base.ParseParameter(key, value);
					break;
            }
        }

        public RequestStatus GetRequestStatus(out string errorMessage)
        {
            OptionalParameters.TryGetValue("x-mms-status-text", out errorMessage);

            // Only a code reading "ok" after trimming, in any case, gives Ok, and a missing code
            // counts as Error. errorMessage stays null when no status text was received.
            if(RequestStatusCode != null)
            {
                if(RequestStatusCode.ToLower().Trim() == "ok")
                {
                    return RequestStatus.Ok;
                }
                return RequestStatus.Error;
            }
            return RequestStatus.Error;
        }
    }
}
