/*
 * JSON reply mapped by Newtonsoft.Json, carrying two base URLs and a numeric validity value under
 * the attribute-given keys.
 */
namespace Ozeki
{
    internal class OzPDU_MyOzeki_AppInitResp
    {
        [Newtonsoft.Json.JsonProperty("browserBaseUrl")]
        public string BrowserBaseURL;

        [Newtonsoft.Json.JsonProperty("notificationServiceBaseUrl")]
        public string NotificationServiceBaseURL;

        [Newtonsoft.Json.JsonProperty("baseUrlValidUntil")]
        public long BaseURLValidUntil;
    }
}
