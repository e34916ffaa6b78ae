using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The European Central Bank's reference rate feed (gesmes:Envelope): its subject, its sender
    /// and one cube of rates per day (Cube/Cube time=.../Cube currency=... rate=...).
    /// </summary>
    [DataContract]
    [XmlRoot("Envelope", Namespace = GesmesNamespace)]
    public class OzECB_Envelope
    {
        public const string GesmesNamespace = "http://www.gesmes.org/xml/2002-08-01";
        public const string RatesNamespace = "http://www.ecb.int/vocabulary/2002-08-01/eurofxref";

        [DataMember]
        [XmlElement("subject", Namespace = GesmesNamespace)]
        public string Subject { get; set; }

        [DataMember]
        [XmlElement("Sender", Namespace = GesmesNamespace)]
        public OzECB_Sender Sender { get; set; }

        [DataMember]
        [XmlArray("Cube", Namespace = RatesNamespace)]
        [XmlArrayItem("Cube", Namespace = RatesNamespace)]
        public List<OzECB_Cubes> Cubes { get; set; }
    }
}
