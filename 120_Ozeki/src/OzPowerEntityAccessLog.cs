/*
 * A power that records when its entity was last accessed and by whom. Both values are serialized
 * and stored in the SQL columns lastaccessdate and lastaccessby, the second as a 255-character
 * varchar.
 */
using System;
using Ozeki;

namespace Ozeki {
    [OzA_Icon("events.svg")]
    [OzA_NiceTypeName("Power access log", Plural = "Access log"  , ShortName = "Access")]
    [System.Runtime.Serialization.DataContract(Name = "OzPowerEntityAccessLog", Namespace = "Ozeki")]
    public class OzPowerEntityAccessLog : OzPower {

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("lastaccessdate", DataType = OzDataType.DateTime)]
        public DateTime LastAccess { get; set;}

        [System.Runtime.Serialization.DataMember]
        [OzA_SQLColumn("lastaccessby", DataType = OzDataType.Varchar255)]
        public String LastAccessBy { get; set; }

    }

}
