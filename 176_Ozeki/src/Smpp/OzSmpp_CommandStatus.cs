/*
 * Four-byte enum field for the SMPP command_status, with a typed EValue over the base value and
 * static lookups that turn a status code into readable text. GetErrorMessage(uint) casts the raw
 * code to StatusName and hands it to the switch. The switch returns the decimal code plus a
 * sentence for each named status, and only the decimal digits for anything else.
 */
using System;
using System.Collections.Generic;

namespace Ozeki.Smpp
{
	[OzA_NiceTypeName("Command status")]
	public class OzSmpp_CommandStatus : OzSmpp_PDUFieldEnum4Bytes
	{
		/// <summary>
		/// The codes skip values such as 0x09, 0x10 and 0x12. A status arriving with one of those
		/// still casts into this enum but has no name.
		/// </summary>
		public enum StatusName : uint
		{
			ESME_ROK = 0x00000000,
			ESME_RINVMSGLEN = 0x00000001,
			ESME_RINVCMDLEN = 0x00000002,
			ESME_RINVCMDID = 0x00000003,
			ESME_RINVBNDSTS = 0x00000004,
			ESME_RALYBND = 0x00000005,
			ESME_RINVPRTFLG = 0x00000006,
			ESME_RINVREGDLVFLG = 0x00000007,
			ESME_RSYSERR = 0x00000008,
			ESME_RINVSRCADR = 0x0000000A,
			ESME_RINVDSTADR = 0x0000000B,
			ESME_RINVMSGID = 0x0000000C,
			ESME_RBINDFAIL = 0x0000000D,
			ESME_RINVPASWD = 0x0000000E,
			ESME_RINVSYSID = 0x0000000F,
			ESME_RCANCELFAIL = 0x00000011,
			ESME_RREPLACEFAIL = 0x00000013,
			ESME_RMSGQFUL = 0x00000014,
			ESME_RINVSERTYP = 0x00000015,
			ESME_RINVNUMDESTS = 0x00000033,
			ESME_RINVDLNAME = 0x00000034,
			ESME_RINVDESTFLAG = 0x00000040,
			ESME_RINVSUBREP = 0x00000042,
			ESME_RINVESMCLASS = 0x00000043,
			ESME_RCNTSUBDL = 0x00000044,
			ESME_RSUBMITFAIL = 0x00000045,
			ESME_RINVSRCTON = 0x00000048,
			ESME_RINVSRCNPI = 0x00000049,
			ESME_RINVDSTTON = 0x00000050,
			ESME_RINVDSTNPI = 0x00000051,
			ESME_RINVSYSTYP = 0x00000053,
			ESME_RINVREPFLAG = 0x00000054,
			ESME_RINVNUMMSGS = 0x00000055,
			ESME_RTHROTTLED = 0x00000058,
			ESME_RINVSCHED = 0x00000061,
			ESME_RINVEXPIRY = 0x00000062,
			ESME_RINVDFTMSGID = 0x00000063,
			ESME_RX_T_APPN = 0x00000064,
			ESME_RX_P_APPN = 0x00000065,
			ESME_RX_R_APPN = 0x00000066,
			ESME_RQUERYFAIL = 0x00000067,
			/// <summary>
			/// These TLV and delivery codes are written with fewer hex digits but are ordinary uint
			/// values; 0xC0 is 192, as the messages below show.
			/// </summary>
			ESME_RINVTLVSTREAM = 0xC0,
			ESME_RTLVNOTALLWD = 0xC1,
			ESME_RINVTLVLEN = 0xC2,
			ESME_RMISSINGTLV = 0xC3,
			ESME_RINVTLVVAL = 0xC4,
			ESME_RDELIVERYFAILURE = 0xFE,
			ESME_RUNKNOWNERR = 0xFF,
			ESME_RSERTYPUNAUTH = 0x00000100,
			ESME_RPROHIBITED = 0x00000101,
			ESME_RSERTYPUNAVAIL = 0x00000102,
			ESME_RSERTYPDENIED = 0x00000103,
			ESME_RINVDCS = 0x00000104,
			ESME_RINVSRCADDRSUBUNIT = 0x00000105,
			ESME_RINVDSTADDRSUBUNIT = 0x00000106,
			ESME_RINVBCASTFREQINT = 0x00000107,
			ESME_RINVBCASTALIAS_NAME = 0x00000108,
			ESME_RINVBCASTAREAFMT = 0x00000109,
			ESME_RINVNUMBCAST_AREAS = 0x0000010A,
			ESME_RINVBCASTCNTTYPE = 0x0000010B,
			ESME_RINVBCASTMSGCLASS = 0x0000010C,
			ESME_RBCASTFAIL = 0x0000010D,
			ESME_RBCASTQUERYFAIL = 0x0000010E,
			ESME_RBCASTCANCELFAIL = 0x0000010F,
			ESME_RINVBCAST_REP = 0x00000110,
			ESME_RINVBCASTSRVGRP = 0x00000111,
			ESME_RINVBCASTCHANIND = 0x00000112
		}


