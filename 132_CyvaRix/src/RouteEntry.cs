/*
 * Serializable route record. Name and Username start empty, and the Keyword, Recipient, Operator
 * and Originator fields start as the literal "ANY". Position and Cost start at zero, and Direction
 * and Mode start at their zero-valued defaults.
 */
using System.Runtime.Serialization;

namespace CyvaRix
{
    [DataContract(Namespace = "http://www.ozekisms.com")]
    public class RouteEntry
    {
        [DataMember]
        public string  Name     = string.Empty;
        [DataMember]
        public string  Username = string.Empty;
        [DataMember]
        public string  Keyword  = "ANY";
        [DataMember]
        public string  Recipient= "ANY";
        [DataMember]
        public string  Operator  = "ANY";
        [DataMember]
        public string  Originator= "ANY";
        [DataMember]
        public int  Position;
        [DataMember]
        public RouteDirection  Direction;
        [DataMember]
        public RouteMode  Mode;
        [DataMember]
        public double  Cost;
    }
}
