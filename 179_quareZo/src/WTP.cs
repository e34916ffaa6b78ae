// ****************************************************************
// WTP.cs
// Wireless Transaction Protocol Module
// ****************************************************************

using System;
using System.Text;
using System.Collections;			//ArrayList
using System.Collections.Generic;	//List<T>
using CyneTra;

namespace quareZo
{
	/// <summary>
	/// Wireless Transaction Protocol layer between the WSP layer and the WDP transport.
	/// </summary>
	internal class WTP
	{
		private WDP			wdp;
		private OzLogger	fLogger;
		private MMSError	error;		//Reference to MMSError used by MMSSender

		public const int	CON_ON_more_tpi_elements = 1;
		public const int	CON_OFF_no_more_tpi_elements = 0;

		public const int	GTR_ON = 1;
		public const int	GTR_OFF = 0;
		public const int	TTR_ON = 1;
		public const int	TTR_OFF = 0;

		public const int	GTR_TTR_not_last_packet = 0;
		public const int	GTR_TTR_last_packet_of_message = 1;
		public const int	GTR_TTR_last_packet_of_group = 2;
		public const int	GTR_TTR_segmentation_not_supported = 3;

		//TPI Elements
		public const int	PSN_Default = 0;

		public const char	WTP_PDUTYPE_UNKNOWN		 = '\x0000';
		public const char	WTP_PDUTYPE_INVOKE		 = '\x0001';
		public const char	WTP_PDUTYPE_RESULT		 = '\x0002';
		public const char	WTP_PDUTYPE_ACK			 = '\x0003';
		public const char	WTP_PDUTYPE_ABORT		 = '\x0004';
		public const char	WTP_PDUTYPE_SEGMENTINVOKE = '\x0005';
		public const char	WTP_PDUTYPE_SEGMENTRESULT = '\x0006';

		public const char	WTP_PDUTYPE_NEGATIVEACK  = '\x0007';

		//RID - 0 - First Transmission (No retransmission)
		//RID - 1 - PDU Retransmission
		public const int	RESERVED_BIT = 0;
		public const int	RID_RETRANSMISSION_ON = 1;
		public const int	RID_RETRANSMISSION_OFF = 0;

		private Int16		TID = 0;			//"TID Counter". Same for both Invoke and Result PDUs.
		private const int	TID_NEW_ON = 1;
		private const int	TID_NEW_OFF = 0;

		//Transaction Class

		public const char TCL_CLASS0_unreliable_invoke_with_no_result		= '\x0000';
		public const char TCL_CLASS1_reliable_invoke_with_no_result			= '\x0001';
		public const char TCL_CLASS2_reliable_invoke_with_one_result		= '\x0002';
		public const int  INVOKE_VERSION0 = 0;
		
		//User Acknkowledge on/off
		public const int U_P_ON = 1;
		public const int U_P_OFF = 0;

		//Result
		public const int RES_null = 0;

		//TVE/Tok - means there is more messages in session (Not applicable to MMS)
		private const int TVE_TOK_Outstanding_transaction_OFF	= 0; 
		private const int TVE_TOK_Outstanding_transaction_ON	= 1;

		//Abort	
		private const int ABORTTYPE_PROVIDER = 0;
		private const int ABORTTYPE_USER = 1;

		private const int ABORTREASON_PROTOERR = 1;
		private const int ABORTREASON_INVALIDTID = 2;
		private const int ABORTREASON_NOTIMPLEMENTEDCL2 = 3;
		private const int ABORTREASON_NOTIMPLEMENTEDSAR = 4;
		private const int ABORTREASON_NOTIMPLEMENTEDUACK = 5;
		private const int ABORTREASON_WTPVERSIONZERO = 6;
		private const int ABORTREASON_CAPTEMPEXCEEDED = 7;
		private const int ABORTREASON_NORESPONSE = 8;
		private const int ABORTREASON_MESSAGETOOLARGE = 9;

		//TPI Elements
		public const int ELEMENT_PSN_TPI = 0x03;
		
		//This is used when sending request to Gateway.
		public const bool WAIT_NO = false;
		public const bool WAIT_YES = true;

		public const int SEND_RETRY_COUNT = 5; //Retry default 5 times to send before disconnecting.

		//Used when sending segments to the gateway.
		public const bool LAST_NO = false;	//We send is NOT the lasp part of a message
		public const bool LAST_YES = true;	//We send is the last part of the message

		/// <summary>
		/// Initiates the WTP module
		/// </summary>
		/// <param name="logger">OzLogger instance for Debug Logging</param>
		/// <param name="WAPGatewayIP">Wap Gateway Address</param>
		/// <param name="WAPGatewayPort">Wap Gateway Port</param>
		public WTP(OzLogger logger, string WAPGatewayIP, int WAPGatewayPort) 
		{ 
			// A port of 0 means none was given, so the standard WAP gateway port 9201
			// (connection-oriented WSP over WTP) is used instead.
			if (WAPGatewayPort == 0)
			{
				WAPGatewayPort = 9201;
			}

			error = new MMSError(logger);
			
			// init sets TID to -1, but that value is overwritten on the next lines, so the
			// starting counter always comes from the random draw.
			init(logger, WAPGatewayIP, WAPGatewayPort);

			Random r = new Random();

			// The counter starts at a random value from 0 to 99 so separate instances are unlikely
			// to reuse the same transaction identifiers. The first getTransactionIDNext call adds
			// 1 before use.
			TID = (Int16)r.Next(100);
		}

		/// <summary>
		/// Initiates the WTP module
		/// </summary>
		/// <param name="logger">Logging instance</param>
		/// <param name="WAPGatewayIP">IP of the WAP Gateway Server</param>
		/// <param name="WAPGatewayPort">Port of the WAP Gateway Server</param>
		private void init(OzLogger logger, string WAPGatewayIP, int WAPGatewayPort)
		{
			fLogger = logger;

			wdp = new WDP(fLogger, WAPGatewayIP, WAPGatewayPort);			
		
			//Transaction Identifier will startup from this with +1 and wrap from 255-> 0
			TID = -1;
		}

