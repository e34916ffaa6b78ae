namespace Ozeki
{
	/// <summary>
	/// This class is for making Positive Response PDUs for a Enquire Status request.
	/// </summary>
	public class OzPDU_CIMD2_04_EnquireStatus_ResPositive : OzPDU_CIMD2_03_SubmitMessage_ResPositive
	{
		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_EnquireStatus_ResPositive.
		/// </summary>
		public OzPDU_CIMD2_04_EnquireStatus_ResPositive() {}

		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_EnquireStatus_ResPositive.
		/// </summary>
		/// <param name="trn">Sets the Transaction number.</param>
		/// <param name="da">Sets the Recipient.</param>
		/// <param name="scts">Sets the Service Centre Timestamp.</param>
		/// <param name="sc">Sets the Message Status.</param>
		/// <param name="sec">Sets the Status Error Code.</param>
		/// <param name="dt">Sets the Message Discharge Time.</param>
		public OzPDU_CIMD2_04_EnquireStatus_ResPositive(
			string trn,
			string da,
			string scts,
			string sc,
			string sec,
			string dt)
		{
			// SetPDUHeader overwrites whatever header the implicit base constructor set. Init() is
			// then run again and rebuilds Presence from scratch.
			SetPDUHeader(OC_ENQUIRE_MESSAGE_STATUS_RESP, trn);
			Init();
			if(!string.IsNullOrEmpty(da)) { DA = da; }
			if(!string.IsNullOrEmpty(scts)) { SCTS = scts; }
			if(!string.IsNullOrEmpty(sc)) { SC = sc; }
			if(!string.IsNullOrEmpty(sec)) { SEC = sec; }
			if(!string.IsNullOrEmpty(dt)) { DT = dt; }
		}

		/// <summary>
		/// Initializes the instance of OzPDU_CIMD2_EnquireStatus_ResPositive.
		/// </summary>
		protected override void Init()
		{
			// This replaces the base table rather than adding to it, so DA and SCTS are listed
			// again. Because the base constructor calls the virtual Init, this override also runs
			// during base construction.
			Presence = new System.Collections.Generic.Dictionary<string, string>();
			Presence.Add("DA", "M");
			Presence.Add("SCTS", "M");
			Presence.Add("SC", "M");
			Presence.Add("SEC", "O");
			Presence.Add("DT", "M");
		}

		private string _SC;
		private string _SEC;
		private string _DT;

		#region Specific members

		/// <summary>
		/// Gets or sets Message Status (SC) value in the PDU.
		/// </summary>
		public string SC
		{
			get 
			{
				if (getMember(_SC, "SC") == string.Empty) 
				{
					return string.Empty; 
				}
				return _SC; 
			}
			set { _SC = value; }
		}

		/// <summary>
		/// Gets or sets Status Error Code (SEC) value in the PDU.
		/// </summary>
		public string SEC
		{
			get 
			{
				if (getMember(_SEC, "SEC") == string.Empty) 
				{
					return string.Empty; 
				}
				return _SEC; 
			}
			set { _SEC = value; }
		}

		/// <summary>
		/// Gets or sets Message Discharge Time (DT) value in the PDU.
		/// </summary>
		public string DT
		{
			get 
			{
				if (getMember(_DT, "DT") == string.Empty) 
				{
					return string.Empty; 
				}
				return _DT; 
			}
			set { _DT = value; }
		}
		#endregion Specific members

		/// <summary>
		/// Converts the PDU to an string that can be sent to the server.
		/// </summary>
		/// <returns>An string to be sent to the server.</returns>
		public override string ToPDUString() 
		{			
			// The result starts with the base output (DA, then SCTS), and SC, SEC and DT are
			// appended after it.
			System.Text.StringBuilder sb = new System.Text.StringBuilder(base.ToPDUString());

			AddParameter(sb, PARAMID_STATUS_CODE, SC);
			AddParameter(sb, PARAMID_STATUS_ERROR_CODE, SEC);
			AddParameter(sb, PARAMID_DISCHARGE_TIME, DT);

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
			// A count other than 5 is only logged; all five fields are still read.
			if(Values.Length != 5)
			{
				OzLogger.Log(logSource, LogLevel.Warning, "For OzPDU_CIMD2_04_EnquireStatus_ResPositive, the number of fields must be 5, not " + Values.Length.ToString());
			}

			DA = GetParameter(PARAMID_DESTINATION_ADDRESS, Values);
			SCTS = GetParameter(PARAMID_SERVICE_CENTRE_TIME_STAMP, Values);
			SC = GetParameter(PARAMID_STATUS_CODE, Values);
			SEC = GetParameter(PARAMID_STATUS_ERROR_CODE, Values);
			DT = GetParameter(PARAMID_DISCHARGE_TIME, Values);
		}
	}
}
