namespace Ozeki
{
	/// <summary>
	/// This class is for making Request PDUs for a Cancel Message request.
	/// Transaction number must be set before sending to the SMSC.
	/// </summary>
	public class OzPDU_CIMD2_06_Operation_CancelMessage : OzPDU_CIMD2_Operation
	{
		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_CancelMessage.
		/// </summary>
		public OzPDU_CIMD2_06_Operation_CancelMessage() 
		{
			// Builds the Presence table only, for instances that are filled by parsing.
			init();
		}

		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_CancelMessage, setting the Transaction number,
		/// Service Centre Time Stamp, Recipient, and Cancel Mode.
		/// </summary>
		/// <param name="trn">Sets the Transaction number.</param>
		/// <param name="scts">Sets the Service Centre Time Stamp.</param>
		/// <param name="da">Sets the Recipient.</param>
		/// <param name="cm">Sets the Cancel Mode.</param>
		public OzPDU_CIMD2_06_Operation_CancelMessage(
			string trn,
			string scts,
			string da,
			int cm) : this(trn, scts, da, cm.ToString()) { }

		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_CancelMessage, setting the Transaction number,
		/// Service Centre Time Stamp, Recipient, and Cancel Mode.
		/// </summary>
		/// <param name="trn">Sets the Transaction number.</param>
		/// <param name="scts">Sets the Service Centre Time Stamp.</param>
		/// <param name="da">Sets the Recipient.</param>
		/// <param name="cm">Sets the Cancel Mode.</param>
		public OzPDU_CIMD2_06_Operation_CancelMessage(
			string trn,
			string scts,
			string da,
			string cm)
		{
			SetPDUHeader(OC_CANCEL_MESSAGE_REQ, trn);
			init();
			// Null or empty arguments leave their field unset. SCTS and DA are optional, so
			// leaving them out is allowed.
			if(!string.IsNullOrEmpty(scts)){ SCTS = scts; }
			if(!string.IsNullOrEmpty(da)){ DA = da; }
			if(!string.IsNullOrEmpty(cm)){ CM = cm; }
		}

		/// <summary>
		/// Initializes the instance of OzPDU_CIMD2_CancelMessage Request.
		/// </summary>
		private void init()
		{
			Presence = new System.Collections.Generic.Dictionary<string, string>();
			Presence.Add("SCTS", "O");
			Presence.Add("DA", "O");
			// CM is the only mandatory parameter. SCTS and DA are optional and may be left unset.
			Presence.Add("CM", "M");
		}

		private string _SCTS;
		private string _DA;
		private string _CM;

		#region Specific members

		/// <summary>
		/// Gets or sets Service Centre Time Stamp (SCTS) in the PDU.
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
		/// Gets or sets Cancel Mode (CM) value in the PDU.
		/// </summary>
		public string CM
		{
			get 
			{
				if (getMember(_CM, "CM") == string.Empty) 
				{
					return string.Empty; 
				}
				return _CM; 
			}
			set { _CM = value; }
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
			// A count other than 3 is only logged; all three fields are still read.
			if(Values.Length != 3)
			{
				OzLogger.Log(logSource, LogLevel.Warning, "For OzPDU_CIMD2_06_Operation_CancelMessage, the number of fields must be 3, not " + Values.Length.ToString());
			}

			SCTS = GetParameter(PARAMID_SERVICE_CENTRE_TIME_STAMP, Values);
			DA = GetParameter(PARAMID_DESTINATION_ADDRESS, Values);
			CM = GetParameter(PARAMID_CANCEL_MODE, Values);
		}

		/// <summary>
		/// Converts the PDU to an string that can be sent to the server.
		/// </summary>
		/// <returns>An string to be sent to the server.</returns>
		public override string ToPDUString()
		{

			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			// The output order is SCTS, then DA, then CM, and reordering these calls changes the
			// wire string.
			AddParameter(sb, PARAMID_SERVICE_CENTRE_TIME_STAMP, SCTS);
			AddParameter(sb, PARAMID_DESTINATION_ADDRESS, DA);
			AddParameter(sb, PARAMID_CANCEL_MODE, CM);

			return sb.ToString();
		}

	}

}
