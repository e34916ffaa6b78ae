/*
 * Broadcast request body of thirteen fields. Nine are shared with other message bodies, from
 * service type to default message ID. They are followed by four broadcast fields for area, content
 * type, repeat count and frequency interval. The parameterless constructor creates and registers
 * them all, and the byte constructor leaves parsing to the base segment.
 */
namespace Ozeki.Smpp
{
    public class PDUBody_BROADCAST_SM : OzSmpp_PDUSegment
    {
        public OzSmpp_ServiceType ServiceType { get; set; }
        public OzSmpp_Address SourceAddr { get; set; }
        public OzSmpp_MessageId MessageId { get; set; }
        /// <summary>
        /// This is the same OzSmpp_PriorityFlag type that OzConf_SmppPriorityFlag hands out, so a
        /// configured flag can be assigned here directly.
        /// </summary>
        public OzSmpp_PriorityFlag PriorityFlag { get; set; }
        public OzSmpp_ScheduledDeliveryTime ScheduleDeliveryTime { get; set; }
        public OzSmpp_ValidityPeriod ValidityPeriod { get; set; }
        public OzSmpp_ReplaceIfPresent ReplaceIfPresentFlag { get; set; }
        public OzSmpp_DataCoding DataCoding { get; set; }
        public OzSmpp_SmDefaultMsgId SmDefaultMsgId { get; set; }
        public OzSmpp_BroadcastAreaIdentifier BroadcastAreaIdentifier { get; set; }
        public OzSmpp_BroadcastContentType BroadcastContentType { get; set; }
        public OzSmpp_BroadcastRepNum BroadcastRepNum { get; set; }
        public OzSmpp_BroadcastFrequencyInterval BroadcastFrequencyInterval { get; set; }

        #region Constructors

        public PDUBody_BROADCAST_SM()
        {
            CreateFields();
            AddFields();
        }

        public PDUBody_BROADCAST_SM(byte[] bodyBytes)
            : base(bodyBytes)
        {
        }
        #endregion

        #region Fields

        /// <summary>
        /// Every property assigned here must also be added in AddFields. Otherwise it holds a value
        /// that is not among Fields.
        /// </summary>
        public override void CreateFields()
        {
            ServiceType = new OzSmpp_ServiceType();
            SourceAddr = new OzSmpp_Address();
            MessageId = new OzSmpp_MessageId();
            PriorityFlag = new OzSmpp_PriorityFlag();
            ScheduleDeliveryTime = new OzSmpp_ScheduledDeliveryTime();
            ValidityPeriod = new OzSmpp_ValidityPeriod();
            ReplaceIfPresentFlag = new OzSmpp_ReplaceIfPresent();
            DataCoding = new OzSmpp_DataCoding();
            SmDefaultMsgId = new OzSmpp_SmDefaultMsgId();

            BroadcastAreaIdentifier = new OzSmpp_BroadcastAreaIdentifier();
            BroadcastContentType = new OzSmpp_BroadcastContentType();
            BroadcastRepNum = new OzSmpp_BroadcastRepNum();
            BroadcastFrequencyInterval = new OzSmpp_BroadcastFrequencyInterval();
        }

        /// <summary>
        /// Registers each property once, in the same sequence as CreateFields, with the broadcast
        /// fields last.
        /// </summary>
        public override void AddFields()
        {
            Fields.Add(ServiceType);
            Fields.Add(SourceAddr);
            Fields.Add(MessageId);
            Fields.Add(PriorityFlag);
            Fields.Add(ScheduleDeliveryTime);
            Fields.Add(ValidityPeriod);
            Fields.Add(ReplaceIfPresentFlag);
            Fields.Add(DataCoding);
            Fields.Add(SmDefaultMsgId);

            Fields.Add(BroadcastAreaIdentifier);
            Fields.Add(BroadcastContentType);
            Fields.Add(BroadcastRepNum);
            Fields.Add(BroadcastFrequencyInterval);
        }
        #endregion
    }
}
