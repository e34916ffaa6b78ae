namespace Ozeki
{
	/// <summary>
	/// This class is for making Negative Response PDUs for a Submit Message request.
	/// </summary>
	public class OzPDU_CIMD2_03_SubmitMessage_ResNegative : OzPDU_CIMD2_ResNegative
	{
		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_SubmitMessage_ResNegative.
		/// </summary>
		public OzPDU_CIMD2_03_SubmitMessage_ResNegative() {}

		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_SubmitMessage_ResNegative, setting 
		/// the Recipient, Transaction number, Error Code, and Error Text.
		/// </summary>
		/// <param name="da">Sets the Recipient.</param>
		/// <param name="trn">Sets the Transaction number.</param>
		/// <param name="ec">Setting the Error code.</param>
		/// <param name="et">Setting the Error Text.</param>
		public OzPDU_CIMD2_03_SubmitMessage_ResNegative(
			string da,
			string trn,
			int ec,
			string et) : base("53", trn, ec, et)
		{
			// A null or empty recipient is not stored, so DA stays unset and is reported through
			// getMember.
			if(!string.IsNullOrEmpty(da)) { DA = da; }
		}



		private string _DA;

		/// <summary>
		/// Initializes the instance of OzPDU_CIMD2_SubmitMessage_ResNegative.
		/// </summary>
		protected override void Init()
		{
			// The base Init must run first, because this override only adds DA to the table the
			// base has built.
			base.Init();
			Presence.Add("DA", "O" );
		}

		#region Specofic memebers

		/// <summary>
		/// Gets or sets Destination Address (Recipient) value in the PDU.
		/// </summary>
		public string DA
		{
			get 
			{
				if (getMember(_DA, "DA") == string.Empty) 
				{
					return string.Empty; 
				}
				return _DA; 
			}
			set { _DA = value; }
		}

		#endregion Specific members

		/// <summary>
		/// Converts the PDU to an string that can be sent to the server.
		/// </summary>
		/// <returns>An string to be sent to the server.</returns>
		public override string ToPDUString()
		{

			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			AddParameter(sb, PARAMID_DESTINATION_ADDRESS, DA);
			AddParameter(sb, PARAMID_ERROR_CODE, EC);
			AddParameter(sb, PARAMID_ERROR_TEXT, ET);

			return sb.ToString();

		}

		/// <summary>
		/// Converts string fields in an string array to the appropriate values.
		/// </summary>
		/// <param name="logSource">Typically OzSnapRouter.</param>
		/// <param name="Values">An string array containing the fields to be converted.</param>
		protected override void SetValuesFromStrArray(
			OzLogSource logSource, 
			string[] Values) 
		{
			// A count other than 3 is only logged; all three fields are still read.
			if(Values.Length != 3)
			{
				OzLogger.Log(logSource, LogLevel.Warning, "For OzPDU_CIMD2_03_SubmitMessage_ResNegative, the number of fields must be 3, not " + Values.Length.ToString());
			}

			DA = GetParameter(PARAMID_DESTINATION_ADDRESS, Values);
			EC = GetParameter(PARAMID_ERROR_CODE, Values);
			ET = GetParameter(PARAMID_ERROR_TEXT, Values);
		}
	}

	/// <summary>
	/// This class is for making Positive Response PDUs for a Submit Message request.
	/// </summary>
	public class OzPDU_CIMD2_03_SubmitMessage_ResPositive : OzPDU_CIMD2_ResPositive
	{
		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_SubmitMessage_ResPoitive.
		/// </summary>
		public OzPDU_CIMD2_03_SubmitMessage_ResPositive() 
		{
			// Builds the Presence table only, for instances that are filled by parsing.
			Init();
		}

		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_SubmitMessage_ResPositive, setting the Transaction number,
		/// Recipient, and Service Centre Timestamp.
		/// </summary>
		/// <param name="trn">Sets the Transaction number.</param>
		/// <param name="da">Sets the Recipient address.</param>
		/// <param name="scts">Sets the Service Centre Timestamp.</param>
		public OzPDU_CIMD2_03_SubmitMessage_ResPositive(
			string trn,
			string da,
			string scts)
		{
			// The header comes before Init(); Init() then replaces Presence with a fresh table.
			SetPDUHeader(OC_SUBMIT_MESSAGE_RESP, trn);
			Init();
			if(!string.IsNullOrEmpty(da)) { DA = da; }
			if(!string.IsNullOrEmpty(scts)) { SCTS = scts; }
		}

		/// <summary>
		/// Initializes the instance of OzPDU_CIMD2_SubmitMessage_ResPositive.
		/// </summary>
		protected override void Init()
		{
			// Derived classes override Init and replace this table wholesale, so DA and SCTS must
			// be listed there again if they still apply.
			Presence = new System.Collections.Generic.Dictionary<string, string>();
			Presence.Add("DA", "M");
			Presence.Add("SCTS", "M");
		}

		#region Members

		private string _DA;
		private string _SCTS;

		#endregion

		#region Specific Members

		/// <summary>
		/// Gets or sets Destination Address (Recipient) value in the PDU.
		/// </summary>
		public string DA
		{ 
			get 
			{
				if (getMember(_DA, "DA") == string.Empty) 
				{
					return string.Empty; 
				}
				return _DA; 
			}
			set { _DA = value; }
		}
		
		/// <summary>
		/// Gets or sets Service Centre Time Stamp (SCTS) value in the PDU.
		/// </summary>
		public string SCTS
		{
			get
			{
				if (getMember(_SCTS, "SCTS") == string.Empty) 
				{
					return string.Empty; 
				}
				return _SCTS; 
			}
			set { _SCTS = value; }
		}

		#endregion Specific members

		/// <summary>
		/// Converts the PDU to an string that can be sent to the server.
		/// </summary>
		/// <returns>An string to be sent to the server.</returns>
		public override string ToPDUString()
		{

			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			// DA is written before SCTS. Subclasses append their own parameters after this output.
			AddParameter(sb, PARAMID_DESTINATION_ADDRESS, DA);
			AddParameter(sb, PARAMID_SERVICE_CENTRE_TIME_STAMP, SCTS);

			return sb.ToString();

		}

		/// <summary>
		/// Converts string fields in an string array to the appropriate values.
		/// </summary>
		/// <param name="logSource">Typically OzSnapRouter.</param>
		/// <param name="Values">An string array containing the fields to be converted.</param>
		protected override void SetValuesFromStrArray(
			OzLogSource logSource, 
			string[] Values) 
		{
			// A count other than 2 is only logged; both fields are still read.
			if(Values.Length != 2)
			{
				OzLogger.Log(logSource, LogLevel.Warning, "For OzPDU_CIMD2_03_SubmitMessage_ResPositive, the number of fields must be 2, not " + Values.Length.ToString());
			}

			DA = GetParameter(PARAMID_DESTINATION_ADDRESS, Values);
			SCTS = GetParameter(PARAMID_SERVICE_CENTRE_TIME_STAMP, Values);
		}
	}

	/// <summary>
	/// This class is for making Request PDUs for a Submit Message request.
	/// </summary>
	public class OzPDU_CIMD2_03_Operation_SubmitMessage : OzPDU_CIMD2_MessageOperation
	{
		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_SubmitMessage.
		/// </summary>
		public OzPDU_CIMD2_03_Operation_SubmitMessage() 
		{
			init();
		}

		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_SubmitMessage, setting the Transaction Number, and Recipient.
		/// </summary>
		/// <param name="trn">Sets the Transaction number.</param>
		/// <param name="da">Sets the Recipient.</param>
		public OzPDU_CIMD2_03_Operation_SubmitMessage(
			string trn,
			string da)
		{
			// Only DA is taken here. OA, DCS, UDH, UD and UDB come from the base class and are set
			// through its properties.
			SetPDUHeader(OC_SUBMIT_MESSAGE_REQ, trn);
			init();
			if(!string.IsNullOrEmpty(da)){ DA = da; }
		}

		/// <summary>
		/// Initializes the instance of OzPDU_CIMD2_SubmitMessage Request.
		/// </summary>
		private void init()
		{
			// DA is the only mandatory parameter; every other key is optional. The keys must match
			// the names each getter passes to getMember.
			Presence = new System.Collections.Generic.Dictionary<string, string>();
			Presence.Add("DA", "M");
			Presence.Add("OA", "O");
			Presence.Add("AlphaNumOA", "O");
			Presence.Add("DCS", "O");
			Presence.Add("UDH", "O");
			Presence.Add("UD", "O");
			Presence.Add("UDB", "O");
			Presence.Add("MMTS", "O");
			Presence.Add("VPR", "O");
			Presence.Add("VPA", "O");
			Presence.Add("PI", "O");
			Presence.Add("FDTR", "O");
			Presence.Add("FDTA", "O");
			Presence.Add("RP", "O");
			Presence.Add("SRR", "O");
			Presence.Add("CE", "O");
			Presence.Add("TC", "O");
			Presence.Add("SD", "O");
			Presence.Add("Prior", "O");
		}

		#region Members
		private string _AlphaNumOA;
		private string _MMTS;
		private string _VPR;
		private string _VPA;
		private string _PI;
		private string _FDTR;
		private string _FDTA;
		private string _RP;
		private string _SRR;
		private string _CE;
		private string _TC;
		private string _SD;
		private string _Prior;


		#endregion

		#region Specific members

		/// <summary>
		/// Gets or sets Alphanumeric Originating Address (AlphaNumOA) value in the PDU.
		/// </summary>
		public string AlphaNumOA
		{
			get 
			{
				if (getMember(_AlphaNumOA, "AlphaNumOA") == string.Empty) 
				{
					return string.Empty; 
				}
				return _AlphaNumOA; 
			}
			set { _AlphaNumOA = value; }
		}

		/// <summary>
		/// Gets or sets More Messages to Send (MMTS) value in the PDU.
		/// </summary>
		public string MMTS
		{
			get 
			{
				if (getMember(_MMTS, "MMTS") == string.Empty) 
				{
					return string.Empty; 
				}
				return _MMTS; 
			}
			set { _MMTS = value; }
		}

		/// <summary>
		/// Gets or sets Validity Period Relative (VPR) value in the PDU.
		/// </summary>
		public string VPR
		{
			get 
			{
				if (getMember(_VPR, "VPR") == string.Empty) 
				{
					return string.Empty; 
				}
				return _VPR; 
			}
			set { _VPR = value; }
		}

		/// <summary>
		/// Gets or sets Validity Period Absolute (VPA) value in the PDU.
		/// </summary>
		public string VPA
		{
			get 
			{
				if (getMember(_VPA, "VPA") == string.Empty) 
				{
					return string.Empty; 
				}
				return _VPA; 
			}
			set { _VPA = value; }
		}

		/// <summary>
		/// Gets or sets Protocol Identifier (PI) value in the PDU.
		/// </summary>
		public string PI
		{
			get 
			{
				if (getMember(_PI, "PI") == string.Empty) 
				{
					return string.Empty; 
				}
				return _PI; 
			}
			set { _PI = value; }
		}


		/// <summary>
		/// Gets or sets First Delivery Time Relative (FDTR) value in the PDU.
		/// </summary>
		public string FDTR
		{
			get 
			{
				if (getMember(_FDTR, "FDTR") == string.Empty) 
				{
					return string.Empty; 
				}
				return _FDTR; 
			}
			set { _FDTR = value; }
		}


		/// <summary>
		/// Gets or sets First Delivery Time Absolute (FDTA) value in the PDU.
		/// </summary>
		public string FDTA
		{
			get 
			{
				if (getMember(_FDTA, "FDTA") == string.Empty) 
				{
					return string.Empty; 
				}
				return _FDTA; 
			}
			set { _FDTA = value; }
		}


		/// <summary>
		/// Gets or sets Reply Path (RP) value in the PDU.
		/// </summary>
		public string RP
		{
			get 
			{
				if (getMember(_RP, "RP") == string.Empty) 
				{
					return string.Empty; 
				}
				return _RP; 
			}
			set { _RP = value; }
		}


		/// <summary>
		/// Gets or sets Status Report Request (SRR) value in the PDU.
		/// </summary>
		public string SRR
		{
			get 
			{
				if (getMember(_SRR, "SRR") == string.Empty) 
				{
					return string.Empty; 
				}
				return _SRR; 
			}
			set { _SRR = value; }
		}


		/// <summary>
		/// Gets or sets Cancel Enabled (CE) value in the PDU.
		/// </summary>
		public string CE
		{
			get 
			{
				if (getMember(_CE, "CE") == string.Empty) 
				{
					return string.Empty; 
				}
				return _CE; 
			}
			set { _CE = value; }
		}

		/// <summary>
		/// Gets or sets Tariff Class (TC) value in the PDU.
		/// </summary>
		public string TC
		{
			get 
			{
				if (getMember(_TC, "TC") == string.Empty) 
				{
					return string.Empty; 
				}
				return _TC; 
			}
			set { _TC = value; }
		}


		/// <summary>
		/// Gets or sets Service Description (SD) value in the PDU.
		/// </summary>
		public string SD
		{
			get 
			{
				if (getMember(_SD, "SD") == string.Empty) 
				{
					return string.Empty; 
				}
				return _SD; 
			}
			set { _SD = value; }
		}

		/// <summary>
		/// Gets or sets Priority (Prior) value in the PDU.
		/// </summary>
		public string Prior
		{
			get 
			{
				if (getMember(_Prior, "Prior") == string.Empty) 
				{
					return string.Empty; 
				}
				return _Prior; 
			}
			set { _Prior = value; }
		}
		#endregion Specific members

		/// <summary>
		/// Converts string fields in an string array to the appropriate values.
		/// </summary>
		/// <param name="logSource">Typically OzSnapRouter.</param>
		/// <param name="Values">An string array containing the fields to be converted.</param>
		protected override void SetValuesFromStrArray(
			OzLogSource logSource, 
			string[] Values) 
		{
			// Because of the post-increment, the check compares the length with 1, so the warning
			// is logged only for an empty array.
			int FieldCounter = 1;


			// This method reads the values of the PDU.
			if(Values.Length < FieldCounter++)
			{
				OzLogger.Log(logSource, LogLevel.Warning,
					"For OzPDU_CIMD2_03_Operation_SubmitMessage, " +
					"the number of fields should be greater " +
					"then 1 ");
			}

			// Every known parameter is looked up, whatever the field count.
			DA = GetParameter(PARAMID_DESTINATION_ADDRESS, Values);
			OA = GetParameter(PARAMID_ORIGINATING_ADDRESS, Values);
			AlphaNumOA = GetParameter(PARAMID_ALPHANUMEIC_ORIGINATING_ADDRESS, Values);
			DCS = GetParameter(PARAMID_DATA_CODING_SCHEME, Values);
			UDH = GetParameter(PARAMID_USER_DATA_HEADER, Values);
			UD = GetParameter(PARAMID_USER_DATA, Values);
			UDB = GetParameter(PARAMID_USER_DATA_BINARY, Values);
			MMTS = GetParameter(PARAMID_MORE_MESSAGES_TO_SEND, Values);
			VPR = GetParameter(PARAMID_VALIDITY_PERIOD_RELATIVE, Values);
			VPA = GetParameter(PARAMID_VALIDITY_PERIOD_ABSOLUTE, Values);
			PI = GetParameter(PARAMID_PROTOCOL_IDENTIFIER, Values);
			FDTR = GetParameter(PARAMID_FIRST_DELIVERY_TIME_RELATIVE, Values);
			FDTA = GetParameter(PARAMID_FIRST_DELIVERY_TIME_ABSOLUTE, Values);
			RP = GetParameter(PARAMID_REPLY_PATH, Values);
			SRR = GetParameter(PARAMID_STATUS_REPORT_REQUEST, Values);
			CE = GetParameter(PARAMID_CANCEL_ENABLED, Values);
			TC = GetParameter(PARAMID_TARIFF_CLASS, Values);
			SD = GetParameter(PARAMID_SERVICE_DESCRIPTION, Values);
			Prior = GetParameter(PARAMID_PRIORITY, Values);

		}

		/// <summary>
		/// Converts the PDU to an string that can be sent to the server.
		/// </summary>
		/// <returns>An string to be sent to the server.</returns>
		public override string ToPDUString()
		{

			// The output follows a fixed order, from DA to Prior. Changing the order of these
			// calls changes the wire string.
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			AddParameter(sb, PARAMID_DESTINATION_ADDRESS, DA);
			AddParameter(sb, PARAMID_ORIGINATING_ADDRESS, OA);
			AddParameter(sb, PARAMID_ALPHANUMEIC_ORIGINATING_ADDRESS, AlphaNumOA);
			AddParameter(sb, PARAMID_DATA_CODING_SCHEME, DCS);
			AddParameter(sb, PARAMID_USER_DATA_HEADER, UDH);
			AddParameter(sb, PARAMID_USER_DATA, UD);
			AddParameter(sb, PARAMID_USER_DATA_BINARY, UDB);
			AddParameter(sb, PARAMID_MORE_MESSAGES_TO_SEND, MMTS);
			AddParameter(sb, PARAMID_VALIDITY_PERIOD_RELATIVE, VPR);
			AddParameter(sb, PARAMID_VALIDITY_PERIOD_ABSOLUTE, VPA);
			AddParameter(sb, PARAMID_PROTOCOL_IDENTIFIER, PI);
			AddParameter(sb, PARAMID_FIRST_DELIVERY_TIME_RELATIVE, FDTR);
			AddParameter(sb, PARAMID_FIRST_DELIVERY_TIME_ABSOLUTE, FDTA);
			AddParameter(sb, PARAMID_REPLY_PATH, RP);
			AddParameter(sb, PARAMID_STATUS_REPORT_REQUEST, SRR);
			AddParameter(sb, PARAMID_CANCEL_ENABLED, CE);
			AddParameter(sb, PARAMID_TARIFF_CLASS, TC);
			AddParameter(sb, PARAMID_SERVICE_DESCRIPTION, SD);
			AddParameter(sb, PARAMID_PRIORITY, Prior);

			return sb.ToString();
		}

	}

}
