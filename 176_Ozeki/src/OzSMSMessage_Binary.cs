using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A base class for all SMS messages having binary type as their charsets. 
    /// This class serves as the base class for the following messages:
    /// OzSMSMessage_BusinessCard, OzSMSMessage_BinaryXML, OzSMSMessage_CalendarEntry, OzSMSMessage_WapPushBinarySMSMessage
    /// </summary>
    [DataContract(Name = "OzSMSMessage_Binary", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Binary SMS Message")]
    [KnownType(typeof(OzSMSMessage_BusinessCard))]
    [KnownType(typeof(OzSMSMessage_BinaryXML))]
    [KnownType(typeof(OzSMSMessage_CalendarEntry))]
    [KnownType(typeof(OzWapPushBinarySMSMessage))]
	public class OzSMSMessage_Binary : OzSMSMessage 
    {
        /// <summary>
        /// Default consturctor
        /// </summary>
        public OzSMSMessage_Binary()
        {
        }
	}
}
