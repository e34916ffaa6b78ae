/*
 * Maps a JSON error reply made of a numeric code and a message.
 */
namespace Ozeki
{
    internal class OzPDU_MyOzeki_ErrorResp
    {
        [Newtonsoft.Json.JsonProperty("errorCode")]
        public int ErrorCode;

        [Newtonsoft.Json.JsonProperty("errorMessage")]
        public string ErrorMessage;
    }
}
