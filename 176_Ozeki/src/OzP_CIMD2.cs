/*
 * Speaks the CIMD2 SMS protocol over a text connection. It acts as a client when the configuration
 * is a client configuration and as a server otherwise. As a client it logs in under a 20-second
 * timeout, submits SMS as submit operations, and turns the answers into submit success or failure
 * events for the layer above. As a server it checks peer logins, accepts submits, and pushes
 * deliveries and status reports. Incoming text is split on tabs, parsed by operation code into
 * typed PDU objects, and routed to the login handler while connecting or to the result and
 * operation handlers afterwards. Every operation sent is kept under its transaction number until a
 * matching response removes it, and PerformConnect must run first because it creates the lock and
 * table those steps use.
 */
using System;
using Ozeki.Common;
using Ozeki.Ext.Sms;
using System.Collections.Generic;


namespace Ozeki
{
/// <summary>
/// Protocol handler for CIMD2
/// </summary>
public class OzP_CIMD2 : OzP_NetworkServiceWithKeepalive
	{

		#region CONSTANT & FIELDS
		/// <summary>
		/// Last reference second handed out by getSubmitReferenceSCTS, in Unix seconds.
		/// ConnectAsServer seeds it with the connect time, so every later reference is strictly
		/// later than the previous one.
		/// </summary>
		private long lastSCTS = 0;
		/// <summary>
		/// True from the moment the login timeout is scheduled until a login answer arrives or the
		/// timeout fires. handleLoginTimeout disconnects only while it is still true.
		/// </summary>
		private bool loginInProgress = false;
		/// <summary>
		/// Server-side gate on incoming operations. It is set by a successful incoming login and
		/// cleared by logout, a failed login or a new connect. Until it is set,
		/// handleIncomingOperation answers anything but login, logout and keepalive with an error.
		/// </summary>
		private bool peerLoggedIn = false;
		/// <summary>
		/// Next transaction number to hand out. getNextEmptyTRN keeps client numbers odd and server
		/// numbers even, and wraps after 255.
		/// </summary>
		private int trnCounter = 0;
		/// <summary>
		/// Created in PerformConnect, so getNextEmptyTRN must not be called before a connect.
		/// </summary>
		private object trnLock;
		/// <summary>
		/// Marker text compared with an entry's ToString in storePDU. An entry that reads as this
		/// text is replaced instead of causing a transaction number clash.
		/// </summary>
		private const string CONST_RESERVED = "RESERVED";
		/// <summary>
		/// Outstanding operations sent by this layer, keyed by three-digit transaction number. A
		/// response looks up its request here, and handleIn_Result removes the entry once handled.
		/// A fresh empty table is made on each connect, so old requests cannot match new responses.
		/// </summary>
		Dictionary<string, OzCIMD2Transaction> CIMD2TransactionsSent;

		#endregion

		#region Error codes 
// 		Following error codes are defined in CIMD2:

		// Operation Error Codes
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_NoError = 0;     
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_UnexpectedOperation = 1;            
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_SyntaxError = 2;
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_UnsupportedParameter = 3; 
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_ConnectionToSMSCLost = 4;      
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_NoResponseFromSMSC = 5;         
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_GeneralSystemError = 6;
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_CannotFindInformation = 7;
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_ParameterFormattingError = 8;        
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_RequestedOperationFailed = 9;       
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_TemporaryCongestionError = 10;

		// Login/bind Error Codes
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_InvalidLogin = 100;
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectAccessType = 101;        
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_TooManyUsers = 102;          
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_LoginRefusedBySMSC = 103;        
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_InvalidWindowSize = 104;         
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_WindowingDisabled = 105;       
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_VirtualSMSCbasedBarring = 106;       
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_InvalidSubAddr = 107;            
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_AliasAccountLoginRefused = 108;      

		// 3xx parameter error codes
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectDestinationAddress = 300;           
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectNumberOfDestinationAddresses = 301;  
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_SyntaxErrorInUserData = 302;                 
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectBinHeadNormalUserDataParamCombination = 303;   
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectDCSParameterUsage = 304;             
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectValidityPeriodParameterUsage = 305;    
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectOriginatorAddressUsage = 306;         
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectPIDParameterUsage = 307;                
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectFirstDeliveryParameterUsage = 308;      
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectReplyPathUsage = 309;              
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectStatusReportRequestParameterUsage = 310; 
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectCancelEnabledParameterUsage = 311;      
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectPriorityParameterUsage = 312;           
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectTariffClassParameterUsage = 313;        
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectServiceDescriptionParameterUsage = 314;    
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectTransportTypeParameterUsage = 315;   
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectMessageTypeParameterUsage = 316;    
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectMMSParameterUsage = 318;           
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectOperationTimerParameterUsage = 319;     
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectDialogueIdParameterUsage = 320;           
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectAlphaOriginatorAddressUsage = 321;      
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_InvalidDataForAlphanumericOriginator = 322;      
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_OnlineClosedUserGroupRejection = 323;           
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_LicenseExceeded = 324;                         

		// 4xx parameter error code
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectAddressParameterUsage = 400;     
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectSCTSParameterUsage = 401;     

		// 5xx parameter error code
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectSCTSParameterUsage2 = 500;      
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectModeParameterUsage = 501;    
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectParameterCombination = 502;   

		// 6xx parameter error code
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectSCTSParameterUsage3 = 600;      
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectAddressParameterUsage2 = 601;      
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectModeParameterUsage2 = 602;          
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_IncorrectParameterCombination2 = 603;      


		// 7xx receiver error codes
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_DeliveryOKwaitingForDelivery = 700;     
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_GenericFailure = 710;            
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_UnsupportedDCS = 711;          
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_UnsupportedUDH = 712;            
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_UnknownSubscriber = 730;      

		// 8xx set operation
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_ChangingPasswordFailed = 800;        
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_ChangingPasswordNotAllowed = 801;    

		// 9xx Get operation
		/// <summary>CIMD error code</summary>
		public const int CIMD2_ERR_UnsupportedItemRequested = 900;    
		                                         
		/// <summary>
		/// Static table shared by all instances that maps the codes above to display text. It is
		/// filled once by initErrorMessages and read when building log lines, disconnect reasons
		/// and error responses; each caller supplies its own fallback for codes not in it.
		/// </summary>
		static Dictionary<int, string> CIMD2ErrorMessages;
		#endregion

        #region Public methods

        /// <summary>
        /// Name of the protocol
        /// </summary>
        public override string ProtocolName
			{
				get
				{
					return "CIMD2";
				}
			}

		/// <summary>
		/// Null in server mode, because the as-cast fails for any other configuration type.
		/// </summary>
		private OzConf_CIMD2Client ConfCIMD2Client
			{
				get { return Config as OzConf_CIMD2Client; }
			}

		/// <summary>
		/// Null whenever the configuration is not a server configuration, which includes client
		/// mode.
		/// </summary>
		private OzConf_CIMD2Server ConfCIMD2Server
			{
				get { return Config as OzConf_CIMD2Server; }
			}

		/// <summary>
		/// Mode switch used throughout the class. A client configuration means client; any other
		/// configuration, including null, is treated as server.
		/// </summary>
		private bool isClient()
			{
				return (Config as OzConf_CIMD2Client) != null ? true : false;
			}

        /// <summary>
        /// Textual representation of the protocol layer in case of client. Clients in this case, are the opening clients.
        /// </summary>
		public override string ToString()
			{
				return "CIMD2 Protocol Layer (" + (isClient() ? "Client" : "Server") + ")";
			}

		/*
         Called after successful TCP connect.
         For Client:
         - send bind request
         - set state to requested
         For Server:
         - process incoming packets
        Return state immediately
         */
		// This function does not throw an exception
		/// <summary>
		/// Connect to CIMD2 Layer. Clients in this case, are the opening clients.
		/// </summary>
		protected override OzConnectionState PerformConnect()
			{
				// Per-connection state is rebuilt here before either mode runs. Numbering starts
				// fresh, a previous peer's login does not carry over, and stale transactions
				// cannot match new responses.
				trnLock = new object();
				trnCounter = 0;
				peerLoggedIn = false;
				CIMD2TransactionsSent = new Dictionary<string, OzCIMD2Transaction>();

				// Client mode answers Unknown while the login exchange runs; server mode answers
				// Connected at once.
				return isClient() ? ConnectAsClient() : ConnectAsServer();
			}

		private OzConnectionState ConnectAsClient()
			{
				// Setting Connecting before the login goes out makes
				// ProcessDataReceivedFromLayerBelow hand the reply to handleLoginResponse rather
				// than to the general handlers.
				SetConnectionState(OzConnectionState.Connecting);

				if (Config is OzConf_CIMD2Client)
					{
						sendLoginRequest();
						// The login answer or its timeout sets the state from here, even one that
						// came before the send returned.
						return OzConnectionState.Unknown;
					}
				OzLogger.Log(LogSource, LogLevel.Error, "Invalid configuration type for CIMD2 protocol");
				return OzConnectionState.Disconnected;
			}



