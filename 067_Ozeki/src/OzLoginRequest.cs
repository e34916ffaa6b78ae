/*
 * Chat request named "login" that carries a username and a password, both set by the caller after
 * construction.
 */
namespace Ozeki;

[System.Runtime.Serialization.DataContract]
internal class OzLoginRequest : OzChatRequest {
    [System.Runtime.Serialization.DataMember] public string? username;
    [System.Runtime.Serialization.DataMember] public string? password;

    public OzLoginRequest() : base("login") { }
}
