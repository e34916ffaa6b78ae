/*
 * Represents a TLV tag as an enum-valued field whose named values are the TypeName members. EValue
 * reads and writes the base field's value, converting it to and from TypeName. The parameterless
 * constructor tells the base which enum supplies the allowed values. TLV classes set their tag
 * through EValue, and the collection uses that tag as its dictionary key.
 */
using System;

namespace Ozeki.Smpp
{
    public class OzSmpp_PDUFieldTlvType : OzSmpp_PDUFieldEnum2Bytes
    {
        /// <summary>
        /// Hides the base EValue with a typed version. A stored number that matches no member still
        /// casts and yields an unnamed TypeName value.
        /// </summary>
        public new TypeName EValue
        {
            get => (TypeName) base.EValue;
            set => base.EValue = value;
        }

        public OzSmpp_PDUFieldTlvType()
        {
            // Registers TypeName with the base as the set of possible values. The byte constructor
            // below skips this step.
            PossibleValues = typeof(TypeName);
        }

        public OzSmpp_PDUFieldTlvType(byte value)
        {
            // Only Value is set here, so PossibleValues stays unassigned, unlike in the
            // parameterless constructor.
            Value = value;
        }

        /// <summary>
        /// Returns the same fixed text for every instance, whatever tag it holds.
        /// </summary>
        public override string GetDescription()
        {
            return "TLV stands for Type Length Value.";
        }

        /// <summary>
        /// These are the tag codes that TLV subclasses assign to TlvType.EValue. Every member fits
        /// in 16 bits, and the highest is 0x1383.
        /// </summary>
        public enum TypeName
        {
            DestAddrSubunit = 0x0005,
            DestNetworkType = 0x0006,
            DestBearerType = 0x0007,
            DestTelematicsId = 0x0008,
            SourceAddrSubunit = 0x000D,
            SourceNetworkType = 0x000E,
            SourceBearerType = 0x000F,
            SourceTelematicsId = 0x0010,
            QosTimeToLive = 0x0017,
            PayloadType = 0x0019,
            AdditionalStatusInfoText = 0x001D,
            ReceiptedMessageId = 0x001E,
            MsMsgWaitFacilities = 0x0030,
            PrivacyIndicator = 0x0201,
            SourceSubaddress = 0x0202,
            DestSubaddress = 0x0203,
            UserMessageReference = 0x0204,
            UserResponseCode = 0x0205,
            SourcePort = 0x020A,
            DestPort = 0x020B,
            SarMsgRefNum = 0x020C,
            LanguageIndicator = 0x020D,
            SarTotalSegments = 0x020E,
            SarSegmentSeqnum = 0x020F,
            ScInterfaceVersion = 0x0210,
            CallbackNumPresInd = 0x0302,
            CallbackNumAtag = 0x0303,
            NumberOfMessages = 0x0304,
            CallbackNum = 0x0381,
            DpfResult = 0x0420,
            SetDpf = 0x0421,
            MsAvailabilityStatus = 0x0422,
            NetworkErrorCode = 0x0423,
            MessagePayload = 0x0424,
            DeliveryFailureReason = 0x0425,
            MoreMessagesToSend = 0x0426,
            MessageState = 0x0427,
            CongestionState = 0x0428,
            UssdServiceOp = 0x0501,
            BroadcastChannelIndicator = 0x0600,
            BroadcastContentType = 0x0601,
            BroadcastContentTypeInfo = 0x0602,
            BroadcastMessageClass = 0x0603,
            BroadcastRepNum = 0x0604,
            BroadcastFrequencyInterval = 0x0605,
            BroadcastAreaIdentifier = 0x0606,
            BroadcastErrorStatus = 0x0607,
            BroadcastAreaSuccess = 0x0608,
            BroadcastEndTime = 0x0609,
            BroadcastServiceGroup = 0x060A,
            BillingIdentification = 0x060B,
            SourceNetworkId = 0x060D,
            DestNetworkId = 0x060E,
            SourceNodeId = 0x060F,
            DestNodeId = 0x0610,
            DestAddrNpResolution = 0x0611,
            DestAddrNpInformation = 0x0612,
            DestAddrNpCountry = 0x0613,

            /// <summary>
            /// The members after DestAddrNpCountry jump to the 0x12xx and 0x13xx ranges. Numbers in
            /// the gaps have no name, but casting them to TypeName still succeeds.
            /// </summary>
            DisplayTime = 0x1201,
            SmsSignal = 0x1203,
            MsValidity = 0x1204,

            AlertOnMessageDelivery = 0x130C,

            ItsReplyType = 0x1380,
            ItsSessionInfo = 0x1383,
        }
    }
}