		/// <summary>
		/// Sends operation 01 with the configured username and password under a fresh transaction
		/// number and arms the login timeout.
		/// </summary>
		private void sendLoginRequest()
			{
				string username = ConfCIMD2Client.Username;
				string password = ConfCIMD2Client.Password;

				OzPDU_CIMD2_01_Operation_LoginRequest pdu = new OzPDU_CIMD2_01_Operation_LoginRequest(getNextEmptyTRN(), username, password);

				// Set login timeout
				loginInProgress = true;
				// The flag above and this 20-second timer are set before sending. A reply
				// processed before sendCIMD2PDU returns therefore still finds the flag true,
				// clears it, and leaves the timer with nothing to do.
				OzFeatureBackground.Instance.BackgroundThreadCPUAsync.Schedule("OzP_CIMD2/sendLoginRequest", handleLoginTimeout, OzDateTime.Now.AddSeconds(20), false);

				// sendCIMD2PDU stores the request as an operation, so handleLoginResponse can
				// release its transaction number through deleteTRN.
				sendCIMD2PDU(pdu);
			}

		/// <summary>
		/// Runs on the background scheduler 20 seconds after the login request. The flag check
		/// turns it into a no-op once any login answer has arrived.
		/// </summary>
		private void handleLoginTimeout()
			{
				// Abort if modem has already been disconnected
				if (!loginInProgress)
					return;

				loginInProgress = false;

				OzLogger.Log(LogSource, LogLevel.Error, "No response received from CIMD2 server. Login timed out!");
				Disconnect();
			}

		/// <summary>
		/// Stops the login timer by clearing the flag and releases the login transaction number. A
		/// positive answer activates the link; a negative one disconnects with the mapped error
		/// text, or "Unknown error" when the code is not in the table. Any other PDU type is
		/// ignored and leaves the login timer running.
		/// </summary>
		private void handleLoginResponse(OzPDU_CIMD2 receivedData)
			{
				// Anything other than a login answer that arrives while connecting is dropped here
				// without a reply.
				if (!(receivedData is OzPDU_CIMD2_01_LoginRequest_ResPositive) && !(receivedData is OzPDU_CIMD2_01_LoginRequest_ResNegative))
					return;

				loginInProgress = false;

				// The answer echoes the request's transaction number, so this frees the entry
				// sendLoginRequest created.
				deleteTRN(receivedData.Header.PN);

				if (receivedData is OzPDU_CIMD2_01_LoginRequest_ResPositive)
					{
						OzLogger.Log(LogSource, LogLevel.Info, "Successful login");
						SetConnectionState(OzConnectionState.Connected);
					}
				else if (receivedData is OzPDU_CIMD2_01_LoginRequest_ResNegative)
					{
						OzPDU_CIMD2_01_LoginRequest_ResNegative rr = receivedData as OzPDU_CIMD2_01_LoginRequest_ResNegative;

						string errorMessage = string.Empty;
						// Example: EC "100" maps to "Invalid login", which is logged and becomes
						// the disconnect reason. An EC with no table entry disconnects with
						// "Unknown error".
						int errorCode = CyneTraStrings.ToInt(rr.EC);
						if (CIMD2ErrorMessages.ContainsKey(errorCode))
							errorMessage = CIMD2ErrorMessages[errorCode];

						OzLogger.Log(LogSource, LogLevel.Info, "Unsuccessful login." + (string.IsNullOrEmpty(errorMessage) ? "" : " " + errorMessage));


						string txt = errorMessage;
						if (string.IsNullOrEmpty(txt)) txt = "Unknown error";
						Disconnect(txt);
					}
			}



		#region Incoming OTs
		/// <summary>
		/// Client-side handling of operation 20: it turns a delivered message into an SMS PDU for
		/// the layer above and answers positively. It returns without touching resPDU when the
		/// operation is of another type, which is how handleIncomingOperation lets exactly one
		/// handler respond.
		/// </summary>
		private void handleIn_OT_20_DeliverMessage(OzPDU_CIMD2_20_Operation_DeliverMessage pdu, ref OzPDU_CIMD2_Res resPDU)
			{
				if (pdu == null) return;


				OzPDU_SMS smsPDU = new OzPDU_SMS();
				smsPDU.NiceRecipient = pdu.DA;
				smsPDU.NiceOriginator = pdu.OA;
				// Deliveries parse their timestamp with the day-first helper, while handleIn_OT_23
				// parses status report times year-first.
				smsPDU.SentTime.Value = OzPDU_UCP.getDateTimeFromStringDayFirst(pdu.SCTS);
				smsPDU.RawPDU = new OzPDUString(pdu.RawPDU);

				// Besides the text, decodePayload sets the DCS and charset and clears the UDH
				// indicator.
				decodePayload(pdu, smsPDU);

				// The SMS reaches the layer above before the acknowledgment is built. The reply
				// goes out only after handleIncomingOperation regains control.
				CallOnDataReceived(smsPDU);

				resPDU = new OzPDU_CIMD2_20_DeliverMessage_ResPositive(pdu.Header.PN, string.Empty);
			}
		#endregion

		#region Client-side methods

		// How do we contact the network with our PDUs?
		/// <summary>
		/// How do we contact the network with our PDUs?
		/// </summary>
		/// <param name="data">The data going to be sent</param>
		/// <param name="transferReferenceIDorErrorMessage">If the PDU is correct, the sent error message, else the reason message</param>
		protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage)
			{
				// Checked before the mode split, so submit reports are refused as Rejected, not
				// Error, in both client and server mode.
				if (data is OzPDU_SMS_MO_SUBMIT_REPORT)
					{
						transferReferenceIDorErrorMessage = "Submit reports are not supported by CIMD2";
						return OzProcResult.Rejected;
					}

				return isClient() ? PerformSendDataAsClient(data, out transferReferenceIDorErrorMessage) : PerformSendDataAsServer(data, out transferReferenceIDorErrorMessage);
			}

		// How do we contact the network with our PDUs?
		/// <summary>
		/// How do we contact the network with our PDUs?
		/// </summary>
		/// <param name="data">The data going to be sent</param>
		/// <param name="transferReferenceIDorErrorMessage">If the PDU is correct, the sent error message, else the reason message</param>
		protected OzProcResult PerformSendDataAsClient(object data, out string transferReferenceIDorErrorMessage)
			{
				// Client send path: it builds operation 03 from the SMS, fills the optional
				// parameters, records the request in the transaction table and passes the built
				// text down. Data that is not an OzPDU_SMS returns Error with a reason.
				transferReferenceIDorErrorMessage = string.Empty;

				OzPDU_SMS smsPDU = data as OzPDU_SMS;
				if (smsPDU == null)
					{
						transferReferenceIDorErrorMessage = "This is not an SMS PDU";
						return OzProcResult.Error;
					}

				OzPDU_CIMD2_03_Operation_SubmitMessage pdu = createPDU_OT_03_SubmitMessage(smsPDU);
				if (pdu == null)
					return OzProcResult.Error;

				// Tag carries the SMS so ProcessDefaultSubmitResponse can find it again from the
				// stored request when the response arrives.
				pdu.Tag = smsPDU;

				// optional params
				setDCS(smsPDU, pdu);
				setPID(smsPDU, pdu);
				setValidityPeriod(smsPDU, pdu);
				setMultiPart(smsPDU, pdu);


				// The raw text is built before the request is stored. storePDU throws if the
				// transaction number is still held by an unanswered request, and that exception
				// leaves this method before anything is sent.
				OzPDU rawPDU = createRawPDU(pdu);
				storePDU(pdu);
				// Keeping the built text on the SMS lets layers above see exactly what went out.
				smsPDU.RawPDU = rawPDU;
				return SendDataToLayerBelow(rawPDU, out transferReferenceIDorErrorMessage);
			}


		/// <summary>
		/// Builds operation 03 addressed to TP_DA. An empty originator falls back to the login
		/// username; encodePayload decides between the text and hex payload fields.
		/// </summary>
		private OzPDU_CIMD2_03_Operation_SubmitMessage createPDU_OT_03_SubmitMessage(OzPDU_SMS sms)
			{
				string TRN = getNextEmptyTRN();
				string DA = sms.TP_DA.Address;
				string OA = sms.TP_OA.Address;

				if (string.IsNullOrEmpty(OA))
					OA = ConfCIMD2Client.Username;


				OzPDU_CIMD2_03_Operation_SubmitMessage pdu = new OzPDU_CIMD2_03_Operation_SubmitMessage(TRN, DA);
				pdu.OA = OA;

				encodePayload(sms, pdu);

				return pdu;
			}

		/// <summary>
		/// Plain-text messages carry their payload in UD as is. Binary and UCS2 messages carry it
		/// hex-encoded in UDB. With the UCS2 charset the payload is hex-encoded directly; with any
		/// other binary charset it first goes through String2Ucs2.
		/// </summary>
		private void encodePayload(OzPDU_SMS sms, OzPDU_CIMD2_MessageOperation pdu)
			{
				string payload = sms.TP_UD.PayloadOriginalUnencoded;

				if (!sms.IsBinaryOrUCS2())
					{
						pdu.UD = payload;
						return;
					}

				string octets = payload;
				if (sms.TP_DCS.CharSet.Value != OzSMSA_Charset.CharsetType.GSM_UCS2_16bit)
					octets = CyneTraStrings.String2Ucs2(payload);

				string hex = OzPDU_CIMD2.StringToHexString(octets);
				pdu.UDB = hex;
			}