		/// <summary>
		/// Builds WTP PDU messages
		/// All the following must be formed by the WSP Layer.
		/// The WTP just inserts the headers and sends the request.
		/// </summary>
		/// <param name="con">CON (TPI Element)</param>
		/// <param name="gtr_ttr">GTR/TTR (TPI Element)</param>
		/// <param name="rid">RID</param>
		/// <param name="tid">TID</param>
		/// <param name="version">Version</param>
		/// <param name="tidnew">TIDNEW</param>
		/// <param name="u_p">U/P (User Acknowledge)</param>
		/// <param name="tcl">TCL</param>
		/// <returns>The Invoke PDU header</returns>
		private string PDU_Build_Invoke(int con, int gtr_ttr, int rid, int tid, int version, int tidnew, int u_p, int tcl)
		{
			//WTP Header
			//
			//Invoke PDU
			// 8	7			6		5		4		3		2		1		0
			// CON	PDUType				GTIR	TTR	 RID	Version	   TIDNEW
			// 0	0 0 0 1		0		0		0		0 0     0       0
			//	8 				7												0
			// TID (1st hextet)
			//	7		6	5   4		3		2		1	 0	
			// TID (2nd hextet)
			//		7					6		5		4		3		2	1	0
			// 			Version			TIDNEW   U/P    RES     RES		 TCL



			char firstByte = makeFirstByte(con, WTP_PDUTYPE_INVOKE, gtr_ttr, rid);	//Make CON,PDU,GTR/TTR,RID
			// TID is kept within 0..255 by getTransactionIDSupport, so this high octet is 0 in
			// practice. Each char carries one octet of the 16-bit TID, high octet first.
			char TIDHextet1 = (char)(tid >> 8);										//Leftmost sent first. Evaluated by gateway resulting in both making an 16 bit integer.
			char TIDHextet2 = (char)(tid & 0xFF);									//Rightmost sent first. Evaluated by gateway resulting in both making an 16 bit integer.
			// Example: version 0, TIDNEW 0, U/P 1 and class 2 give (1 << 4) + 2 = 0x12. tcl must
			// fit in the low 2 bits or it spills into the reserved bits.
			char InvTcl = (char)((version << 6) +	//On the leftmost
								(tidnew << 5) +		//On the 2nd place from left
								(u_p << 4) +		//On the 3rd place from left
								(RES_null << 3) +	//On the 4th place from left
								(RES_null << 2) +	//On the 5th place from left
								tcl);				//3 bits on the right

			// Each char stands for one octet, so the header is always 4 chars: first byte, TID
			// high, TID low, then the version/TCL octet.
			return firstByte.ToString() + TIDHextet1.ToString() + TIDHextet2.ToString() + InvTcl.ToString();
		}

		/// <summary>
		/// Builds a Result PDU header without further TPI elements.
		/// </summary>
		/// <param name="gtr_ttr">GTR/TTR (TPI Element)</param>
		/// <param name="rid">RID</param>
		/// <param name="tid">TID</param>
		/// <returns>The Result PDU header</returns>
		private string PDU_Build_Result(int gtr_ttr, int rid, int tid)
		{
			// CON is off here, so no TPI follows the 3-char header.
			return PDU_Build_Result(WTP.CON_OFF_no_more_tpi_elements, gtr_ttr, rid, tid);
		}

		/// <summary>
		/// Builds a Result PDU header.
		/// </summary>
		/// <param name="con">CON (TPI Element)</param>
		/// <param name="gtr_ttr">GTR/TTR (TPI Element)</param>
		/// <param name="rid">RID</param>
		/// <param name="tid">TID</param>
		/// <returns>The Result PDU header</returns>
		private string PDU_Build_Result(int con, int gtr_ttr, int rid, int tid)
		{
			//WTP Header
			//
			//Result PDU
			// 8	7		6		5		4 3		2		1		 0			//Bit
			// CON	0010	GTR		TTR 	RID		0		0		 0			//Data
			// 0	0010	0		0		0 0     0       0		 0			//Allowed Values (Binary)

			// 8 							1		0	
			//	TID (Hextet 1)
			// 7							1		0
			//	TID (Hextet 2)

			char firstByte = makeFirstByte(con, WTP_PDUTYPE_RESULT, gtr_ttr, rid);	//Make CON,PDU,GTR/TTR,RID
			char TIDHextet1 = (char)(tid >> 8);										//Leftmost sent first. Evaluated by gateway resulting in both making an 16 bit integer.
			char TIDHextet2 = (char)(tid & 0xFF);									//Rightmost sent first. Evaluated by gateway resulting in both making an 16 bit integer.

			// The Result header is 3 chars with no trailing octet, unlike Invoke.
			return firstByte.ToString() + TIDHextet1.ToString() + TIDHextet2.ToString();
		}

		/// <summary>
		/// Building the ACK reply to the gateway without further TPI elements.
		/// </summary>
		/// <param name="tve_tok">TVW/TOK</param>
		/// <param name="rid">RID</param>
		/// <param name="tid">TID</param>
		/// <returns>The ACK PDU</returns>
		private string PDU_Build_ACK(int tve_tok, int rid, int tid)
		{
			return PDU_Build_ACK(WTP.CON_OFF_no_more_tpi_elements, tve_tok, rid, tid);
		}

