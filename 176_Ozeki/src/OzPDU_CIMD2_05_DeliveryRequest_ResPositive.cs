namespace Ozeki
{
	/// <summary>
	/// This class is for making Positive Response PDUs for a Delivery Request.
	/// </summary>
	public class OzPDU_CIMD2_05_DeliveryRequest_ResPositive : OzPDU_CIMD2_ResPositive
	{
		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_DeliveryRequest_ResPositive.
		/// </summary>
		public OzPDU_CIMD2_05_DeliveryRequest_ResPositive()
		{
			// Builds the Presence table only, for instances that are filled by parsing.
			Init();
		}

		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_DeliveryRequest_ResPositive, setting the Transaction number
		/// and Message Count.
		/// </summary>
		/// <param name="trn">Sets the Transaction number.</param>
		/// <param name="msgCount">Sets the Message Count.</param>
		public OzPDU_CIMD2_05_DeliveryRequest_ResPositive(
			string trn,
			int msgCount)
		{
			// Here Init() runs before the header is set, which is the reverse of the other
			// constructors.
			Init();
			SetPDUHeader(OC_DELIVERY_REQUEST_RESP, trn);
			// Count is always set, zero included: for example, a msgCount of 0 gives "0" and 12
			// gives "12".
			Count = msgCount.ToString();
		}

		/// <summary>
		/// Initializes the instance of OzPDU_CIMD2_DeliveryRequest_ResPositive.
		/// </summary>
		protected override void Init()
		{
			Presence = new System.Collections.Generic.Dictionary<string, string>();
			// Count is the only parameter, and it is optional.
			Presence.Add("Count", "O");
		}

		private string _count;

		#region Specific members

		/// <summary>
		/// Gets or sets the Message Count (Count) value in the PDU.
		/// </summary>
		public string Count
		{
			get 
			{
				if (getMember(_count, "Count") == string.Empty) 
				{
					return string.Empty; 
				}
				return _count; 
			}
			set { _count = value; }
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
			// A count other than 1 is only logged; Count is still read.
			if(Values.Length != 1)
			{
				OzLogger.Log(logSource, LogLevel.Warning, "For OzPDU_CIMD2_05_DeliveryRequest_ResPositive, the number of fields must be 1, not " + Values.Length.ToString());
			}

			Count = GetParameter(PARAMID_MESSAGE_COUNT, Values);

		}

		/// <summary>
		/// Converts the PDU to an string that can be sent to the server.
		/// </summary>
		/// <returns>An string to be sent to the server.</returns>
		public override string ToPDUString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			AddParameter(sb, PARAMID_MESSAGE_COUNT, Count);

			return sb.ToString();
		}
	}
}
