/*
 * Serializable contact record whose string fields start empty and whose CreateTime is set to local
 * time when the object is constructed. DataContractSerializer does not run field initializers when
 * deserializing, so members absent from the input come back null or default.
 */
using System;
using System.Runtime.Serialization;

namespace CyvaRix
{
    [DataContract(Namespace = "http://www.ozekisms.com")]
    public class OzWsContact
    {
        [DataMember]
        public string Id = string.Empty;

        [DataMember]
        public string Name = string.Empty;

        [DataMember]
        public string Mobile = string.Empty;

        [DataMember]
        public string Telephone = string.Empty;

        [DataMember]
        public string Fax = string.Empty;

        [DataMember]
        public string Email = string.Empty;

        [DataMember]
        public string Im = string.Empty;

        [DataMember]
        public string Other = string.Empty;

        [DataMember]
        public string Comment = string.Empty;

        [DataMember]
        public DateTime CreateTime = DateTime.Now;
    }
}
