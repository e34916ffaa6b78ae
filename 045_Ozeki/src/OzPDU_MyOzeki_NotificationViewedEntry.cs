/*
 * Pairs a notification ID with a numeric timestamp for a viewed report.
 */
namespace Ozeki
{
    internal class OzPDU_MyOzeki_NotificationViewedEntry
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public string ID;

        [Newtonsoft.Json.JsonProperty("timestamp")]
        public long Timestamp;
    }
}
