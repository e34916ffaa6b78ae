/*
 * Data contract for one friend entry: name, id, public key and availability, all nullable strings
 * stored exactly as serialized.
 */
namespace Ozeki;

[System.Runtime.Serialization.DataContract]
internal class OzFriendData {
    [System.Runtime.Serialization.DataMember]
    public string?friendname;

    [System.Runtime.Serialization.DataMember]
    public string? friendid;

    [System.Runtime.Serialization.DataMember]
    public string? publickey;
    
    [System.Runtime.Serialization.DataMember]
    public string? availability;
}