		private void setDCS(OzPDU_SMS sms, OzPDU_CIMD2_MessageOperation pdu)
			{
				// Writes the DCS byte as decimal text, so a value of 0 becomes "0" and 24 becomes
				// "24".
				pdu.DCS = "" + sms.TP_DCS.Value;
			}

		/// <summary>
		/// Sets PI only for a nonzero TP_PID, using its decimal text. A string "rpid" temp tag,
		/// when present, replaces that text.
		/// </summary>
		private void setPID(OzPDU_SMS sms, OzPDU_CIMD2_03_Operation_SubmitMessage pdu)
			{
				// CIMD2 default value is zero, so it can be just ignored. But it may 
				// contain post-encoding values that needs to be converted back to string
				if (sms.TP_PID.Value == 0)
					return;

				pdu.PI = "" + sms.TP_PID.Value;
				if (sms.TempTags.ContainsKey("rpid"))
					pdu.PI = sms.TempTags["rpid"] as string;
			}

		private void setValidityPeriod(OzPDU_SMS sms, OzPDU_CIMD2_03_Operation_SubmitMessage pdu)
			{
				// The validity period comes only from the "vp" temp tag, read with
				// DateTime.TryParse under the current culture. A missing or unparseable tag leaves
				// VPA unset.
				if (!sms.TempTags.ContainsKey("vp"))
					return;

				string str = sms.TempTags["vp"] as string;
				DateTime vp;
				if (!DateTime.TryParse(str, out vp))
					return;

				// A formatting failure is swallowed, so the message still goes out without VPA.
				try
					{
						pdu.VPA = OzPDU_UCP.getDateTimeAsStringYearFirst(vp);
					}
				catch { }
			}

		/// <summary>
		/// MMTS is "1" for every segment of a multipart message except the last. Single messages
		/// and final segments leave it unset; for three parts, parts 1 and 2 get "1" and part 3
		/// gets nothing.
		/// </summary>
		private void setMultiPart(OzPDU_SMS sms, OzPDU_CIMD2_03_Operation_SubmitMessage pdu)
			{
				if (!sms.IsMultiPartMsgSegment())
					return;

				if (sms.IsLastMultiPartMsgSegment())
					return;

				pdu.MMTS = "1";
			}
		#endregion




		#region Incoming OTs
		/// <summary>
		/// Handling of operation 23: it turns a status report into a delivery report PDU for the
		/// layer above and acknowledges it. Like the other handlers, it returns early when the
		/// operation is of another type.
		/// </summary>
		private void handleIn_OT_23_DeliverStatusReport(OzPDU_CIMD2_23_Operation_DeliverStatusReport pdu, ref OzPDU_CIMD2_Res resPDU)
			{
				if (pdu == null) return;

				OzPDU_SMS_MO_DELIVERY_REPORT deliveryReport = new OzPDU_SMS_MO_DELIVERY_REPORT();
				deliveryReport.NiceRecipient = pdu.DA;
				deliveryReport.NiceOriginator = pdu.OA;
				deliveryReport.SentTime.Value = OzPDU_UCP.getDateTimeFromStringYearFirst(pdu.SCTS);
				deliveryReport.TP_DT.Value = OzPDU_UCP.getDateTimeFromStringYearFirst(pdu.DT);
				// The reference is built as "DA:SCTS", the same form handleSubmitResp_Accepted
				// reports for a submit. With DA "555" and SCTS S, both become "555:S", so a report
				// can be matched to its submit.
				deliveryReport.TP_MR.StringValue = pdu.DA + ":" + pdu.SCTS;
				deliveryReport.TP_ST.SetValue(decodeDst(pdu));

				CallOnDataReceived(deliveryReport);

				resPDU = new OzPDU_CIMD2_23_DeliverStatusReport_Res(pdu.Header.PN);
			}

		/// <summary>
		/// SC "4" gives Delivered, "3" gives NotDelivered, and any other text, including null,
		/// gives Unknown. This mirrors createStatusCode; the "0" it writes for Unknown comes back
		/// as Unknown through the final return.
		/// </summary>
		private OzDeliveryReport.DeliveryStatusType decodeDst(OzPDU_CIMD2_23_Operation_DeliverStatusReport pdu)
			{
				if (pdu.SC == "4")
					return OzDeliveryReport.DeliveryStatusType.Delivered;

				if (pdu.SC == "3")
					return OzDeliveryReport.DeliveryStatusType.NotDelivered;

				return OzDeliveryReport.DeliveryStatusType.Unknown;
			}
		#endregion

		#region Incoming Result

		// Called when response for submit/deliver is received, in the Res.Header.OC
		// we call the approriate LayerAboveToTheTop events
		private void ProcessSubmitResponse(OzPDU_SMS request, OzPDU_CIMD2_Res response)
			{
				// The request is null when the stored request's Tag is not an OzPDU_SMS, for
				// example a keepalive, which carries no Tag.
				if (request == null)
					{
						OzLogger.Log(LogSource, LogLevel.Error, "Cannot process submit response for PDU, SMS PDU is null!");
						return;
					}

				OzPDU_SMS sms = request;

				// A response that is neither negative nor positive falls through both branches and
				// raises no event.
				if (response is OzPDU_CIMD2_ResNegative)
					{
						OzPDU_CIMD2_ResNegative error = response as OzPDU_CIMD2_ResNegative;
						handleSubmitResp_Rejected(error, sms);
					}

				else if (response is OzPDU_CIMD2_ResPositive)
					{
						OzPDU_CIMD2_ResPositive ok = response as OzPDU_CIMD2_ResPositive;
						handleSubmitResp_Accepted(ok, sms);
					}
			}

		/// <summary>
		/// Records a Rejected SubmitReport carrying the response's ET text, logs the mapped error,
		/// and raises the submit-failed event with that text.
		/// </summary>
		private void handleSubmitResp_Rejected(OzPDU_CIMD2_ResNegative response, OzPDU_SMS pdu)
			{
				OzSubmitReport.SubmitStatusType status = OzSubmitReport.SubmitStatusType.Rejected;
				string errorText = response.ET;
				string errorMessage = "";

				pdu.SubmitReport = new OzSubmitReport(ID, status, "", errorText);

				// Get error code
				errorMessage = "Submit error";
				try
					{
						int errorCode = CyneTraStrings.ToInt(response.EC);
						if (CIMD2ErrorMessages.ContainsKey(errorCode))
							errorMessage = CIMD2ErrorMessages[errorCode];
					}
				catch
					{
					}

				OzLogger.Log(LogSource, LogLevel.Error, "Envelope rejected, error: " + errorMessage + ". " + errorText);
				LayerAboveToTheTop.CallOnSubmitFailed(pdu, errorMessage);
			}

		/// <summary>
		/// Records a Submitted SubmitReport and raises the submit-successful event with a reference
		/// the layer above can match against later status reports.
		/// </summary>
		private void handleSubmitResp_Accepted(OzPDU_CIMD2_ResPositive response, OzPDU_SMS pdu)
			{
				OzSubmitReport.SubmitStatusType status = OzSubmitReport.SubmitStatusType.Submitted;
				// Fallback reference for positive responses that are not submit responses, such as
				// deliver responses in server mode. It is "TRN:" plus the transaction number, ";"
				// and the current time, e.g. "TRN:003;" followed by the time string.
				string refSCTS = "TRN:" + response.Header.PN + ";" + OzDateTime.NowMySQLString;

				if (response is OzPDU_CIMD2_03_SubmitMessage_ResPositive)
					{
						OzPDU_CIMD2_03_SubmitMessage_ResPositive r = response as OzPDU_CIMD2_03_SubmitMessage_ResPositive;

						// Submit responses give "DA:SCTS", matching the TP_MR that handleIn_OT_23
						// builds for the later status report.
						refSCTS = r.DA + ":" + r.SCTS;
					}

				pdu.SubmitReport = new OzSubmitReport(ID, status, refSCTS);
				string txt = " with Reference ID: '" + refSCTS + "'.";
				OzLogger.Log(LogSource, LogLevel.Info, "Message part sent with sequence number " + response.Header.PN + ". It was accepted by remote server" + txt);
				LayerAboveToTheTop.CallOnSubmitSuccessful(pdu, refSCTS);
			}

		#endregion

		#endregion
		#region Constructor