		/// <summary>
		/// Building the ACK reply to the gateway
		/// </summary>
		/// <param name="con">CON (TPI Element)</param>
		/// <param name="tve_tok">TVW/TOK</param>
		/// <param name="rid">RID</param>
		/// <param name="tid">TID</param>
		/// <returns>The ACK PDU</returns>
		private string PDU_Build_ACK(int con, int tve_tok, int rid, int tid)
		{
			//WTP Header
			//
			// 8	7		6		5		4 3		2		1		 0		//Bit
			// CON	0011	0		0		0 TVE	0		0		 RID	//Data
			// 0	0011	0		0		0 0     0       0		 0		//Allowed Values (Binary)

			// 8 							1		0	
			//	TID (Hextet 1)
			// 7							1		0
			//	TID (Hextet 2)

			char CONTVERID = (char)((con << 7) + (0x018) + (tve_tok << 2) + (rid));
			char TIDHextet1 = (char)(tid >> 8);		//Leftmost sent first. Evaluated by gateway resulting in both making an 16 bit integer.
			char TIDHextet2 = (char)(tid & 0xFF);	//Rightmost sent first. Evaluated by gateway resulting in both making an 16 bit integer.

			return CONTVERID.ToString() + TIDHextet1.ToString() + TIDHextet2.ToString();
		}

		private string PDU_Build_Abort(int abortType, int tid, int abortReason)
		{
			return PDU_Build_Abort(WTP.CON_OFF_no_more_tpi_elements, abortType, tid, abortReason);
		}

		private string PDU_Build_Abort(int con, int abortType, int tid, int abortReason)
		{
			//WTP Header
			//
			// 8	7		6		5		4 3		2		1		 0			//Bit
			// CON	0100	0		0		0 ABORTTYPE				//Data
			// 0	0100	0		0		0 0		0		0 0		 1			//Allowed Values (Binary)

			// 8 							1		0	
			//	TID (Hextet 1)
			// 7							1		0
			//	TID (Hextet 2)

			// Abort Reason		//Type
			// 8				//Unsigned Integer
			
			char CONABORTTYPE = (char)((con << 7) + (0x020) + (abortType));
			char TIDHextet1 = (char)(tid >> 8);
			char TIDHextet2 = (char)(tid & 0xFF);
			// Only values up to 255 fit in the one-octet reason field.
			char AbortReason = (char)(abortReason);	//8 Bit Abort Reason


			return CONABORTTYPE.ToString() + TIDHextet1.ToString() + TIDHextet2.ToString() + AbortReason.ToString();
		}

		private string PDU_Build_Segment_Invoke(int gtr_ttr, int rid, int tid, int partCount)
		{
			// Segmented Invoke shares the layout of Segmented Result; only the PDU type differs (5
			// against 6).
			return PDU_Build_Segment(CON_OFF_no_more_tpi_elements, WTP_PDUTYPE_SEGMENTINVOKE, gtr_ttr, rid, tid, partCount);
		}

		private string PDU_Build_Segment_Invoke(int con, int gtr_ttr, int rid, int tid, int partCount)
		{
			return PDU_Build_Segment(con, WTP_PDUTYPE_SEGMENTINVOKE, gtr_ttr, rid, tid, partCount);
		}

		private string PDU_Build_Segment_Result(int gtr_ttr, int rid, int tid, int partCount)
		{
			return PDU_Build_Segment(CON_OFF_no_more_tpi_elements, WTP_PDUTYPE_SEGMENTRESULT, gtr_ttr, rid, tid, partCount);
		}

		private string PDU_Build_Segment_Result(int con, int gtr_ttr, int rid, int tid, int partCount)
		{
			return PDU_Build_Segment(con, WTP_PDUTYPE_SEGMENTRESULT, gtr_ttr, rid, tid, partCount);
		}


		private string PDU_Build_Segment(int con, int pduType, int gtr_ttr, int rid, int tid, int partCount)
		{
			//WTP Header
			//
			// 8	7		6		5		4 3						2			1			 0			//Bit
			// CON	PDU TYPE				0						GTR			TTR			 RID		//Data
			// 0	0101|0110				0						0			0			 0			//Allowed Values (Binary)

			// 8 							1		0	
			//	TID (Hextet 1)
			// 7							1		0
			//	TID (Hextet 2)

			// PDU Count 				//Type
			// x				 		//Unsigned Integer
			char firstByte = makeFirstByte(con, (char)pduType, gtr_ttr, rid);

			char TIDHextet1 = (char)(tid >> 8);
			char TIDHextet2 = (char)(tid & 0xFF);
			// The position becomes the one-octet packet sequence number, so more than 256 segments
			// (over about 358 KB at 1400 chars each) cannot be numbered distinctly.
			char segPartCount = (char)partCount;	//Postion in our list.
	
			return firstByte.ToString() + TIDHextet1.ToString() + TIDHextet2.ToString() + segPartCount.ToString();
		}

		private string PDU_Build_NACK(int rid, int tid, int[] missingPacketList)
		{
			// This overload sets CON off, as no TPI is appended to the NACK.
			return PDU_Build_NACK(CON_OFF_no_more_tpi_elements, rid, tid, missingPacketList);
		}

		private string PDU_Build_NACK(int con, int rid, int tid, int[] missingPacketList)
		{
			//WTP Header
			//
			// 8	7		6		5		4 3						2			1			 0			//Bit
			// CON	    0111			--------						0			0			 RID		//Data
			// 0	0111			        00000000						0			0			 0			//Allowed Values (Binary)

			// 8 							1		0	
			//	TID (Hextet 1)
			// 7							1		0
			//	TID (Hextet 2)

			// 8 							1		0	
			//	Missing Packets Count (Hextet 1)
			// 7							1		0
			//	X (list) Missing Packets (Hextet 2)

			string wtpPDU = "";
			// 0x38 is PDU type 7 (NACK) shifted left 3. Example: CON 1, RID 1 gives 0xB9.
			char CONRID = (char)((con << 7) + (0x38) + (rid));
			char TIDHextet1 = (char)(tid >> 8);
			char TIDHextet2 = (char)(tid & 0xFF);
			// The count is a single octet, so the list must hold at most 255 entries. An empty
			// array yields a count of 0 and no list.
			char missingPacketCount = (char)(missingPacketList.Length);

			wtpPDU = CONRID.ToString() + TIDHextet1.ToString() + TIDHextet2.ToString() + missingPacketCount.ToString();

			// Each missing sequence number is sent as one octet, in the order given.
			for (int i = 0; i < missingPacketList.Length; i++)
				wtpPDU += ((char)missingPacketList[i]).ToString();

			return wtpPDU;
		}

