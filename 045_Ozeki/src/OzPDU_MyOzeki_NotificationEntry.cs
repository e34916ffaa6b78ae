/*
 * One notification as received in JSON: its ID, the channel it belongs to, a numeric timestamp, a
 * title, content and a URL.
 */
namespace Ozeki
{
    internal class OzPDU_MyOzeki_NotificationEntry
    {
        [Newtonsoft.Json.JsonProperty("id")]
        public string ID;                       // UID of notification

        [Newtonsoft.Json.JsonProperty("channelId")]
        public string ChannelID;                // UID of notification channel

        [Newtonsoft.Json.JsonProperty("timestamp")]
        public long Timestamp;

        [Newtonsoft.Json.JsonProperty("title")]
        public string Title;

        [Newtonsoft.Json.JsonProperty("content")]
        public string Content;

        [Newtonsoft.Json.JsonProperty("url")]
        public string URL;
    }
}
