using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ozeki
{
    [DataContract]
    public class OzECB_Cube
    {
        /// <summary>
        /// Keeps the raw attribute text. Rate parses it with the invariant culture on every read,
        /// so "1.0876" gives the same value under any machine culture.
        /// </summary>
        [DataMember]
        [XmlAttribute("rate")]
        public string RateStr
        {
            get;
            set;
        }

        [XmlIgnore]
        public double Rate
        {
            get
            {
                return CyneTraStrings.ToDoubleInvariant(RateStr);
            }
        }

        [DataMember]
        [XmlAttribute("currency")]
        public string Currency
        {
            get;
            set;
        }

        public override string ToString()
        {
            return Currency;
        }
    }
}
