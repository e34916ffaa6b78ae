/*
 * Represents one dated group of rates: the time attribute is kept as a string and every nested
 * Cube element becomes an item of Cubes.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ozeki
{
    [DataContract]
    [OzA_SQLTable]
    public class OzECB_Cubes
    {
        [DataMember]
        [OzA_SQLColumn("Time")]
        [XmlAttribute("time")]
        public string Time
        {
            get;
            set;
        }

        [DataMember]
        [XmlElement("Cube")]
        public List<OzECB_Cube> Cubes
        {
            get;
            set;
        }

        public override string ToString()
        {
            return Time;
        }
    }
}