		/// <summary>
		/// Hides the base EValue with the StatusName type. Reading casts the base value, and
		/// writing passes the enum back to the base setter.
		/// </summary>
		public StatusName EValue
		{
			get { return (StatusName) base.EValue; }

			set { base.EValue = value; }
		}


		/// <summary>
		/// Registers StatusName as the set of allowed values for this field.
		/// </summary>
		public OzSmpp_CommandStatus()
		{
			PossibleValues = typeof (StatusName);
		}


		/// <summary>
		/// Presets EValue; for example, ESME_RTHROTTLED stores 0x58.
		/// </summary>
		public OzSmpp_CommandStatus(StatusName name)
		{
			EValue = name;
		}


		public static string GetErrorMessage(uint errorCode)
		{
			// Enum.ToObject accepts any uint, even one with no StatusName member, so unknown codes
			// reach the switch too. 0x58 yields the throttling text and 0x09 yields 9.
			return GetErrorMessage((StatusName) Enum.ToObject(typeof (StatusName), errorCode));
		}


		/// <summary>
		/// Adding a StatusName member without a matching case here makes that status print as bare
		/// digits.
		/// </summary>
		public static string GetErrorMessage(StatusName status)
		{
			// Each message starts with the decimal form of the hex code, so 0x0A reads 10 and 0x33
			// reads 51. Only ESME_ROK has no number.
			switch (status) {
				case StatusName.ESME_ROK:
					return "No error.";
				// Codes 1 to 8 read the same in hex and decimal, so their prefixes match the enum
				// literals.
				case StatusName.ESME_RINVMSGLEN:
					return "1: Message Length is invalid.";
				case StatusName.ESME_RINVCMDLEN:
					return "2: Command Length is invalid.";
				case StatusName.ESME_RINVCMDID:
					return "3: Invalid Command ID.";
				case StatusName.ESME_RINVBNDSTS:
					return "4: Incorrect BIND status for a given command.";
				case StatusName.ESME_RALYBND:
					return "5: ESME already in bound state.";
				case StatusName.ESME_RINVPRTFLG:
					return "6: Invalid Priority Flag.";
				case StatusName.ESME_RINVREGDLVFLG:
					return "7: Invalid Registered Delivery Flag.";
				case StatusName.ESME_RSYSERR:
					return "8: System error.";
				// 0x0A and 0x0B print as 10 and 11, and no case exists for 9.
				case StatusName.ESME_RINVSRCADR:
					return "10: Invalid Source Address.";
				case StatusName.ESME_RINVDSTADR:
					return "11: Invalid Destination Address.";
				case StatusName.ESME_RINVMSGID:
					return "12: Message ID is invalid.";
				case StatusName.ESME_RBINDFAIL:
					return "13: Bind Failed.";
				case StatusName.ESME_RINVPASWD:
					return "14: Invalid Password.";
				case StatusName.ESME_RINVSYSID:
					return "15: Invalid System ID.";
				case StatusName.ESME_RCANCELFAIL:
					return "17: Cancel SM Failed.";
				case StatusName.ESME_RREPLACEFAIL:
					return "19: Replace SM Failed.";
				case StatusName.ESME_RMSGQFUL:
					return "20: Message Queue Full.";
				case StatusName.ESME_RINVSERTYP:
					return "21: Invalid Service Type.";
				// 0x33 prints as 51 and 0x45 as 69; the hex-to-decimal shift is easy to miss when
				// adding cases.
				case StatusName.ESME_RINVNUMDESTS:
					return "51: Invalid number of destinations.";
				case StatusName.ESME_RINVDLNAME:
					return "52: Invalid Distribution List name.";
				case StatusName.ESME_RINVDESTFLAG:
					return "64: Destination flag is invalid (submit_multi).";
				case StatusName.ESME_RINVSUBREP:
					return
						"66: Submit w/replace functionality has been requested where it is either unsupported or inappropriate for the particular MC.";
				case StatusName.ESME_RINVESMCLASS:
					// This is the only message that carries a hint for the user beyond the status
					// description.
					return
						"67: Invalid esm_class field data. Hint: turn off the request delivery report feature.";
				case StatusName.ESME_RCNTSUBDL:
					return "68: Cannot Submit to Distribution List.";
				case StatusName.ESME_RSUBMITFAIL:
					return "69: submit_sm, data_sm or submit_multi failed.";
				case StatusName.ESME_RINVSRCTON:
					return "72: Invalid Source address TON.";
				case StatusName.ESME_RINVSRCNPI:
					return "73: Invalid Source address NPI.";
				case StatusName.ESME_RINVDSTTON:
					return "74: Invalid Destination address TON.";
				case StatusName.ESME_RINVDSTNPI:
					return "75: Invalid Destination address NPI.";
				case StatusName.ESME_RINVSYSTYP:
					return "83: Invalid system_type field.";
				case StatusName.ESME_RINVREPFLAG:
					return "84: Invalid replace_if_present flag.";
				case StatusName.ESME_RINVNUMMSGS:
					return "85: Invalid number of messages.";
				// 0x58 prints as 88, and the following 0x61 to 0x67 print as 97 to 103.
				case StatusName.ESME_RTHROTTLED:
					return "88: Throttling error (ESME has exceeded allowed message limits).";
				case StatusName.ESME_RINVSCHED:
					return "97: Invalid Scheduled Delivery Time.";
				case StatusName.ESME_RINVEXPIRY:
					return "98: Invalid Message Validity Period (Expiry time).";
				case StatusName.ESME_RINVDFTMSGID:
					return
						"99: Predefined Message ID is Invalid or specified predefined message was not found. ";
				// The three ESME receiver application codes, 0x64 to 0x66, print as 100 to 102.
				case StatusName.ESME_RX_T_APPN:
					return "100: ESME receiver Temporary APP Error Code.";
				case StatusName.ESME_RX_P_APPN:
					return "101: ESME receiver Permanent APP Error Code.";
				case StatusName.ESME_RX_R_APPN:
					return "102: ESME receiver Reject Message Error Code.";
				case StatusName.ESME_RQUERYFAIL:
					return "103: query_sm request failed.";
				// Codes 0xC0 to 0xC4 concern the optional TLV part of the body and print as 192 to
				// 196.
				case StatusName.ESME_RINVTLVSTREAM:
					return "192: Error in the optional part of the PDU Body.";
				case StatusName.ESME_RTLVNOTALLWD:
					return "193: TLV not allowed.";
				case StatusName.ESME_RINVTLVLEN:
					return "194: Invalid Parameter Length.";
				case StatusName.ESME_RMISSINGTLV:
					return "195: Expected TLV missing.";
				case StatusName.ESME_RINVTLVVAL:
					return "196: Invalid TLV Value.";
				// 0xFE and 0xFF print as 254 and 255. 0xFF is a named status, so it gets this text
				// rather than the default branch.
				case StatusName.ESME_RDELIVERYFAILURE:
					return "254: Transaction Delivery Failure.";
				case StatusName.ESME_RUNKNOWNERR:
					return "255: Unknown error.";
				// Codes from 0x100 onward print as 256 and up; 0x100 to 0x104 concern
				// service_type, operations and data coding.
				case StatusName.ESME_RSERTYPUNAUTH:
					return "256: ESME Not authorised to use specified service_type.";
				case StatusName.ESME_RPROHIBITED:
					return "257: ESME Prohibited from using specified operation.";
				case StatusName.ESME_RSERTYPUNAVAIL:
					return "258: Specified service_type is unavailable.";
				case StatusName.ESME_RSERTYPDENIED:
					return "259: Specified service_type is denied.";
				case StatusName.ESME_RINVDCS:
					return "260: Invalid Data Coding Scheme.";
				case StatusName.ESME_RINVSRCADDRSUBUNIT:
					return "261: Source Address Sub unit is Invalid.";
				case StatusName.ESME_RINVDSTADDRSUBUNIT:
					return "262: Destination Address Sub unit is Invalid.";
				// Broadcast codes 0x107 to 0x112 print as 263 to 274.
				case StatusName.ESME_RINVBCASTFREQINT:
					return "263: Broadcast Frequency Interval is invalid.";
				case StatusName.ESME_RINVBCASTALIAS_NAME:
					return "264: Broadcast Alias Name is invalid.";
				case StatusName.ESME_RINVBCASTAREAFMT:
					return "265: Broadcast Area Format is invalid.";
				case StatusName.ESME_RINVNUMBCAST_AREAS:
					return "266: Number of Broadcast Areas is invalid.";
				case StatusName.ESME_RINVBCASTCNTTYPE:
					return "267: Broadcast Content Type is invalid.";
				case StatusName.ESME_RINVBCASTMSGCLASS:
					return "268: Broadcast Message Class is invalid.";
				case StatusName.ESME_RBCASTFAIL:
					return "269: broadcast_sm operation failed.";
				case StatusName.ESME_RBCASTQUERYFAIL:
					return "270: query_broadcast_sm operation failed.";
				case StatusName.ESME_RBCASTCANCELFAIL:
					return "271: cancel_broadcast_sm operation failed.";
				case StatusName.ESME_RINVBCAST_REP:
					return "272: Number of Repeated Broadcasts is invalid.";
				case StatusName.ESME_RINVBCASTSRVGRP:
					return "273: Broadcast Service Group is invalid.";
				case StatusName.ESME_RINVBCASTCHANIND:
					return "274: Broadcast Channel Indicator is invalid.";
				// Unnamed codes land here and come back as bare decimal digits with no text; for
				// example, 0x12 returns 18.
				default:
					return ((uint) status).ToString();
			}
		}
	}
}