		/// <summary>
		/// Builds the Packet Sequence Number TPI appended to an ACK.
		/// </summary>
		/// <param name="con">CON (TPI Element)</param>
		/// <param name="sequenceNumber">Packet Sequence Number</param>
		/// <returns>The PSN TPI</returns>
		private string TPI_Build_PSN(int con, char sequenceNumber)
		{
			//TPI Header
			//
			// 8	7 6 5 4		3		2 1 0		//Bit
			// CON	TPI ID		0		Length		//Data
			//
			// 8
			//	Packet Sequence Number

			int length = 1;
			// PSN TPI identifier 3 shifted left 3 plus length 1 gives 0x19 when CON is 0. The
			// length field is 2 bits, so the one-octet sequence number is the only payload.
			char CONTPILEN = (char)((con << 7) + (ELEMENT_PSN_TPI << 3) + (0 << 2) + length);

			return CONTPILEN.ToString() + sequenceNumber.ToString();
		}


		/// <summary>
		/// Parsing the Result data from the Gateway and separating it into its parts.
		/// </summary>
		/// <param name="pdu">PDU result message to separate into its parts.</param>
		/// <param name="con">CON element</param>
		/// <param name="pduType">WTP PDU Type Element</param>
		/// <param name="gtr_ttr">GTR and TTR Elements</param>
		/// <param name="rid">RID Element</param>
		/// <param name="tid">TID element</param>
		/// <param name="wspPDU">WSP PDU PayLoad of the TPI PDU</param>
		/// <returns>True if there is enough data in the PDU, False if not.</returns>
		private bool PDU_Parse_Result(string pdu, out int con, out int pduType, out int gtr_ttr, out int rid, out int tid, out string wspPDU)
		{
			// 8	7		6		5		4 3		2	1	 0		//Bit Position
			// CON	PDUType			GIR	TTR		RID			//Data
			if (pdu.Length >= 3)	//The bare minimum
			{
				char ConTypeGtrTtrRid	= pdu[0];
				con		= (ConTypeGtrTtrRid >> 7);				//Left char means less shifts
				// Mask 0x78 keeps bits 3..6, the 4-bit PDU type. Example: first byte 0x32 gives
				// type 6 (Segmented Result), GTR/TTR 1 and RID 0.
				pduType	= (ConTypeGtrTtrRid & 0x78) >> 3;		//Keep the 4 bit for type, 3 shifts right.
				gtr_ttr	= (ConTypeGtrTtrRid & 0x06) >> 1;		//Keep the 2 bits for gtr,ttr and 1 shifts right.
				rid		= (ConTypeGtrTtrRid & 0x01);			//Keep the 1 bit for rid.
				
				char tidFirst	= pdu[1];
				char tidLast	= pdu[2];
				// The received TID is rebuilt as a 16-bit value. The gateway's TID can carry the
				// top bit, so it may exceed 32767.
				tid = (tidFirst << 8) + tidLast;			//Combine them.

				// The payload after the TID may be empty, for example for an ACK or an abbreviated
				// Result.
				if (pdu.Length > 3)
					wspPDU	= pdu.Substring(3, pdu.Length - 3);	//to cut away the CON, TYPE, RID, TTR, GTR, TID.
				else
					wspPDU	= "";
				return true;
			}
			else
			{
				con = 0;
				pduType = 0;
				rid = 0;
				tid = 0;
				gtr_ttr = 0;
				wspPDU = "";
				return false;
			}
		}

		/// <summary>
		/// Advances the counter and reports through TID_New whether it wrapped, for the first
		/// Invoke of a new transaction.
		/// </summary>
		private int getTransactionIDNext(out int TID_New)
		{
			return getTransactionIDSupport(true, out TID_New);
		}

		/// <summary>
		/// Reads the counter without advancing it. It is used for segments after the first, and for
		/// ACK, NACK and retransmissions, so that all of them share the Invoke's TID.
		/// </summary>
		private int getTransactionIDCurrent()
		{
			int dummy;
			return getTransactionIDSupport(false, out dummy);
		}

		/// <summary>
		/// The counter is an Int16 but is kept to one octet. Example: 255 incremented gives 256,
		/// which is reset to 0 with TIDNEW set to 1.
		/// </summary>
		private int getTransactionIDSupport(bool increment, out int TID_New)
		{			
			//If we need a new TID_Counter, we increment the counter.
			if(increment)
				TID++;

			//The TID counter is kept within 0 - 255.
			//If it exceeds that, TID is set to 0 and TIDNEW is set to 1,
			//so the Gateway knows that we have cycled from 255 -> 0.
			if(TID > byte.MaxValue)			
			{
				//Set TID to 0.
				TID = 0;
				TID_New = TID_NEW_ON;
			}
			else
			{
				TID_New = TID_NEW_OFF;
			}
			
			// The high octet is fixed at 0 because TID never exceeds 255 after the wrap above.
			int	tidHextet1				= 0;							//Always 0 as this is a 8 bit number. If we exceed we are setting TID to 0 before PDU is build. (Above).
			char	tidHextet0				= (char)TID;

			return ((tidHextet1 << 8) + tidHextet0);
		}

