/*
 * Maps a JSON status reply made of a numeric code and a message.
 */
namespace Ozeki
{
    internal class OzPDU_MyOzeki_StatusResp
    {
        [Newtonsoft.Json.JsonProperty("statusCode")]
        public int StatusCode;

        [Newtonsoft.Json.JsonProperty("statusMessage")]
        public string StatusMessage;
    }
}
