/*
 * Data contract for one conversation participant: a user id and a username, both nullable.
 */
namespace Ozeki;

[System.Runtime.Serialization.DataContract]
internal class OzUserData {
    [System.Runtime.Serialization.DataMember]
    public string? userid;

    [System.Runtime.Serialization.DataMember]
    public string? username;
}
