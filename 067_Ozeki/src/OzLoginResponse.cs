/*
 * Login reply fields as serialized: server, listener and URL dictionaries, registration, an RSA
 * key string, user id, full name and nick. All are nullable because any of them may be absent.
 */
using DataMemberAttribute = System.Runtime.Serialization.DataMemberAttribute;
using DataContractAttribute = System.Runtime.Serialization.DataContractAttribute;

namespace Ozeki;

[DataContract]
internal class OzLoginResponse : OzJsonApiResponse {
    [DataMember] public string? server;
    [DataMember] public System.Collections.Generic.Dictionary<string, string>? listeners;
    [DataMember] public string? registration;
    [DataMember] public string? rsakey;
    [DataMember] public string? userid;
    [DataMember] public string? fullname;
    [DataMember] public string? nick;
    [DataMember] public System.Collections.Generic.Dictionary<string, string>? urls;
}
