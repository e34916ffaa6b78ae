/*
 * Serializable contact group with subscription settings and a list of contacts that starts empty.
 * As with contacts, the initializers apply only to objects built with new, not to deserialized
 * ones.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaRix
{
    [DataContract(Namespace = "http://www.ozekisms.com")]
    public class OzWsContactGroup
    {
        [DataMember]
        public string Id = string.Empty;

        [DataMember]
        public string Name = string.Empty;

        [DataMember]
        public bool Allowsubscription;

        [DataMember]
        public List<OzWsContact> Contacts = new List<OzWsContact>();

        [DataMember]
        public string Useraccount = string.Empty;

        [DataMember]
        public string Subscribekeyword = string.Empty;

        [DataMember]
        public string Greetingmessage = string.Empty;

        [DataMember]
        public string Unsubscribekeyword = string.Empty;

        [DataMember]
        public string Byemessage = string.Empty;
    }
}
