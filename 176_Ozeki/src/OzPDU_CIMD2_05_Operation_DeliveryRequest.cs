namespace Ozeki
{
	/// <summary>
	/// This class is for making Request PDUs for a Delivery Request.
	/// Transaction number must be set before sending to the SMSC.
	/// </summary>
	public class OzPDU_CIMD2_05_Operation_DeliveryRequest : OzPDU_CIMD2_Operation
	{
		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_DeliveryRequest.
		/// </summary>
		public OzPDU_CIMD2_05_Operation_DeliveryRequest() 
		{
			// Builds the Presence table only, for instances that are filled by parsing.
			init();
		}

		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_DeliveryRequest, setting the Transaction number.
		/// </summary>
		/// <param name="trn">Sets the Transaction number.</param>
		public OzPDU_CIMD2_05_Operation_DeliveryRequest(
			string trn) : this(trn, 1) { }

		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_DeliveryRequest, setting the Transaction number and Mode.
		/// </summary>
		/// <param name="trn">Sets the Transaction number.</param>
		/// <param name="mode">Sets the Mode.</param>
		public OzPDU_CIMD2_05_Operation_DeliveryRequest(
			string trn,
			int mode)
		{
			SetPDUHeader(OC_DELIVERY_REQUEST_REQ, trn);
			init();
			// Mode is always set from the integer, for example 2 gives "2", so it is never empty
			// after this constructor.
			Mode = mode.ToString();
		}

		/// <summary>
		/// Initializes the instance of OzPDU_CIMD2_DeliveryRequest Request.
		/// </summary>
		private void init()
		{
			Presence = new System.Collections.Generic.Dictionary<string, string>();
			Presence.Add("Mode", "O");
		}

		private string _mode;


		#region Specific members

		/// <summary>
		/// Gets or sets Delivery Request Mode (Mode) value in the PDU.
		/// </summary>
		public string Mode
		{
			get 
			{
				if (getMember(_mode, "Mode") == string.Empty) 
				{
					return string.Empty; 
				}
				return _mode; 
			}
			set { _mode = value; }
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
			// A count other than 1 is only logged; Mode is still read.
			if(Values.Length != 1)
			{
				OzLogger.Log(logSource, LogLevel.Warning, "For OzPDU_CIMD2_05_Operation_DeliveryRequest, the number of fields must be 1, not " + Values.Length.ToString());
			}
			Mode = GetParameter(PARAMID_DELIVERY_REQUEST_MODE, Values);
		}

		/// <summary>
		/// Converts the PDU to an string that can be sent to the server.
		/// </summary>
		/// <returns>An string to be sent to the server.</returns>
		public override string ToPDUString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			AddParameter(sb, PARAMID_DELIVERY_REQUEST_MODE, Mode);

			return sb.ToString();
		}
	}
}
