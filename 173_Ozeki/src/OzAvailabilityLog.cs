using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// One availability change of a user's station seen by a domain or relay controller.
    /// </summary>
    [OzA_NiceTypeName("Availability log entry")]
    [DataContract(Name = "OzAvailabilityLog", Namespace = "Ozeki")]
    public class OzAvailabilityLog : OzManagedItem
    {
        public OzAvailabilityLog()
        {
            ID = Guid.NewGuid().ToString("N");
        }

        [DataMember]
        [OzA_List("Date", Order = 10)]
        public DateTime Date { get; set; }

        [DataMember]
        [OzA_List("User", Order = 20)]
        public string ConnectionID { get; set; }

        [DataMember]
        [OzA_List("Station", Order = 30)]
        public string StationID { get; set; }

        [DataMember]
        public OzConnectionState ConnectionState { get; set; }

        [DataMember]
        [OzA_List("State", Order = 40)]
        public string ConnectionStateInfo { get; set; }
    }
}
