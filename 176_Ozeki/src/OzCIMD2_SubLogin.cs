namespace Ozeki
{
	/// <summary>
	/// This class is for making Negative Response PDUs for a Login request.
	/// </summary>
	public class OzPDU_CIMD2_01_LoginRequest_ResNegative : OzPDU_CIMD2_ResNegative
	{
		/// <summary>
		/// Creating an instance of OzPDU_CIMD2_LoginRequest_ResNegative.
		/// </summary>
		public OzPDU_CIMD2_01_LoginRequest_ResNegative(){}

		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_LoginRequest_ResNegative.
		/// </summary>
		/// <param name="trn">Sets the transaction number.</param>
		/// <param name="ec">Sets the Error Code.</param>
		/// <param name="et">Sets the Error Text.</param>
		public OzPDU_CIMD2_01_LoginRequest_ResNegative(
			string trn,
			int ec,
			string et) : base("51", trn, ec, et){}
	}

	/// <summary>
	/// This class is for making Positive Response PDUs for a Login request.
	/// </summary>
	public class OzPDU_CIMD2_01_LoginRequest_ResPositive : OzPDU_CIMD2_ResPositive
	{
		/// <summary>
		/// Creating an instance of OzPDU_CIMD2_LoginRequest_ResPositive.
		/// </summary>
		public OzPDU_CIMD2_01_LoginRequest_ResPositive() { }

		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_LoginRequest_ResPositive, setting the Transaction number.
		/// </summary>
		/// <param name="trn">Sets the Transaction number.</param>
		public OzPDU_CIMD2_01_LoginRequest_ResPositive(string trn)
		{
			// Only the header is set; this reply carries no parameters of its own.
			SetPDUHeader(OC_LOGIN_RESP, trn);
		}
	}

	/// <summary>
	/// This class is for making Request PDUs for a Login request.
	/// </summary>
	public class OzPDU_CIMD2_01_Operation_LoginRequest : OzPDU_CIMD2_Operation
	{
		/// <summary>
		/// Creating an instance of OzPDU_CIMD2_LoginRequest.
		/// </summary>
		public OzPDU_CIMD2_01_Operation_LoginRequest() 
		{
			// Builds the Presence table without a header, for instances that are filled by
			// parsing.
			init();
		}

		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_LoginRequest, setting the Transaction number, User,
		/// and Password.
		/// </summary>
		/// <param name="trn">Setting the Transaction Number.</param>
		/// <param name="user">Sets the User.</param>
		/// <param name="passw">Sets the password.</param>
		public OzPDU_CIMD2_01_Operation_LoginRequest(
			string trn, 
			string user, 
			string passw) : this(trn, user, passw, "", "") {}

		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_LoginRequest, setting the Transaction number, User,
		/// Password, Subaddress, and Window Size.
		/// </summary>
		/// <param name="trn">Sets the Transaction Number.</param>
		/// <param name="ui">Sets the User.</param>
		/// <param name="pw">Sets the Password.</param>
		/// <param name="sa">Sets the Subaddress.</param>
		/// <param name="ws">Sets the Window Size.</param>
		public OzPDU_CIMD2_01_Operation_LoginRequest(
			string trn,
			string ui,
			string pw,
			string sa,
			string ws)
		{
			// The header is set first and init() then builds a fresh Presence table, so every
			// parameter starts unset.
			SetPDUHeader(OC_LOGIN_REQ, trn);
			init();
			// Null or empty arguments are skipped, so the field stays null and the getter reports
			// it through getMember. The three-argument constructor passes "" for SA and WS, which
			// leaves both unset.
			if(!string.IsNullOrEmpty(ui)) { UI = ui; }
			if(!string.IsNullOrEmpty(pw)) { PW = pw; }
			if(!string.IsNullOrEmpty(sa)) { SA = sa; }
			if(!string.IsNullOrEmpty(ws)) { WS = ws; }
		}

		/// <summary>
		/// Presence marks UI and PW as mandatory ("M") and SA and WS as optional ("O"). The keys
		/// must match the names the getters pass to getMember.
		/// </summary>
		private void init()
		{
			// A new dictionary each time, so calling init() more than once never hits a
			// duplicate-key error from Add.
			Presence = new System.Collections.Generic.Dictionary<string, string>();
			Presence.Add("UI", "M");
			Presence.Add("PW", "M");
			Presence.Add("SA", "O");
			Presence.Add("WS", "O");
		}


		#region Members

		private string _UI;
		private string _PW;
		private string _SA;
		private string _WS;


		#endregion

		#region Specific members

		/// <summary>
		/// Gets or sets User value in the PDU.
		/// </summary>
		public string UI
		{
			get 
			{
				// Whenever getMember yields an empty string, the getter returns string.Empty
				// instead of the raw field.
				if (getMember(_UI, "UI") == string.Empty) 
				{
					return string.Empty; 
				}
				return _UI; 
			}
			set { _UI = value; }
		}

 
		/// <summary>
		/// Gets or sets Password value in the PDU.
		/// </summary>
		public string PW
		{
			get 
			{
				if (getMember(_PW, "PW") == string.Empty) 
				{
					return string.Empty; 
				}
				return _PW; 
			}
			set { _PW = value; }
		}

		/// <summary>
		/// Gets or sets Subaddress value in the PDU.
		/// </summary>
		public string SA
		{
			get
			{
				if (getMember(_SA, "SA") == string.Empty) 
				{
					return string.Empty; 
				}
				return _SA; 
			}
			set { _SA = value; }
		}

		/// <summary>
		/// Gets or sets Window Size value in the PDU.
		/// </summary>
		public string WS
		{
			get 
			{
				if (getMember(_WS, "WS") == string.Empty) 
				{
					return string.Empty; 
				}
				return _WS; 
			}
			set { _WS = value; }
		}
		#endregion Specific members

		/// <summary>
		/// Converts string fields in an string array to the appropriate values.
		/// </summary>
		/// <param name="logSource">Typically OzSnapRouter.</param>
		/// <param name="Values">The string array containing the fields to be converted.</param>
		protected override void SetValuesFromStrArray(
			OzLogSource logSource, 
			string[] Values) 
		{
			// A short field list is only logged. Parsing still goes on, and any parameter that is
			// absent is read through GetParameter.
			if(Values.Length < 2)
			{
				OzLogger.Log(logSource, LogLevel.Warning, "For OzPDU_CIMD2_01_Operation_LoginRequest, the minimum number of fields must be 2, not " + Values.Length.ToString());
			}

			UI = GetParameter(PARAMID_USER_IDENTITY, Values);
			PW = GetParameter(PARAMID_PASSWORD, Values);
			SA = GetParameter(PARAMID_SUBADDR, Values);
			WS = GetParameter(PARAMID_WINDOW_SIZE, Values);
		}

		/// <summary>
		/// Converts an PDU to an string that can be sent to the server.
		/// </summary>
		/// <returns>An string to be sent to the server.</returns>
		public override string ToPDUString()
		{
			// Parameters are written in the order listed, so reordering these calls changes the
			// wire string.
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			AddParameter(sb,PARAMID_USER_IDENTITY, UI);
			AddParameter(sb,PARAMID_PASSWORD, PW);
			AddParameter(sb,PARAMID_SUBADDR, SA);
			AddParameter(sb,PARAMID_WINDOW_SIZE, WS);

			return sb.ToString();
		}

	}
}