		/// <summary>
		/// Sends the PDU to the gateway in segment groups and collects the response.
		/// </summary>
		/// <param name="pdu">WSP PDU to send</param>
		/// <param name="wtpResp">The joined response payload</param>
		/// <param name="errorMessage">Error description, empty on success</param>
		/// <returns>True on success</returns>
		public bool postData(string pdu, out string wtpResp, out string errorMessage)
		{
			// errorMessage is reassigned by each group send and again by processResponse, so only
			// the response stage's message survives.
			errorMessage = "";

			// Example: 5000 chars give 4 segments of 1400, 1400, 1400 and 800. With 3 per group
			// that is 2 groups, the second holding just the 800-char segment.
			int segmentSize = 1400;
			int groupSize = 3;
			ArrayList pduSegments = segmentData(pdu, segmentSize);

			// Empty input gives 0 segments and 0 groups, so nothing is sent and processResponse
			// reports that no response arrived.
			int totalGroupCount = (int)Math.Ceiling(pduSegments.Count / (double)groupSize);

			int groupIndex;
			bool success = true;
			string resp = "";


			// The loop stops at the first group that fails. resp keeps the last group's reply, and
			// that reply is what processResponse starts from.
			for (groupIndex = 0; (groupIndex < totalGroupCount) & success; groupIndex++)
			{
				ArrayList group = getGroup(pduSegments, groupSize, groupIndex);
				// Only the final group's last segment is flagged as the last packet of the
				// message. Earlier groups end with last-packet-of-group.
				bool lastGroup = groupIndex == totalGroupCount - 1;
				success = sendSegmentGroup(group, lastGroup, ref resp, out errorMessage);
			}

			wtpResp = processResponse(resp, out errorMessage);

			if (errorMessage.Length > 0)
				success = false;

			return success;
		}

		/// <summary>
		/// Determine the missing parts in our previous list. Return the missing
		/// segment positions in an List<int> serving as an index for our list.
		/// </summary>
		/// <param name="segments">The Hashtable of out splitted parts.</param>
		/// <param name="max">How far have we gotten in numbers?</param>
		/// <returns>The missing positions</returns>
		private List<int> missing (Hashtable segments, int max)
		{
			List<int> missing = new List<int>();
			for (int i = 0; i <= max; i++)
			{
				if (!segments.ContainsKey(i))
				{
					missing.Add(i);
				}
			}
			return missing;
		}

		/// <summary>
		/// Reassembles the gateway's reply from Result or Segmented Result PDUs keyed by packet
		/// sequence number. A plain Result counts as part 0. Segmented Results carry their number
		/// as the first payload char.
		/// </summary>
		private string processResponse(string wtpRespPDU, out string errorMessage)
		{
			errorMessage = "";

			string allSegmentsJoined = "";

			if (wtpRespPDU.Length > 0)
			{
				//Setup the containers for temporary storage.
				int tmp_con, tmp_pduType, tmp_gtr_ttr, tmp_rid, tmp_tid;
				Hashtable wspSegments = new Hashtable();
				// Tracks the highest sequence number seen. Completeness is judged against
				// 0..highest, so trailing segments that never arrived cannot be detected.
				int highestPartNumber = 0;

				bool gotAllSegments = false;

				bool got_GTR = false;

				// The loop runs until all parts are present and the last-of-message flag has been
				// seen, an error is set, or no further PDU arrives.
				while (
						!(gotAllSegments & got_GTR) &
						errorMessage.Length == 0 &
						wtpRespPDU.Length > 0
					)
				{
					//Get all the required segments in the array. Failing if wrong TID, wrong length or whatever...
					if (PDU_Parse_Result(wtpRespPDU, out tmp_con, out tmp_pduType, out tmp_gtr_ttr, out tmp_rid, out tmp_tid, out allSegmentsJoined))
					{

						//Check for Transaction ID
						if (tmp_tid != getTransactionIDCurrent())
						{
							int currentPartNumber = 0;
							//Save the next segement/Result.
							if (tmp_pduType == WTP_PDUTYPE_SEGMENTRESULT)
							{
								// Removes the one-char packet sequence number from the front of
								// the payload before storing it.
								currentPartNumber = CyneTra.CyneTraStrings.ChopChar(ref allSegmentsJoined);
								// A repeated segment keeps the first copy received; later
								// duplicates are dropped.
								if (!wspSegments.ContainsKey(currentPartNumber))
									wspSegments.Add(currentPartNumber, allSegmentsJoined);

								if (currentPartNumber > highestPartNumber)
								{
									highestPartNumber = currentPartNumber;
									// A higher number than any seen before may leave gaps, so
									// completeness has to be rechecked.
									gotAllSegments = false;	//Missing segment as missing part
								}
							}
							else
							{
								if (tmp_pduType == WTP_PDUTYPE_RESULT)
								{
									//First Result (All the data is in it).
									currentPartNumber = 0;
									if (!wspSegments.ContainsKey(currentPartNumber))
										wspSegments.Add(currentPartNumber, allSegmentsJoined);
								}
							}

							//The received PDU has been processed.
							wtpRespPDU = "";

							//Determine if we have the last part of the message
							if (tmp_gtr_ttr == GTR_TTR_last_packet_of_message)
							{
								got_GTR = true;
							}

							// The gateway expects an ACK or a NACK only at a group boundary or at
							// the end of the message, so gaps are checked only there.
							if ((tmp_gtr_ttr == GTR_TTR_last_packet_of_group) |
								(tmp_gtr_ttr == GTR_TTR_last_packet_of_message))
							{
								//Determine the missing parts in our list
								List<int> lstMissing = missing(wspSegments, highestPartNumber);
								if (lstMissing.Count > 0)
								{
									int[] retransmitList = new int[lstMissing.Count];
									for (int i = 0; i < lstMissing.Count; i++)
									{
										retransmitList[i] = lstMissing[i];
									}
									// Up to 3 NACKs are attempted while nothing arrives. After the
									// first, the NACK is flagged as a retransmission.
									int retry = 3;
									int retransmit = 0;

									wtpRespPDU = "";
									while (wtpRespPDU == "" && retry > 0 &&
										Nack(retransmitList, retransmit, WAIT_NO, out errorMessage))
									{
										retry--;
										wdp.receive(out wtpRespPDU, out errorMessage);
										retransmit = 1;
									}

									// Once the retries are used up, a NACK with an empty list is
									// sent and one more receive is attempted.
									if (retry == 0 && wtpRespPDU == "")
									{
										Nack(new int[0], retransmit, WAIT_NO, out errorMessage);
										wdp.receive(out wtpRespPDU, out errorMessage);
									}

								}
								else // no missing
								{
									// All parts up to the highest number are present, so the
									// highest sequence number is acknowledged through the PSN TPI.
									int retransmit = 3;

									//All parts of are here. Sending Acknowledge to Gateway.
									gotAllSegments = true;

									wtpRespPDU = "";
									int retry = 0;
									// After the last-of-message PDU, only the ACK is sent and no
									// further receive is made, which ends the loop.
									if (wtpRespPDU == "" && ack((char)highestPartNumber, out errorMessage, retry) && !got_GTR)
									{
										if (retransmit-- > 0)
										{
											wdp.receive(out wtpRespPDU, out errorMessage);
											retry = 1;
										}
									}
								}
							}
						}
						else
						{
							// A PDU with a mismatched TID is discarded and reported. The loop then
							// waits for the next PDU.
							error.Report(4353, "TID", tmp_tid.ToString());
							wtpRespPDU = "";
						}
					}
					else
					{
						// Setting errorMessage ends the loop and skips the join.
						errorMessage = "Cannot parse WTP PDU received from WAP gateway. Data seems to be invalid: " + CyneTra.CyneTraStrings.ToHexString(wtpRespPDU);
					}

					//Wait for the next PDU from the gateway.
					if ((wtpRespPDU == "") && !(gotAllSegments & got_GTR) && (errorMessage.Length == 0))
					{
						// A receive is tried at most 4 times. If all fail, wtpRespPDU stays empty
						// and the loop ends.
						int retry = 3;
						do
						{
							if (wdp.receive(out wtpRespPDU, out errorMessage))
								break;
						} while (retry-- > 0);
					}
				}

				//If we got all segments that needs joining in the right order, do it.
				allSegmentsJoined = "";
				// Parts are joined in sequence order. A gap sets an error naming the missing part,
				// though the parts that were found are still joined.
				if (gotAllSegments & got_GTR & (errorMessage.Length == 0))
				{
					for (int i = 0; i <= highestPartNumber; i++)
					{
						if (wspSegments.ContainsKey(i))
						{
							allSegmentsJoined = allSegmentsJoined + (string)wspSegments[i];
						}
						else
						{
							errorMessage = "Not all parts of the message are available. Part " + i + ". Is missing.";
						}
					}
				}
			}
			else
			{
				errorMessage = "No response is received from the WAP gateway. Initial response message has not arrived.";
			}


			return allSegmentsJoined;	//Part1 + Part2 ...
		}

