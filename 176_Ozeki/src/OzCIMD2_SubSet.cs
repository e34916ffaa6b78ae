namespace Ozeki
{
	/// <summary>
	/// This class is for making Negative Response PDUs for a Set request.
	/// </summary>
	public class OzPDU_CIMD2_08_Set_ResNegative : OzPDU_CIMD2_ResNegative
	{
		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_08_Set_ResNegative.
		/// </summary>
		public OzPDU_CIMD2_08_Set_ResNegative() {}

		/// <summary>
		/// The error code and text are handed to the base together with the fixed "58" used for
		/// this reply.
		/// </summary>
		public OzPDU_CIMD2_08_Set_ResNegative(
			string trn,
			int ec,
			string et) : base("58", trn, ec, et) {}

	}

	/// <summary>
	/// This class is for making Positive Response PDUs for a Set request.
	/// </summary>
	public class OzPDU_CIMD2_08_Set_ResPositive : OzPDU_CIMD2_ResPositive
	{
		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_08_Set_ResPositive.
		/// </summary>
		public OzPDU_CIMD2_08_Set_ResPositive() { }

		/// <summary>
		/// Creates an instance of OzPDU_CIMD2_08_Set_ResPositive, setting the Transaction number.
		/// </summary>
		/// <param name="trn">Sets the Transaction number.</param>
		public OzPDU_CIMD2_08_Set_ResPositive(string trn)
		{
			SetPDUHeader(OC_SET_MESSAGE_RESP, trn);
		}
	}

	/// <summary>
	/// Request PDU carrying a single mandatory Password parameter.
	/// </summary>
	public class OzPDU_CIMD2_08_Operation_Set : OzPDU_CIMD2_Operation
	{
		public OzPDU_CIMD2_08_Operation_Set()
		{
			init();
		}

		public OzPDU_CIMD2_08_Operation_Set(
			string trn,
			string newPassword)
		{
			// Header first, then a fresh Presence table. A null or empty password leaves Password
			// unset.
			SetPDUHeader(OC_SET_MESSAGE_REQ, trn);
			init();
			if (!string.IsNullOrEmpty(newPassword)) { Password = newPassword; }
		}

		/// <summary>
		/// Initializes the instance of OzPDU_CIMD2_08_Set Request.
		/// </summary>
		private void init()
		{
			Presence = new System.Collections.Generic.Dictionary<string, string>();
			Presence.Add("Password", "M");
		}

		private string _password;

		#region Specific members

		/// <summary>
		/// Gets or sets Password value in the PDU.
		/// </summary>
		public string Password
		{
			get 
			{
				if (getMember(_password, "Password") == string.Empty) 
				{
					return string.Empty; 
				}
				return _password; 
			}
			set { _password = value; }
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
			// A count other than 1 is only logged; Password is still read.
			if(Values.Length != 1)
			{
				OzLogger.Log(logSource, LogLevel.Warning, "For OzPDU_CIMD2_01_Operation_LoginRequest, the number of fields must be 1, not " + Values.Length.ToString());
			}

			Password = GetParameter(PARAMID_PASSWORD, Values);
		}

		/// <summary>
		/// Converts the PDU to an string that can be sent to the server.
		/// </summary>
		/// <returns>An string to be sent to the server.</returns>
		public override string ToPDUString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			AddParameter(sb, PARAMID_PASSWORD, Password);

			return sb.ToString();
		}

	}
}
