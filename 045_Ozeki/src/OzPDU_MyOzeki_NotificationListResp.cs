/*
 * Reply listing notification entries, the IDs still unviewed, and the channel configuration ID
 * they relate to.
 */
namespace Ozeki
{
    internal class OzPDU_MyOzeki_NotificationListResp
    {
        [Newtonsoft.Json.JsonProperty("channelConfigurationId")]
        public string ChannelConfigurationID;

        [Newtonsoft.Json.JsonProperty("unviewedIds")]
        public string[] UnviewedIDs;

        [Newtonsoft.Json.JsonProperty("entries")]
        public OzPDU_MyOzeki_NotificationEntry[] Entries;
    }
}