		public bool ack(out string errorMessage)
		{
			// A bare ACK with no TPI, using the current TID and no retransmission flag.
			string wtpPDU = PDU_Build_ACK(CON_OFF_no_more_tpi_elements, TVE_TOK_Outstanding_transaction_OFF, RID_RETRANSMISSION_OFF, getTransactionIDCurrent());
			return wdp.sendOnly(wtpPDU, out errorMessage);
		}

		public bool ack(char PacketSequenceNumber, out string errorMessage)
		{
			return ack(PacketSequenceNumber, out errorMessage, RID_RETRANSMISSION_OFF);
		}

		/// <summary>
		/// The ACK sets CON on because the PSN TPI follows it. The TPI itself has CON off as the
		/// last element.
		/// </summary>
		public bool ack(char PacketSequenceNumber, out string errorMessage, int retransmission)
		{
			StringBuilder wtpAck = new StringBuilder("");
			string wtpPDU = PDU_Build_ACK(CON_ON_more_tpi_elements, TVE_TOK_Outstanding_transaction_OFF, retransmission, getTransactionIDCurrent());
			wtpAck.Append(wtpPDU);

			string wtpTPI = TPI_Build_PSN(CON_OFF_no_more_tpi_elements, PacketSequenceNumber);
			wtpAck.Append(wtpTPI);

			return wdp.sendOnly(wtpAck.ToString(), out errorMessage);
		}

		//
		//The NACK message requestes retransmission of (a part of) a previously sent resultPDU
		// The PDU consists of:
		// - CON: Continuation flag
		// - Type: PDU Type
		// - RID: Re-transmission Indicator
		// - TID: Transaction Identifier
		// - Length: Length of the following Packet Sequence Number list
		// - (List of 8-bit unsigned integers): Packet Sequence Numbers
		//
		//RID Allowed Valus - Retransmission Indicator
		// 0: this is the 1. transmission
		// 1: this PDU is a retransmissio
		//
		//Length
		// Number of octests in the following Packet Sequence Number list.
		//
		public bool Nack(int[] packetSequenceNumbers, int retransmission, 
			bool waitForAnswer, out string errorMessage)
		{
			// The CON-off overload is used. packetSequenceNumbers must hold values below 256, and
			// at most 255 of them.
			string wtpNack = PDU_Build_NACK(retransmission, getTransactionIDCurrent(), packetSequenceNumbers);
			string resp;
			return wdp.send(wtpNack, waitForAnswer, out resp, out errorMessage);
		}




		/// <summary>
		/// Sends one segment to the gateway.
		/// </summary>
		/// <param name="segment">The segment to send</param>
		/// <param name="waitForResult">Wait for the gateway's answer</param>
		/// <param name="gtr_ttr">GTR/TTR flags</param>
		/// <param name="isRetransmission">RID</param>
		/// <param name="resp">Out here the gateway response</param>
		/// <param name="errorMessage">Error description</param>
		/// <returns>True if sent</returns>
		private bool sendSegment(pduSegment segment, bool waitForResult, int gtr_ttr , int isRetransmission, out string resp, out string errorMessage)
		{
			string pdu;
			int tid_new;
			int tid;

			// Position 0 opens the transaction with a class 2 Invoke, with user acknowledgement
			// on. All later positions go out as Segmented Invoke under the same TID.
			if (segment.position == 0)
			{
				//The first segment of the message to send requires a TID to send.
				if (isRetransmission == 0)
					tid = getTransactionIDNext(out tid_new);	//Up the TID and request a TIDNEW-DEFVALUE to send : 0.
				else
				{
					tid = getTransactionIDCurrent();			//Just tell us what the current TID is for retransmission.
					tid_new = 0;								//No new depending request.
				}

				pdu = PDU_Build_Invoke(CON_OFF_no_more_tpi_elements, 
					gtr_ttr, isRetransmission, tid, INVOKE_VERSION0, tid_new, U_P_ON, TCL_CLASS2_reliable_invoke_with_one_result) + 
					segment.data;

				return wdp.send(pdu, waitForResult, out resp, out errorMessage);
			}
			else
			{
				tid = getTransactionIDCurrent();				//Not to change TID while sending a file spanning more than 5k.

				pdu = PDU_Build_Segment_Invoke(CON_OFF_no_more_tpi_elements, 
					gtr_ttr, isRetransmission, tid, segment.position) + 
					segment.data;

				return wdp.send(pdu, waitForResult, out resp, out errorMessage);
			}
		}

