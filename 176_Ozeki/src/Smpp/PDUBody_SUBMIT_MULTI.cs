/*
 * Body of a submit_multi PDU with fifteen fields, from service type through short message, created
 * in CreateFields and listed in Fields by AddFields. The destination address is the one part that
 * varies, since it takes its destination flag from the constructor. The default constructor picks
 * SmeAddress.
 */
namespace Ozeki.Smpp
{
	public class PDUBody_SUBMIT_MULTI : OzSmpp_PDUSegment
	{
		public OzSmpp_ServiceType ServiceType { get; set; }
		public OzSmpp_Address SourceAddr { get; set; }
		public OzSmpp_NumberOfDests NumberOfDests { get; set; }
		public OzSmpp_DestAddress DestAddress { get; set; }
		public OzSmpp_EsmClass EsmClass { get; set; }
		public OzSmpp_ProtocolID ProtocolId { get; set; }
		public OzSmpp_PriorityFlag PriorityFlag { get; set; }
		public OzSmpp_ScheduledDeliveryTime ScheduleDeliveryTime { get; set; }
		public OzSmpp_ValidityPeriod ValidityPeriod { get; set; }
		public OzSmpp_RegisteredDelivery RegisteredDelivery { get; set; }
		public OzSmpp_ReplaceIfPresent ReplaceIfPresetFlag { get; set; }
		public OzSmpp_DataCoding DataCoding { get; set; }
		public OzSmpp_SmDefaultMsgId SmDefaultMsgId { get; set; }
		public OzSmpp_SmLength SmLength { get; set; }
		public OzSmpp_ShortMessage ShortMessage { get; set; }


		/// <summary>
		/// Delegates with SmeAddress, so a body built without arguments still gets a destination
		/// field made the same way.
		/// </summary>
		public PDUBody_SUBMIT_MULTI()
			: this(OzSmpp_DestFlagName.SmeAddress)
		{
		}


		/// <summary>
		/// DestAddress is built here, before CreateFields, because it depends on destFlag.
		/// CreateFields keeps it and only supplies a default when it is still unset, as in the
		/// byte-array constructor.
		/// </summary>
		public PDUBody_SUBMIT_MULTI(OzSmpp_DestFlagName destFlag)
		{
			DestAddress = new OzSmpp_DestAddress(destFlag);
			CreateFields();
			AddFields();
		}


		public PDUBody_SUBMIT_MULTI(byte[] bodyBytes)
			: base(bodyBytes)
		{
		}


		/// <summary>
		/// Every field except DestAddress is recreated on each call, so calling this again discards
		/// any values already held in those fields.
		/// </summary>
		public override void CreateFields()
		{
			ServiceType = new OzSmpp_ServiceType();
			SourceAddr = new OzSmpp_Address();
			NumberOfDests = new OzSmpp_NumberOfDests();
			// Without this check, the flag chosen by the constructor would be overwritten by the
			// SmeAddress default.
			if (DestAddress == null)
				DestAddress = new OzSmpp_DestAddress(OzSmpp_DestFlagName.SmeAddress);
			EsmClass = new OzSmpp_EsmClass();
			ProtocolId = new OzSmpp_ProtocolID();
			PriorityFlag = new OzSmpp_PriorityFlag();
			ScheduleDeliveryTime = new OzSmpp_ScheduledDeliveryTime();
			ValidityPeriod = new OzSmpp_ValidityPeriod();
			RegisteredDelivery = new OzSmpp_RegisteredDelivery();
			ReplaceIfPresetFlag = new OzSmpp_ReplaceIfPresent();
			DataCoding = new OzSmpp_DataCoding();
			SmDefaultMsgId = new OzSmpp_SmDefaultMsgId();
			SmLength = new OzSmpp_SmLength();
			ShortMessage = new OzSmpp_ShortMessage();
		}


		/// <summary>
		/// Keep this order: it matches the SMPP submit_multi body layout, from service_type to
		/// short_message.
		/// </summary>
		public override void AddFields()
		{
			Fields.Add(ServiceType);
			Fields.Add(SourceAddr);
			Fields.Add(NumberOfDests);
			Fields.Add(DestAddress);
			Fields.Add(EsmClass);
			Fields.Add(ProtocolId);
			Fields.Add(PriorityFlag);
			Fields.Add(ScheduleDeliveryTime);
			Fields.Add(ValidityPeriod);
			Fields.Add(RegisteredDelivery);
			Fields.Add(ReplaceIfPresetFlag);
			Fields.Add(DataCoding);
			Fields.Add(SmDefaultMsgId);
			Fields.Add(SmLength);
			Fields.Add(ShortMessage);
		}
	}
}
