/*
 * API response whose result maps string keys to string values and may be null.
 */
namespace Ozeki;

[System.Runtime.Serialization.DataContract]
internal class OzFriendSearchResponse : OzJsonApiResponse {
    [System.Runtime.Serialization.DataMember]
    public System.Collections.Generic.Dictionary<string, string>? result;
}