        /// <summary>
        /// Initializes an OzP_CIMD2 protocol class
        /// </summary>
		public OzP_CIMD2()
			{
			}
        /// <summary>
        /// Initializes an OzP_CIMD2 protocol class using the given configguration
        /// </summary>
        /// <param name="acc">The CIMD2 configuration</param>
		public OzP_CIMD2(OzConf_P_KeepAlive acc)
			: base(acc)
			{
			}
		/// <summary>
		/// Runs when the layer is created or loaded. It sets defaults, fills the shared error table
		/// and chooses the plain-text log format before any PDU is handled.
		/// </summary>
		protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
			{
				base.PerformInitLoadedOrCreated(createAction);

				// Only freshly created instances get this default; loaded ones keep their stored
				// setting.
				if (createAction == OzCreateAction.Created)
					this.CallSubmitEvents = false; // By default we dont want to call OnSubmitFailed/etc, before we are connected

				// The error table must exist before any handler looks codes up in it.
				initErrorMessages();

				this.LogFormatter = new OzLogFormatter_PlainText();
			}
        /// <summary>
        /// If client: Sends OT_40_KeepAlive to server. If server: Send answer for the keep alive request.
        /// </summary>
		protected override void KeepAlivePacketSendToLayerBelow()
			{
				// Server mode sends nothing and reports the keepalive as answered at once, so the
				// base timer never records a missed reply.
				if (Config as OzConf_CIMD2Client == null)
					{
						KeepAliveTimer.KeepAliveResponseReceived();
						return;
					}

				// The client sends operation 40 under a new transaction number. sendCIMD2PDU
				// stores it, and handleIn_Result releases it when the response with code "90"
				// arrives.
				OzPDU_CIMD2_40_Operation_KeepAlive ka = new OzPDU_CIMD2_40_Operation_KeepAlive(getNextEmptyTRN());
				sendCIMD2PDU(ka);
			}
		#endregion


		#region Common methods

		#region Incoming OTs
		/// <summary>
		/// Answers any keepalive with the same transaction number. handleIncomingOperation allows
		/// this even before a server-side login.
		/// </summary>
		private void handleIn_OT_40_KeepAlive(OzPDU_CIMD2_40_Operation_KeepAlive pdu, ref OzPDU_CIMD2_Res resPDU)
			{
				if (pdu == null) return;

				resPDU = new OzPDU_CIMD2_40_KeepAlive_Resp(pdu.Header.PN);
			}
		#endregion

		#region Incoming Results
		/// <summary>
		/// Tells the base keepalive logic that the peer answered; handleIn_Result calls it only for
		/// a response that matches a stored request.
		/// </summary>
		private void handleKeepAliveResponse()
			{
				KeepAliveResponseOk();
			}
		#endregion
		#endregion

