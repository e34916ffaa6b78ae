/*
 * Holds the scheduled delivery time as a raw string; the time format is not checked here.
 */
namespace Ozeki.Smpp
{
    [OzA_NiceTypeName("Scheduled delivery time")]
    public class OzSmpp_ScheduledDeliveryTime : OzSmpp_PDUFieldString
    {
        public OzSmpp_ScheduledDeliveryTime() { }
        public OzSmpp_ScheduledDeliveryTime(string value) { Value = value; }

        public override string GetDescription() {
            return "The short message is to be scheduled by the receiving MC or ESME for delivery. This field is only applicable if the short message is being forwarded to another MC. In this case it is the time at which the receiving MC should schedule the short message.  Set to NULL if not scheduled.";
        }
        /// <summary>
        /// Returns the base string encoding unchanged.
        /// </summary>
        public override byte[] Encode() {
            return base.Encode();
        }
    }
}
