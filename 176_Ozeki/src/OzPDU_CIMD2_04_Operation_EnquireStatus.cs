namespace Ozeki
{
	/// <summary>
	/// This class is for making Request PDUs for a Enquire Status request.
	/// Transaction number must be set before sending to the SMSC.
	/// </summary>
	public class OzPDU_CIMD2_04_Operation_EnquireStatus : OzPDU_CIMD2_Operation
	{
		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_EnquireStatus.
		/// </summary>
		public OzPDU_CIMD2_04_Operation_EnquireStatus() 
		{
			init();
		}

		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_EnquireStatus.
		/// </summary>
		/// <param name="trn">Sets the Transaction number.</param>
		/// <param name="da">Sets the Recipient.</param>
		/// <param name="scts">Sets the Service Centre Timestamp.</param>
		public OzPDU_CIMD2_04_Operation_EnquireStatus(
			string trn,
			string da,
			string scts)
		{
			// Header first, then a fresh Presence table. Null or empty arguments leave their field
			// unset.
			SetPDUHeader(OC_ENQUIRE_MESSAGE_STATUS_REQ, trn);
			init();
			if(!string.IsNullOrEmpty(da)){ DA = da; }
			if(!string.IsNullOrEmpty(scts)){ SCTS = scts; }
		}

		/// <summary>
		/// Initializes the instance of OzPDU_CIMD2_EnquireStatus Request.
		/// </summary>
		private void init()
		{
			// Both DA and SCTS are mandatory for this request.
			Presence = new System.Collections.Generic.Dictionary<string, string>();
			Presence.Add("DA", "M");
			Presence.Add("SCTS", "M");
		}
		private string _DA;
		private string _SCTS;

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

		/// <summary>
		/// Converts the PDU to an string that can be sent to the server.
		/// </summary>
		/// <returns>An string to be sent to the server.</returns>
		public override string ToPDUString()
		{

			System.Text.StringBuilder sb = new System.Text.StringBuilder();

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
				OzLogger.Log(logSource, LogLevel.Warning, "For OzPDU_CIMD2_04_Operation_EnquireStatus, the number of fields must be 2, not " + Values.Length.ToString());
			}

			DA = GetParameter(PARAMID_DESTINATION_ADDRESS, Values);
			SCTS = GetParameter(PARAMID_SERVICE_CENTRE_TIME_STAMP, Values);
		}

	}

}