		#region received event processing
		/*
         Try to parse data as CIMD2
         - if success:  handle login or incoming packets
         - if error:    written log  
        */
		protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data)
			{
				// The result is always DoNothing. Text that fails to parse is logged in
				// parseReceivedData and dropped without any reply to the peer.
				OzPDU_CIMD2 recivedData = parseReceivedData(data as OzPDUString);

				if (recivedData == null)
					return PDUReceivedResultType.DoNothing;

				// While the login is pending, every parsed PDU goes to the login handler, which
				// acts only on the login answer.
				if (ConnectionState == OzConnectionState.Connecting)
					handleLoginResponse(recivedData);
				else
					handleIncomingPDU(recivedData);

				return PDUReceivedResultType.DoNothing;
			}

		/// <summary>
		/// Attaches the original text as RawPDU so later handlers can copy it into SMS PDUs or log
		/// it. Any exception during parsing, including one caused by an unreadable header, is
		/// logged and turns into null.
		/// </summary>
		private OzPDU_CIMD2 parseReceivedData(OzPDUString data)
			{
				OzPDU_CIMD2 receivedData;

				try
					{
						ParsePDUString(data.Str, out receivedData);
						receivedData.RawPDU = data.Str;
					}
				catch (Exception e)
					{
						OzLogger.Log(LogSource, LogLevel.Error, "Could not parse incoming pdu '" + data.Str + "' " + e.Message);
						return null;
					}

				return receivedData;
			}

		// Called when data is handed to this layer via ProcessDataReceivedFromLayerBelow()
		// handles incoming data if ConnectionState is ConnectionStateActive
		private void handleIncomingPDU(OzPDU_CIMD2 incomingData)
			{
				try
					{
						// Results are tried before operations, and each helper returns true when
						// it took the PDU, so a PDU is handled at most once.
						if (handleIncomingResult(incomingData))
							return;

						if (handleIncomingOperation(incomingData))
							return;
							
						OzLogger.Log(LogSource, LogLevel.Error, "The received PDU is not an OT or a Res. It is going to be dropped.");
					}
				catch (Exception e)
					{
						// Exceptions from handlers end as a log line here instead of propagating
						// to the layer below.
						OzLogger.Log(LogSource, LogLevel.Error, "Could not handle incoming CIMD2 PDU." + e.Message);
					}
			}

		/// <summary>
		/// Takes every response type; handleIn_Result then decides by transaction number whether it
		/// is one of ours.
		/// </summary>
		private bool handleIncomingResult(OzPDU_CIMD2 incomingData)
			{
				if (!(incomingData is OzPDU_CIMD2_Res))
					return false;

				OzPDU_CIMD2_Res Res = incomingData as OzPDU_CIMD2_Res;
				handleIn_Result(Res);
				return true;
			}

		private bool handleIncomingOperation(OzPDU_CIMD2 incomingData)
			{
				if (!(incomingData is OzPDU_CIMD2_Operation))
					return false;

				OzPDU_CIMD2_Res resPDU = null;
				// Client mode accepts every operation. Server mode accepts only login, logout and
				// keepalive until a login succeeds.
				bool allowed = isClient() || peerLoggedIn
					|| incomingData is OzPDU_CIMD2_01_Operation_LoginRequest
					|| incomingData is OzPDU_CIMD2_02_Operation_LogoutRequest
					|| incomingData is OzPDU_CIMD2_40_Operation_KeepAlive;

				if (allowed)
					{
						// Each handler receives an as-cast that is null for every type but its own
						// and returns at once on null, so at most one of them fills resPDU.
						// Operations that parse but have no handler here, such as 04, 05, 06, 08
						// and 09, leave it null.
						handleIn_OT_01_LoginRequest(incomingData as OzPDU_CIMD2_01_Operation_LoginRequest, ref resPDU);
						handleIn_OT_02_LogoutRequest(incomingData as OzPDU_CIMD2_02_Operation_LogoutRequest, ref resPDU);
						handleIn_OT_03_SubmitMessage(incomingData as OzPDU_CIMD2_03_Operation_SubmitMessage, ref resPDU);
						handleIn_OT_20_DeliverMessage(incomingData as OzPDU_CIMD2_20_Operation_DeliverMessage, ref resPDU);
						handleIn_OT_23_DeliverStatusReport(incomingData as OzPDU_CIMD2_23_Operation_DeliverStatusReport, ref resPDU);
						handleIn_OT_40_KeepAlive(incomingData as OzPDU_CIMD2_40_Operation_KeepAlive, ref resPDU);
					}
				else
					{
						OzLogger.Log(LogSource, LogLevel.Error, "Operation received before login. It is going to be rejected.");
					}
				// Every operation gets exactly one answer: the handler's response, or the general
				// error built here for rejected or unhandled operations.
				handle_Unsupported_Operation(incomingData, ref resPDU);

				// sendCIMD2PDU does not store responses, so this reply occupies no transaction
				// table entry.
				sendCIMD2PDU(resPDU);
				return true;
			}

		/// <summary>
		/// Builds response 98 with code 1 and its table text, echoing the request's transaction
		/// number. It does nothing when a handler has already produced a response.
		/// </summary>
		private void handle_Unsupported_Operation(OzPDU_CIMD2 pdu, ref OzPDU_CIMD2_Res resPDU)
			{
				if (resPDU != null)
					return;

				int errorCode = OzP_CIMD2.CIMD2_ERR_UnexpectedOperation;

				string errorMessage = string.Empty;
				if (CIMD2ErrorMessages.ContainsKey(errorCode))
					errorMessage = CIMD2ErrorMessages[errorCode];

				resPDU = new OzPDU_CIMD2_98_GeneralErrorResp(pdu.Header.PN, errorCode, errorMessage);
			}
		#endregion

		#region Incoming PDU parsing methods
		/// <summary>
		/// Splits the text on tab characters. The first field becomes the header, and the remaining
		/// fields are the parameters that the typed PDU reads itself. For "03:007", then tab, "a",
		/// tab, "b", the header gets parts "03" and "007" and the parameter list is "a", "b". The
		/// result is always true; failures come out as exceptions.
		/// </summary>
		public bool ParsePDUString(string pduData, out OzPDU_CIMD2 data)
			{
				bool success = true;

				string[] pduLines = pduData.Split(new char[] { (char)0x09 });
				OzPDU_CIMD2Header header = parseHeader(pduLines);

				data = null;

				// A PDU with only a header field gives an empty parameter list.
				string[] dataPDUData = new string[pduLines.Length - 1];
				Array.Copy(pduLines, 1, dataPDUData, 0, pduLines.Length - 1);

				// Codes below 50 are operations and 50 and above are responses. If the header
				// could not be parsed it is null at this point, and the resulting exception is
				// caught by parseReceivedData.
				if (CyneTraStrings.ToInt(header.OC) < 50)
					parseOperation(header, dataPDUData, out data);
				else
					parseResponse(header, dataPDUData, out data);

				return success;

			}

		/// <summary>
		/// Uses only the first two colon-separated parts of the first field. With fewer than two
		/// parts Array.Copy throws, which is logged here, and the method returns null.
		/// </summary>
		private OzPDU_CIMD2Header parseHeader(string[] splitPDUData)
			{
				try
					{
						OzPDU_CIMD2Header header = new OzPDU_CIMD2Header();

						string[] headerData = new string[2];

						Array.Copy(splitPDUData[0].Split(':'), 0, headerData, 0, 2);

						header.SetValuesFromStringArray(LogSource, headerData);

						return header;
					}
				catch (Exception e)
					{
						OzLogger.Log(LogSource, LogLevel.Error, "Failed to parse header, ", e.Message, true, false);
					}

				return null;
			}

		/// <summary>
		/// Routes operation codes to a parser per group. A missing OC or an unknown code throws
		/// "Operation Error!", which parseReceivedData logs before dropping the PDU.
		/// </summary>
		private void parseOperation(OzPDU_CIMD2Header header, string[] dataPDUData, out OzPDU_CIMD2 data)
			{
				if (header == null || String.IsNullOrEmpty(header.OC))
					throw new Exception("Operation Error!");

				switch (CyneTraStrings.ToInt(header.OC))
					{
						case 1:
						case 2:
							parseOtLoginLogout(header, dataPDUData, out data);
							break;
						case 3:
						case 4:
						case 5:
						case 6:
							parseOtMessage(header, dataPDUData, out data);
							break;
						case 8:
						case 9:
							parseOtGetSet(header, dataPDUData, out data);
							break;
						case 20:
						case 23:
							parseOtDelivery(header, dataPDUData, out data);
							break;
						case 40:
							parseOtKeepAlive(header, dataPDUData, out data);
							break;
						default:
							throw new Exception("Operation Error!");
					}
			}

		/// <summary>
		/// Each group parser below re-reads OC, creates the matching empty PDU, copies OC and PN
		/// into it, and lets the PDU read its own fields from the parameter list. A default branch
		/// throws only if a code reaches a helper that does not handle it.
		/// </summary>
		private void parseOtLoginLogout(OzPDU_CIMD2Header header, string[] dataPDUData, out OzPDU_CIMD2 data)
			{
				switch (CyneTraStrings.ToInt(header.OC))
					{
						case 1:
							data = new OzPDU_CIMD2_01_Operation_LoginRequest();
							break;
						case 2:
							data = new OzPDU_CIMD2_02_Operation_LogoutRequest();
							break;
						default:
							throw new Exception("Operation Error!");
					}

				data.SetPDUHeader(header.OC, header.PN);
				data.SetValuesFromStringArray(LogSource, dataPDUData);
			}

		private void parseOtMessage(OzPDU_CIMD2Header header, string[] dataPDUData, out OzPDU_CIMD2 data)
			{
				switch (CyneTraStrings.ToInt(header.OC))
					{
						case 3:
							data = new OzPDU_CIMD2_03_Operation_SubmitMessage();
							break;
						case 4:
							data = new OzPDU_CIMD2_04_Operation_EnquireStatus();
							break;
						case 5:
							data = new OzPDU_CIMD2_05_Operation_DeliveryRequest();
							break;
						case 6:
							data = new OzPDU_CIMD2_06_Operation_CancelMessage();
							break;
						default:
							throw new Exception("Operation Error!");
					}

				data.SetPDUHeader(header.OC, header.PN);
				data.SetValuesFromStringArray(LogSource, dataPDUData);
			}

		private void parseOtGetSet(OzPDU_CIMD2Header header, string[] dataPDUData, out OzPDU_CIMD2 data)
			{
				switch (CyneTraStrings.ToInt(header.OC))
					{
						case 8:
							data = new OzPDU_CIMD2_08_Operation_Set();
							break;
						case 9:
							data = new OzPDU_CIMD2_09_Operation_Get();
							break;
						default:
							throw new Exception("Operation Error!");
					}

				data.SetPDUHeader(header.OC, header.PN);
				data.SetValuesFromStringArray(LogSource, dataPDUData);
			}

		private void parseOtDelivery(OzPDU_CIMD2Header header, string[] dataPDUData, out OzPDU_CIMD2 data)
			{
				switch (CyneTraStrings.ToInt(header.OC))
					{
						case 20:
							data = new OzPDU_CIMD2_20_Operation_DeliverMessage();
							break;
						case 23:
							data = new OzPDU_CIMD2_23_Operation_DeliverStatusReport();
							break;
						default:
							throw new Exception("Operation Error!");
					}

				data.SetPDUHeader(header.OC, header.PN);
				data.SetValuesFromStringArray(LogSource, dataPDUData);
			}

		/// <summary>
		/// Operation 40 is the only code routed here, so no switch is needed.
		/// </summary>
		private void parseOtKeepAlive(OzPDU_CIMD2Header header, string[] dataPDUData, out OzPDU_CIMD2 data)
			{
				data = new OzPDU_CIMD2_40_Operation_KeepAlive();

				data.SetPDUHeader(header.OC, header.PN);
				data.SetValuesFromStringArray(LogSource, dataPDUData);
			}

		/// <summary>
		/// Routes response codes the same way. Codes 98 and 99 get their own general error and
		/// negative acknowledgment types; anything unlisted throws "Response Error!".
		/// </summary>
		private void parseResponse(OzPDU_CIMD2Header header, string[] dataPDUData, out OzPDU_CIMD2 data)
			{
				if (header == null || String.IsNullOrEmpty(header.OC))
					throw new Exception("Response Error!");

				switch (CyneTraStrings.ToInt(header.OC))
					{
						case 51:
						case 52:
							parseResLoginLogout(header, dataPDUData, out data);
							break;
						case 53:
						case 54:
						case 55:
						case 56:
							parseResMessage(header, dataPDUData, out data);
							break;
						case 58:
						case 59:
							parseResGetSet(header, dataPDUData, out data);
							break;
						case 70:
						case 73:
							parseResDelivery(header, dataPDUData, out data);
							break;
						case 90:
							parseResKeepAlive(header, dataPDUData, out data);
							break;
						case 98:
							parseResGeneralError(header, dataPDUData, out data);
							break;
						case 99:
							parseResNack(header, dataPDUData, out data);
							break;
						default:
							throw new Exception("Response Error!");
					}
			}

		/// <summary>
		/// True when any parameter field has "900" before its first colon and contains at least one
		/// colon; this alone chooses the negative class for each response type. For example, "900:"
		/// counts but a bare "900" does not, and an empty list is false.
		/// </summary>
		private bool isErrorResp(string[] dataPDUData)
			{
				if (dataPDUData.Length == 0)
					return false;

				foreach (string s in dataPDUData)
					{
						string[] res = s.Split(new char[] { ':' });
						if (res.Length >= 2 && res[0] == "900")
							return true;
					}
				return false;
			}

		/// <summary>
		/// Response 51 answers login and 52 answers logout; each becomes the negative or positive
		/// class depending on isErrorResp.
		/// </summary>
		private void parseResLoginLogout(OzPDU_CIMD2Header header, string[] dataPDUData, out OzPDU_CIMD2 data)
			{
				switch (CyneTraStrings.ToInt(header.OC))
					{
						case 51:
							if (isErrorResp(dataPDUData))
								data = new OzPDU_CIMD2_01_LoginRequest_ResNegative();
							else
								data = new OzPDU_CIMD2_01_LoginRequest_ResPositive();
							break;
						case 52:
							if (isErrorResp(dataPDUData))
								data = new OzPDU_CIMD2_02_LogoutRequest_ResNegative();
							else
								data = new OzPDU_CIMD2_02_LogoutRequest_ResPositive();
							break;
						default:
							throw new Exception("Response Error!");
					}

				data.SetPDUHeader(header.OC, header.PN);
				data.SetValuesFromStringArray(LogSource, dataPDUData);
			}

		private void parseResMessage(OzPDU_CIMD2Header header, string[] dataPDUData, out OzPDU_CIMD2 data)
			{
				switch (CyneTraStrings.ToInt(header.OC))
					{
						case 53:
							if (isErrorResp(dataPDUData))
								data = new OzPDU_CIMD2_03_SubmitMessage_ResNegative();
							else
								data = new OzPDU_CIMD2_03_SubmitMessage_ResPositive();
							break;
						case 54:
							if (isErrorResp(dataPDUData))
								data = new OzPDU_CIMD2_04_EnquireStatus_ResNegative();
							else
								data = new OzPDU_CIMD2_04_EnquireStatus_ResPositive();
							break;
						case 55:
							if (isErrorResp(dataPDUData))
								data = new OzPDU_CIMD2_05_DeliveryRequest_ResNegative();
							else
								data = new OzPDU_CIMD2_05_DeliveryRequest_ResPositive();
							break;
						case 56:
							if (isErrorResp(dataPDUData))
								data = new OzPDU_CIMD2_06_CancelMessage_ResNegative();
							else
								data = new OzPDU_CIMD2_06_CancelMessage_ResPositive();
							break;
						default:
							throw new Exception("Response Error!");
					}

				data.SetPDUHeader(header.OC, header.PN);
				data.SetValuesFromStringArray(LogSource, dataPDUData);
			}

		private void parseResGetSet(OzPDU_CIMD2Header header, string[] dataPDUData, out OzPDU_CIMD2 data)
			{
				switch (CyneTraStrings.ToInt(header.OC))
					{
						case 58:
							if (isErrorResp(dataPDUData))
								data = new OzPDU_CIMD2_08_Set_ResNegative();
							else
								data = new OzPDU_CIMD2_08_Set_ResPositive();
							break;
						case 59:
							if (isErrorResp(dataPDUData))
								data = new OzPDU_CIMD2_09_Get_ResNegative();
							else
								data = new OzPDU_CIMD2_09_Get_ResPositive();
							break;
						default:
							throw new Exception("Response Error!");
					}

				data.SetPDUHeader(header.OC, header.PN);
				data.SetValuesFromStringArray(LogSource, dataPDUData);
			}

		private void parseResDelivery(OzPDU_CIMD2Header header, string[] dataPDUData, out OzPDU_CIMD2 data)
			{
				switch (CyneTraStrings.ToInt(header.OC))
					{
						case 70:
							if (isErrorResp(dataPDUData))
								data = new OzPDU_CIMD2_20_DeliverMessage_ResNegative();
							else
								data = new OzPDU_CIMD2_20_DeliverMessage_ResPositive();
							break;
						// Response 73 has a single class, so it never becomes negative regardless
						// of its fields.
						case 73:
							data = new OzPDU_CIMD2_23_DeliverStatusReport_Res();
							break;
						default:
							throw new Exception("Response Error!");
					}

				data.SetPDUHeader(header.OC, header.PN);
				data.SetValuesFromStringArray(LogSource, dataPDUData);
			}

		private void parseResKeepAlive(OzPDU_CIMD2Header header, string[] dataPDUData, out OzPDU_CIMD2 data)
			{
				data = new OzPDU_CIMD2_40_KeepAlive_Resp();
				data.SetPDUHeader(header.OC, header.PN);
				data.SetValuesFromStringArray(LogSource, dataPDUData);
			}

		private void parseResGeneralError(OzPDU_CIMD2Header header, string[] dataPDUData, out OzPDU_CIMD2 data)
			{
				data = new OzPDU_CIMD2_98_GeneralErrorResp();

				data.SetPDUHeader(header.OC, header.PN);
				data.SetValuesFromStringArray(LogSource, dataPDUData);

			}

		private void parseResNack(OzPDU_CIMD2Header header, string[] dataPDUData, out OzPDU_CIMD2 data)
			{
				data = new OzPDU_CIMD2_99_Response_Nack();

				data.SetPDUHeader(header.OC, header.PN);
				data.SetValuesFromStringArray(LogSource, dataPDUData);
			}
		#endregion 
		#region Incoming Results

		/// <summary>
		/// Matches a response to the request stored under its transaction number. A response with
		/// an unknown number is only logged. Codes are compared as exact text: "90" is a keepalive,
		/// "53", "70" and "73" are submit-style results, and "98" is a general error. Any other
		/// code, such as 51, 52 or 99, only releases the number.
		/// </summary>
		private void handleIn_Result(OzPDU_CIMD2_Res pdu)
			{
				try
					{
						if (!CIMD2TransactionsSent.ContainsKey(pdu.Header.PN) || CIMD2TransactionsSent[pdu.Header.PN] == null)
							{
								OzLogger.Log(LogSource, LogLevel.Warning, "Response received for a PDU not sent by us. The trn does not match.");
								return;
							}

						if (pdu.Header.OC == "90")
							{
								// The keepalive result returns early, so it frees its number
								// itself.
								handleKeepAliveResponse();
								deleteTRN(pdu.Header.PN);
								return;
							}

						if (pdu.Header.OC == "53")
							ProcessDefaultSubmitResponse(pdu);

						if (pdu.Header.OC == "70")
							ProcessDefaultSubmitResponse(pdu);

						if (pdu.Header.OC == "73")
							ProcessDefaultSubmitResponse(pdu);

						if (pdu.Header.OC == "98")
							ProcessErrorResponse(pdu);
					}
				catch (Exception e)
					{
						OzLogger.Log(LogSource, LogLevel.Error, "Error while processing CIMD2 response. " + pdu.ToString() + ". " + e.Message);
					}

				// This runs after the catch as well, so a response whose handling throws still
				// frees its transaction number.
				deleteTRN(pdu.Header.PN);
			}

		// PDU and status code
		private void ProcessDefaultSubmitResponse(OzPDU_CIMD2_Res pdu)
			{
				string trn = pdu.Header.PN;
				if (!CIMD2TransactionsSent.ContainsKey(trn))
					return;

				// Tag was set when the submit or deliver request was built. Requests without a Tag
				// give null, and ProcessSubmitResponse logs that case.
				OzPDU_SMS sms = CIMD2TransactionsSent[trn].PDU.Tag as OzPDU_SMS;
				ProcessSubmitResponse(sms, pdu);
			}

		/// <summary>
		/// Logs the raw text of the request that a response 98 answered. No event reaches the layer
		/// above, and responses of any other class are ignored.
		/// </summary>
		private void ProcessErrorResponse(OzPDU_CIMD2_Res pdu)
			{
				OzPDU_CIMD2_98_GeneralErrorResp response = pdu as OzPDU_CIMD2_98_GeneralErrorResp;
				if (response == null)
					return;

				string trn = pdu.Header.PN;
				if (!CIMD2TransactionsSent.ContainsKey(trn))
					return;

				OzPDU_CIMD2 request = CIMD2TransactionsSent[trn].PDU;

				string errorMessage = "";
				try
					{
						int errorCode = CyneTraStrings.ToInt(response.EC);
						if (CIMD2ErrorMessages.ContainsKey(errorCode))
							errorMessage = CIMD2ErrorMessages[errorCode];
					}
				catch
					{
					}

				OzLogger.Log(LogSource, LogLevel.Error, "PDU rejected: '" + request.RawPDU);
			}
		#endregion

		/// <summary>
		/// Operations are stored before sending so their responses can be matched later; responses
		/// go out unstored. A null PDU sends nothing and returns Error.
		/// </summary>
		private OzProcResult sendCIMD2PDU(OzPDU_CIMD2 pdu)
			{
				string transferReferenceIDorErrorMessage;
				if (pdu == null)
					return OzProcResult.Error;

				// Ack() and Nack() dont need to be kept
				if (pdu is OzPDU_CIMD2_Operation)
					storePDU(pdu);

				OzPDU rawPDU = createRawPDU(pdu);
				return SendDataToLayerBelow(rawPDU, out transferReferenceIDorErrorMessage);
			}

		private OzPDU createRawPDU(OzPDU_CIMD2 pdu)
			{
				return new OzPDUString(pdu.BuildPDU());
			}

		/// <summary>
		/// Clients use odd numbers and servers even ones, so each side's own operations get
		/// distinct numbers. Client sequence: 1, 3, …, 255; the counter then reaches 257, wraps to
		/// 0 and is moved to 1. Server sequence: 0, 2, …, 254, after which 256 wraps to 0. Each
		/// number is padded to three digits, so 7 becomes "007".
		/// </summary>
		private string getNextEmptyTRN()
			{
				lock (trnLock)
					{
						if (trnCounter > 255)
							trnCounter = 0;

						if (trnCounter == 0 && isClient())
							trnCounter = 1;

						string trn = trnCounter.ToString().PadLeft(3, '0');
						trnCounter += 2;
						return trn;
					}
			}
		/// <summary>
		/// Records an outgoing operation and the time it was stored under its transaction number.
		/// The table lock serialises this with deleteTRN.
		/// </summary>
		private void storePDU(OzPDU_CIMD2 pdu)
			{
				OzCIMD2Transaction t = new OzCIMD2Transaction();
				t.PDU = pdu;
				t.TimeStamp = DateTime.Now;

				lock (CIMD2TransactionsSent)
					{
						// An entry whose text is the reserved marker gives way to the real
						// request.
						if (CIMD2TransactionsSent.ContainsKey(pdu.Header.PN)
							&& CIMD2TransactionsSent[pdu.Header.PN] != null
							&& CIMD2TransactionsSent[pdu.Header.PN].ToString() == CONST_RESERVED)
							CIMD2TransactionsSent.Remove(pdu.Header.PN);

						// A live entry under the same number throws "TRN Error". This happens when
						// the numbers wrap while an old request is still unanswered, and callers
						// then send nothing.
						if (!CIMD2TransactionsSent.ContainsKey(pdu.Header.PN) || CIMD2TransactionsSent[pdu.Header.PN] == null)
							CIMD2TransactionsSent.Add(pdu.Header.PN, t);
						else
							throw new Exception("TRN Error");
					}
			}

		/// <summary>
		/// Removes a transaction under the table lock. An unknown number is ignored, so releasing
		/// the same number twice does no harm.
		/// </summary>
		private void deleteTRN(string trn)
			{

				lock (CIMD2TransactionsSent)
					{
						if (!CIMD2TransactionsSent.ContainsKey(trn))
							return;
						CIMD2TransactionsSent.Remove(trn);
					}
			}



		#region Incoming OT

		/// <summary>
		/// Server-side handling of operation 01: it passes the credentials to the authentication
		/// callback and answers positively or negatively. The result sets peerLoggedIn either way.
		/// </summary>
		private void handleIn_OT_01_LoginRequest(OzPDU_CIMD2_01_Operation_LoginRequest pdu, ref OzPDU_CIMD2_Res resPDU)
			{
				if (pdu == null) return;

				string username = pdu.UI;
				string password = pdu.PW;

				OzAuthenticationRequestSynchronized authResult = Auth.CallOnLoginRequest(username, password, LayerAboveToTheTop);

				// A null result counts as a failure, just like any status other than a successful
				// login.
				if (authResult.Result == null || authResult.Result.Status != OzAuthenticationStatus.UserSuccessfullyLoggedIn)
					{
						peerLoggedIn = false;
						string reason = authResult.Result == null ? "" : "Reason: " + authResult.Result.ErrorMessage;
						OzLogger.Log(LogSource, LogLevel.Error, "Login failed for user " + username + "." + reason);
						// The negative answer carries code 100 and the error message without the
						// "Reason: " prefix; the text is empty when there was no result.
						resPDU = new OzPDU_CIMD2_01_LoginRequest_ResNegative(pdu.Header.PN, CIMD2_ERR_InvalidLogin, reason.Replace("Reason: ", ""));
						return;
					}

				OzLogger.Log(LogSource, LogLevel.Info, "Successful login for user " + username + ".");

				peerLoggedIn = true;


				// The logged-in username becomes the display text of the layer above.
				LayerAboveToTheTop.DisplayInfo = username;

				resPDU = new OzPDU_CIMD2_01_LoginRequest_ResPositive(pdu.Header.PN);
			}

		/// <summary>
		/// Logging out closes the server-side gate again, so later operations other than login,
		/// logout and keepalive are refused until the next login.
		/// </summary>
		private void handleIn_OT_02_LogoutRequest(OzPDU_CIMD2_02_Operation_LogoutRequest pdu, ref OzPDU_CIMD2_Res resPDU)
			{
				if (pdu == null) return;

				peerLoggedIn = false;

				resPDU = new OzPDU_CIMD2_02_LogoutRequest_ResPositive(pdu.Header.PN);
			}
		#endregion
		#region Server-side methods


		/// <summary>
		/// Server connect seeds the reference clock and turns off keepalive pings and
		/// keep-connection in the configuration. It reports Connected immediately; any login comes
		/// from the peer.
		/// </summary>
		private OzConnectionState ConnectAsServer()
			{
				lastSCTS = OzDateTime.DateTimeToUnix(System.DateTime.Now);
				ConfCIMD2Server.TimerConfig.KeepalivePingsEnabled = false;
				ConfCIMD2Server.TimerConfig.KeepConnectionEnabled = false;
				return OzConnectionState.Connected;
			}


		// How do we contact the network with our PDUs?
		/// <summary>
		/// How do we contact the network with our PDUs?
		/// </summary>
		/// <param name="data">The data going to be sent</param>
		/// <param name="transferReferenceIDorErrorMessage">If the PDU is correct, the sent error message, else the reason message</param>
		protected OzProcResult PerformSendDataAsServer(object data, out string transferReferenceIDorErrorMessage)
			{
				// Server send path: it wraps an SMS as a deliver message or a delivery report as a
				// status report, stores the request, and sends the built text.
				transferReferenceIDorErrorMessage = string.Empty;

				// convert input to PDU
				OzPDU_SMS sms = data as OzPDU_SMS;
				
				OzPDU_CIMD2 pdu;

				try
					{
						// Data that is not an OzPDU_SMS arrives here as null, makes
						// createCIMD2_PDU return null, and ends in Error.
						pdu = createCIMD2_PDU(sms);
						if (pdu == null)
							return OzProcResult.Error;
					}
				catch
					{
						OzLogger.Log(LogSource, LogLevel.Error, "Could not encode SMS messages into CIMD2 PDU. " + sms.ToString());
						return OzProcResult.Error;
					}

				OzPDU rawPDU = createRawPDU(pdu);
				// storePDU sits outside the try, so a transaction number clash propagates to the
				// caller instead of being logged here.
				storePDU(pdu);
				sms.RawPDU = rawPDU;
				return SendDataToLayerBelow(rawPDU, out transferReferenceIDorErrorMessage);
			}

		/// <summary>
		/// Delivery reports become operation 23; every other SMS becomes operation 20.
		/// </summary>
		private OzPDU_CIMD2 createCIMD2_PDU(OzPDU_SMS sms)
			{
				if (sms is OzPDU_SMS_MO_DELIVERY_REPORT)
					return create_PDU_23_DeliveryStatusReport(sms as OzPDU_SMS_MO_DELIVERY_REPORT);

				return create_PDU_20_Operation_DeliverShortMessage(sms);
			}

		/// <summary>
		/// Builds operation 20 from the SMS's display addresses, a timestamp from the UCP helper,
		/// the encoded payload and the DCS.
		/// </summary>
		private OzPDU_CIMD2_20_Operation_DeliverMessage create_PDU_20_Operation_DeliverShortMessage(OzPDU_SMS sms)
			{
				if (sms == null)
					return null;

				string trn = getNextEmptyTRN();
				string DA = sms.NiceRecipient;
				string OA = sms.NiceOriginator;
				string SCTS = Ozeki.Smpp.OzP_Ucp.CreateSentTimeStamp(sms);

				OzPDU_CIMD2_20_Operation_DeliverMessage pdu = new OzPDU_CIMD2_20_Operation_DeliverMessage(trn, DA, OA, SCTS);

				// encode UD or UDB
				encodePayload(sms, pdu);

				// DCS
				setDCS(sms, pdu);

				// Tag lets the response with code "70" reach ProcessDefaultSubmitResponse and
				// raise a submit event for this SMS.
				pdu.Tag = sms;

				return pdu;
			}

		/// <summary>
		/// Server-side handling of operation 03: it turns the submit into an SMS for the layer
		/// above and answers with the destination and a fresh reference time.
		/// </summary>
		private void handleIn_OT_03_SubmitMessage(OzPDU_CIMD2_03_Operation_SubmitMessage pdu, ref OzPDU_CIMD2_Res resPDU)
			{
				if (pdu == null) return;

				string destAddr = pdu.DA;
				// The same reference goes into TP_MR and into the positive answer. The submitter's
				// reference and a later status report built from TP_MR therefore carry the same
				// SCTS.
				string sctsRef = getSubmitReferenceSCTS();

				OzPDU_SMS smsPDU = new OzPDU_SMS();
				smsPDU.NiceOriginator = pdu.OA;
				smsPDU.NiceRecipient = destAddr;

				decodePayload(pdu, smsPDU);

				smsPDU.TP_MR.StringValue = sctsRef;
				smsPDU.RawPDU = new OzPDUString(pdu.RawPDU);

				CallOnDataReceived(smsPDU);
				resPDU = new OzPDU_CIMD2_03_SubmitMessage_ResPositive(pdu.Header.PN, destAddr, sctsRef);
			}

		/// <summary>
		/// Reads DCS first so the charset is known before decoding. UD takes precedence over UDB
		/// when both are present. Hex UDB is converted to characters and read as UCS2 text, while
		/// non-hex UDB is taken as is. Without a DCS, the charset stays whatever TP_UD already had.
		/// </summary>
		private void decodePayload(OzPDU_CIMD2_MessageOperation pdu, OzPDU_SMS smsPDU)
			{
				// UD or UDB
				string userData = pdu.UD;
				string userDataB = pdu.UDB;

				// Decode DCS
				string dcs = pdu.DCS;
				if (!String.IsNullOrEmpty(dcs))
					{
						smsPDU.TP_DCS.Value = (byte)CyneTraStrings.ToInt(dcs);
						smsPDU.TP_UD.Charset = smsPDU.TP_DCS.CharSet;
					}

				if (!String.IsNullOrEmpty(userData))
					{
						string decoded = decodeByCharset(userData, smsPDU.TP_UD.Charset.Value);

						smsPDU.TP_UD.PayloadOriginalUnencoded = decoded;
					}
				else if (!String.IsNullOrEmpty(userDataB))
					{
						// decode
						if (OzPDU_CIMD2.IsHexString(userDataB))
							{
								string enc = CyneTraStrings.Ucs2ToString(OzPDU_CIMD2.HexStringToString(userDataB));
								smsPDU.TP_UD.Payload = enc;
							}
						else
							{
								smsPDU.TP_UD.Payload = userDataB;
							}
					}

				// The UDH indicator is cleared whichever payload field was used.
				smsPDU.FirstOctet.TP_UDHI.Value = OzSMSA_TP_UDHI.UDHIType.UDH_NotPresent;
			}

		/// <summary>
		/// GSM 7-bit and the two IA5 charsets are decoded with their charset objects; text in any
		/// other charset is returned unchanged.
		/// </summary>
		private string decodeByCharset(string text, OzSMSA_Charset.CharsetType charset)
			{
				switch (charset)
					{
						case OzSMSA_Charset.CharsetType.GSM_7bit:
							return OzSMSCharset_GSM7bit.Instance.Decode(text);
						case OzSMSA_Charset.CharsetType.IA5_A0:
							return OzSMSCharset_IA5_AO.Instance.Decode(text);
						case OzSMSA_Charset.CharsetType.IA5_AT:
							return OzSMSCharset_IA5_AT.Instance.Decode(text);
					}
				return text;
			}


		/// <summary>
		/// Gives each accepted submit a reference time strictly after the previous one. For
		/// example, with lastSCTS at 1000 and the clock also at 1000, the loop yields 1001. A
		/// second submit in the same second then gets 1002, and the result is formatted year-first.
		/// </summary>
		private string getSubmitReferenceSCTS()
			{
				long current = OzDateTime.UnixNow;

				while (current <= lastSCTS)
					{
						current++;
					}

				lastSCTS = current;
				return OzPDU_UCP.getDateTimeAsStringYearFirst(OzDateTime.UnixToDateTime(lastSCTS));
			}


		/// <summary>
		/// Builds operation 23 from a delivery report SMS.
		/// </summary>
		private OzPDU_CIMD2_23_Operation_DeliverStatusReport create_PDU_23_DeliveryStatusReport(OzPDU_SMS_MO_DELIVERY_REPORT sms)
			{
				OzPDU_CIMD2_23_Operation_DeliverStatusReport dr = new OzPDU_CIMD2_23_Operation_DeliverStatusReport(getNextEmptyTRN());

				dr.DA = sms.NiceRecipient;
				dr.OA = sms.NiceOriginator;
				// SCTS is filled from TP_MR, the field handleIn_OT_03 fills with the reference
				// time it returned to the submitter.
				dr.SCTS = sms.TP_MR.StringValue;


				DateTime dt = sms.TP_DT.Value;
				// A report without a discharge time is stamped with the current time.
				if (dt == System.DateTime.MinValue)
					dt = OzDateTime.Now;

				dr.DT = OzPDU_UCP.getDateTimeAsStringYearFirst(dt);

				dr.SC = createStatusCode(sms);

				dr.Tag = sms;

				return dr;
			}

		/// <summary>
		/// Delivered becomes "4" and Unknown becomes "0"; every other status becomes "3".
		/// </summary>
		private string createStatusCode(OzPDU_SMS_MO_DELIVERY_REPORT sms)
			{
				if (sms.TP_ST.Value == OzDeliveryReport.DeliveryStatusType.Delivered)
					return "4";

				if (sms.TP_ST.Value == OzDeliveryReport.DeliveryStatusType.Unknown)
					return "0";

				return "3";
			}
		#endregion

		private void initErrorMessages()
			{
				// Later instances find the shared table already filled and return. Without this
				// guard, Dictionary.Add would throw on the first repeated key.
				if (CIMD2ErrorMessages != null)
					return;

				CIMD2ErrorMessages = new Dictionary<int, string>();

				CIMD2ErrorMessages.Add(CIMD2_ERR_NoError, "No error");
				CIMD2ErrorMessages.Add(CIMD2_ERR_UnexpectedOperation, "Unexpected operation");
				CIMD2ErrorMessages.Add(CIMD2_ERR_SyntaxError, "Syntax error");
				CIMD2ErrorMessages.Add(CIMD2_ERR_UnsupportedParameter, "Unsupported parameter");
				CIMD2ErrorMessages.Add(CIMD2_ERR_ConnectionToSMSCLost, "Connection to SMS Center lost");
				CIMD2ErrorMessages.Add(CIMD2_ERR_NoResponseFromSMSC, "No response from SMS Center");
				CIMD2ErrorMessages.Add(CIMD2_ERR_GeneralSystemError, "General system error");
				CIMD2ErrorMessages.Add(CIMD2_ERR_CannotFindInformation, "Cannot find information");
				CIMD2ErrorMessages.Add(CIMD2_ERR_ParameterFormattingError, "Parameter formatting error");
				CIMD2ErrorMessages.Add(CIMD2_ERR_RequestedOperationFailed, "Requested operation failed");
				CIMD2ErrorMessages.Add(CIMD2_ERR_TemporaryCongestionError, "Temporary congestion error");


				CIMD2ErrorMessages.Add(CIMD2_ERR_InvalidLogin, "Invalid login");
				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectAccessType, "Incorrect access type");
				CIMD2ErrorMessages.Add(CIMD2_ERR_TooManyUsers, "Too many users with this login ID");
				CIMD2ErrorMessages.Add(CIMD2_ERR_LoginRefusedBySMSC, "Login refused by SMS Center");
				CIMD2ErrorMessages.Add(CIMD2_ERR_InvalidWindowSize, "Invalid window size");
				CIMD2ErrorMessages.Add(CIMD2_ERR_WindowingDisabled, "Windowing disabled");
				CIMD2ErrorMessages.Add(CIMD2_ERR_VirtualSMSCbasedBarring, "Virtual SMS Cemter-based barring");
				CIMD2ErrorMessages.Add(CIMD2_ERR_InvalidSubAddr, "Invalid subaddr");
				CIMD2ErrorMessages.Add(CIMD2_ERR_AliasAccountLoginRefused, "Alias account, login refused");

				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectDestinationAddress, "Incorrect destination address");
				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectNumberOfDestinationAddresses, "Incorrect number of destination addresses");
				CIMD2ErrorMessages.Add(CIMD2_ERR_SyntaxErrorInUserData, "Syntax error in user data parameter");
				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectBinHeadNormalUserDataParamCombination, "Incorrect bin/head/normal user data parameter combination");
				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectDCSParameterUsage, "Incorrect dcs parameter usage");
				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectValidityPeriodParameterUsage, "Incorrect validity period parameters usage");
				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectOriginatorAddressUsage, "Incorrect originator address usage");
				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectPIDParameterUsage, "Incorrect PID parameter usage");
				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectFirstDeliveryParameterUsage, "Incorrect first delivery parameter usage");
				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectReplyPathUsage, "Incorrect reply path usage");
				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectStatusReportRequestParameterUsage, "Incorrect, status report request paramter usage");
				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectCancelEnabledParameterUsage, "Incorrect cancel enabled parameter usage");
				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectPriorityParameterUsage, "Incorrect priority parameter usage");
				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectTariffClassParameterUsage, "Incorrect tariff class parameter usage");
				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectServiceDescriptionParameterUsage, "Incorrect service description parameter usage");
				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectTransportTypeParameterUsage, "Incorrect transport type parameter usage");
				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectMessageTypeParameterUsage, "Incorrect message type parameter usage");
				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectMMSParameterUsage, "Incorrect MMS parameter usage");
				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectOperationTimerParameterUsage, "Incorrect operation timer parameter usage");
				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectDialogueIdParameterUsage, "Incorrect dialogue ID parameter usage");
				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectAlphaOriginatorAddressUsage, "Incorrect alpha originator address usage");
				CIMD2ErrorMessages.Add(CIMD2_ERR_InvalidDataForAlphanumericOriginator, "Invalid data for alpha numeric originator");
				CIMD2ErrorMessages.Add(CIMD2_ERR_OnlineClosedUserGroupRejection, "Online closed user group rejection");
				CIMD2ErrorMessages.Add(CIMD2_ERR_LicenseExceeded, "License exceeded");

				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectAddressParameterUsage, "Incorrect address parameter usage");
				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectSCTSParameterUsage, "Incorrect scts parameter usage");

				// Codes 401, 500 and 600 all map to the same "Incorrect scts parameter usage"
				// text, so the message alone cannot tell them apart.
				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectSCTSParameterUsage2, "Incorrect scts parameter usage");
				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectModeParameterUsage, "Incorrect mode parameter usage");
				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectParameterCombination, "Incorrect parameter conbination");

				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectSCTSParameterUsage3, "Incorrect scts parameter usage");
				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectAddressParameterUsage2, "Incorrect address parameter usage");
				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectModeParameterUsage2, "Incorrect mode parameter usage");
				CIMD2ErrorMessages.Add(CIMD2_ERR_IncorrectParameterCombination2, "Incorrect parameter combination");


				CIMD2ErrorMessages.Add(CIMD2_ERR_DeliveryOKwaitingForDelivery, "Delivery OK / waiting for delivery");
				CIMD2ErrorMessages.Add(CIMD2_ERR_GenericFailure, "Generic failure");
				CIMD2ErrorMessages.Add(CIMD2_ERR_UnsupportedDCS, "Unsupported DCS");
				CIMD2ErrorMessages.Add(CIMD2_ERR_UnsupportedUDH, "Unsupported UDH");
				CIMD2ErrorMessages.Add(CIMD2_ERR_UnknownSubscriber, "Unknown subscriber");

				CIMD2ErrorMessages.Add(CIMD2_ERR_ChangingPasswordFailed, "Changing password failed");
				CIMD2ErrorMessages.Add(CIMD2_ERR_ChangingPasswordNotAllowed, "Changing password not allowed");

				CIMD2ErrorMessages.Add(CIMD2_ERR_UnsupportedItemRequested, "Unsupported item requested");
			}
	}
}