		private bool sendSegmentGroup(ArrayList groupSegments, bool isLastGroup, ref string resp, out string errorMessage)
		{
			pduSegment segment;

			//Send items, except for last element.
			for (int i = 0; i < groupSegments.Count - 1; i++)
			{
				segment = (pduSegment)groupSegments[i];
				if (!sendSegment(segment, WAIT_NO, GTR_TTR_not_last_packet, RID_RETRANSMISSION_OFF, out resp, out errorMessage))
				{
					return false;
				}
			}

			//Send last element and wait for result.
			segment = (pduSegment)groupSegments[groupSegments.Count - 1];
			int gtr_ttr;
			if (isLastGroup)
			{
				gtr_ttr = GTR_TTR_last_packet_of_message;
			}
			else
			{
				gtr_ttr = GTR_TTR_last_packet_of_group;
			}

			// Only the group's last segment waits for the gateway, which answers once per group.
			if (!sendSegment(segment, WAIT_YES, gtr_ttr, RID_RETRANSMISSION_OFF, out resp, out errorMessage))
			{
				return false;
			}

			int retryCount = 0;
			// On silence the last segment is resent with RID set, up to SEND_RETRY_COUNT (5) more
			// times.
			while ((resp == "") && retryCount++ < SEND_RETRY_COUNT)
			{
				if (!sendSegment(segment, WAIT_YES, gtr_ttr, RID_RETRANSMISSION_ON, out resp, out errorMessage))
				{
					return false;
				}
			}

			while (true)
			{
				if (resp == "")
				{
					return false;
				}

				// A Result means the gateway has answered the whole message, and an ACK confirms
				// the group, so either ends the group successfully.
				if (isResultPDU(resp))
				{
					return true;
				}

				if (isAckPDU(resp))
				{
					return true;
				}

				//Else, we must assume retransmission.
				int retryTid;
				int[] retransmissionList;
				// A reply that is neither Result, ACK nor a well-formed NACK ends the loop, and
				// the group is reported as sent with no error.
				if (!isRetransmitPDU(resp, out retryTid, out retransmissionList))
				{
					break;
				}

				//Retransmit asked segments.
				int TID_Current = getTransactionIDCurrent();

				// Responses carry the TID with the top bit set; subtracting 32768 strips it.
				retryTid = retryTid - 32768;

				//We must retransmit the requested segments.
				int segmentPosition;
				// The list is sorted, so every requested segment except the highest is resent
				// without waiting. The highest is sent below with a wait.
				for (int i = 0; i < retransmissionList.Length - 1; i++)
				{
					segmentPosition = retransmissionList[i];
					segment = getSegment(groupSegments, segmentPosition);

					if (!sendSegment(segment, WAIT_NO, GTR_TTR_not_last_packet, RID_RETRANSMISSION_ON, out resp, out errorMessage))
					{
						return false;
					}
				}

				//Send last element and wait for result.
				segmentPosition = retransmissionList[retransmissionList.Length - 1];
				segment = getSegment(groupSegments, segmentPosition);
				// The last-of-group or last-of-message flag is set again only when the highest
				// requested segment is the group's real last segment.
				if (segment.position == ((pduSegment)groupSegments[groupSegments.Count - 1]).position)
				{
					if (isLastGroup)
					{
						gtr_ttr = GTR_TTR_last_packet_of_message;
					}
					else
					{
						gtr_ttr = GTR_TTR_last_packet_of_group;
					}
				}
				else
				{
					gtr_ttr = GTR_TTR_not_last_packet;
				}

				if (!sendSegment(segment, WAIT_YES, gtr_ttr, RID_RETRANSMISSION_ON, out resp, out errorMessage))
				{
					return false;
				}

				retryCount = 0;
				// Resends of the retransmitted last segment are retried on silence, with the same
				// limit of 5.
				while ((resp == "") && retryCount++ < SEND_RETRY_COUNT)
				{
					if (!sendSegment(segment, WAIT_YES, gtr_ttr, RID_RETRANSMISSION_ON, out resp, out errorMessage))
					{
						return false;
					}
				}
			}
			errorMessage = "";
			return true;
		}


		#region Support Functions

		/// <summary>
		/// Layout is CON in bit 7, PDU type in bits 3..6, GTR/TTR in bits 1..2 and RID in bit 0.
		/// Example: Invoke (1) with last-of-message (1) gives 0x0A.
		/// </summary>
		public char makeFirstByte(int con, char pduType, int gtr_ttr, int rid)
		{
			return (char)(
				(con << 7) + (pduType << 3) 
				+ (gtr_ttr << 1) //gtr,ttr (2 bit)
				+ (rid)
				);
		}

		/// <summary>
		/// Same packing as above, with GTR and TTR passed as separate bits.
		/// </summary>
		public char makeFirstByte(int con, char pduType, int gtr, int ttr, int rid)
		{
			return (char)(
				(con << 7) + (pduType << 3) 
				+ (gtr<< 2) //gtr,ttr (2 bit)
				+ (ttr << 1) //gtr,ttr (2 bit)
				+ (rid)
				);
		}

		#endregion

		#region Segment processing

