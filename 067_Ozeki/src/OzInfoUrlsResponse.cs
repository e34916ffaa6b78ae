/*
 * API response carrying a string-to-string dictionary of URLs, which is null when the reply has
 * none.
 */
using DataContract = System.Runtime.Serialization.DataContractAttribute;
using DataMember = System.Runtime.Serialization.DataMemberAttribute;

namespace Ozeki {
    [DataContract]
    internal class OzInfoUrlsResponse : OzJsonApiResponse {
        [DataMember] public System.Collections.Generic.Dictionary<string, string>? urls;
    }
}