		/// <summary>
		/// Finds the segment at the given position in the group, or the first segment if not found.
		/// </summary>
		/// <param name="groupSegments">The segments of the group</param>
		/// <param name="segmentPosition">The position to look for</param>
		/// <returns>The segment</returns>
		private pduSegment getSegment(ArrayList groupSegments, int segmentPosition)
		{
			for (int i = 0; i < groupSegments.Count; i++)
			{
				if (((pduSegment)groupSegments[i]).position == segmentPosition)
				{
					return (pduSegment)groupSegments[i];
				}
			}

			// An unknown position falls back to the group's first segment, so the result is never
			// null even for an out-of-group request.
			return (pduSegment)groupSegments[0];
		}

		/// <summary>
		/// Returns the segments belonging to the group at the given index.
		/// </summary>
		/// <param name="segments">All segments</param>
		/// <param name="groupSize">Number of segments per group</param>
		/// <param name="groupPos">Index of the group</param>
		/// <returns>The segments of the group</returns>
		private ArrayList getGroup(ArrayList segments, int groupSize, int groupPos)
		{
			// Example: 4 segments, group size 3, group 1 gives start 3 and end 6, clipped to 4, so
			// the group holds only segment 3.
			int startPos = groupPos * groupSize;
			int z = startPos + groupSize;

			if (z > segments.Count)
				z = segments.Count;

			ArrayList group = new ArrayList();

			for (int p = startPos; p < z; p++)
			{
				group.Add(segments[p]);
			}

			return group;
		}

		/// <summary>
		/// Cuts up data by character amounts.
		/// </summary>
		/// <param name="data">The raw data, to cut up.</param>
		/// <param name="segmentSize">Number of characters per segment.</param>
		/// <returns>Cut data.</returns>
		private ArrayList segmentData(string data, int segmentSize)
		{
			ArrayList segments = new ArrayList();

			//Get total count of segments.
			int totalSegmentCount = (int)Math.Ceiling(data.Length / (double)segmentSize);

			//Save segments as values in an arraylist.
			for (int i = 0; i < totalSegmentCount; i++)
			{
				int startPos = i * segmentSize;
				int length = segmentSize;
				// Only the final segment may be shorter than segmentSize.
				if (startPos + segmentSize > data.Length)
				{
					length = data.Length - startPos;
				}

				string segment = data.Substring(startPos, length);
				pduSegment ns;
				// Positions run from 0 across the whole message, not per group, and become the
				// packet sequence numbers on the wire.
				ns.position = i;
				ns.data = segment;

				segments.Add(ns);
			}

			return segments;
		}

		/// <summary>
		/// Checks whether the response is a Negative Acknowledgement and reads the requested packets.
		/// </summary>
		/// <param name="resp">The gateway response</param>
		/// <param name="tid">TID of the response</param>
		/// <param name="retransmissionList">Sorted packet sequence numbers to retransmit</param>
		/// <returns>True if it is a Negative Acknowledgement</returns>
		private bool isRetransmitPDU(string resp, out int tid, out int[] retransmissionList)
		{
			int	con, 
				pdutype, 
				gr_ttr, 
				rid;
			string wspPDU;

			if (PDU_Parse_Result(resp, out con, out pdutype, out gr_ttr, out rid, out tid, out wspPDU))
			{
				//WTP_PDUTYPE_NEGATIVEACK = 7
				//The packet count and the packet list must be present in full.
				if (pdutype == WTP_PDUTYPE_NEGATIVEACK &&
					resp.Length > 3 &&
					resp[3] > 0 &&
					resp.Length >= 4 + resp[3])
				{
					ArrayList retransmissionTmp = new ArrayList();
					char segmentCount = resp[3];
					for (int i = 0; i < segmentCount; i++)
					{
						retransmissionTmp.Add(resp[i + 4]);
					}
					
					// Sorting puts the highest requested number last, which sendSegmentGroup
					// relies on to send that one with a wait.
					retransmissionTmp.Sort();

					retransmissionList = new int[retransmissionTmp.Count];
					for (int i = 0; i < retransmissionTmp.Count; i++)
					{
						retransmissionList[i] = (char)retransmissionTmp[i];
					}
				
					return true;
				}
				else
				{
					retransmissionList = new int[0];
					return false;
				}
			}
			else
			{
				retransmissionList = new int[0];
				return false;
			}
		}

		/// <summary>
		/// Checks whether the response is an ACK PDU.
		/// </summary>
		/// <param name="resp">The gateway response</param>
		/// <returns>True if it is an ACK</returns>
		private bool isAckPDU(string resp)
		{
			return getPDUType(resp) == WTP_PDUTYPE_ACK ;
		}

		/// <summary>
		/// Checks whether the response is a Result PDU.
		/// </summary>
		/// <param name="resp">The gateway response</param>
		/// <returns>True if it is a Result</returns>
		private bool isResultPDU(string resp)
		{
			return getPDUType(resp) == WTP_PDUTYPE_RESULT ;
		}

		/// <summary>
		/// Returns the PDU type of the response, or 0 if it cannot be parsed.
		/// </summary>
		/// <param name="resp">The gateway response</param>
		/// <returns>The PDU type</returns>
		private int getPDUType(string resp)
		{
			int	con, 
				pdutype, 
				gr_ttr, 
				rid, 
				tid;
			string segment;

			if (PDU_Parse_Result(resp, out con, out pdutype, out gr_ttr, out rid, out tid, out segment))
			{
				return pdutype;
			}
			else
			{
				// 0 is also the Unknown type, so an unparsable reply matches neither ACK nor
				// Result.
				return 0;
			}
		}

		#endregion

		#region Structures

		/// <summary>
		/// Used internally in methods splitting the Message into segments.
		/// </summary>
		private struct pduSegment
		{
			public string data;		//part of
			/// <summary>
			/// Sequence number of the segment within the whole message, counted from 0.
			/// </summary>
			public int position;
		}

		#endregion
	}

	#region Delegates

	public delegate void onNewGatewayType(string gatewayIP);

	#endregion

}
