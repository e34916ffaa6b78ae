namespace Ozeki {
	/// <summary>
	/// A filtered connection combobox for route selection:
	/// the current user is left out of the options and
	/// a "Use routing table" option is added at the top.
	/// </summary>
	public class OzGPC_ComboBox_Connection_ForRouteSelection
		: OzGPC_ComboBox_Connection_Filtered {
		#region - - - - - - Fields - - - - - -
		private string _currentUserID;
		#endregion - - - - - - Fields - - - - - -


		#region - - - - - - Constructors - - - - - -
		public OzGPC_ComboBox_Connection_ForRouteSelection() : base() {
		}
		#endregion - - - - - - Constructors - - - - - -


		#region - - - - - - GPC - - - - - -
		public override void IndexB(OzHttpRequestParams requestParams) {
			// Must be set before base.IndexB, which fills the combo and calls IsValidValue.
			_currentUserID = requestParams.Session.UserID;
			base.IndexB(requestParams);
		}
		#endregion - - - - - - GPC - - - - - -


		#region - - - - - - Overrides - - - - - -
		/// <summary>
		/// Compares connection IDs with the session's user ID, so the current user's own connection
		/// is excluded.
		/// </summary>
		protected override bool IsValidValue(string userID) {
			return userID != _currentUserID;
		}

		protected override void FillComboBox(OzC value = null) {
			base.FillComboBox(value);

			// Added after every refill because the base class clears all options; its null value
			// marks routing-table use.
			_connectionCombo.InsertOption(new OzGPC_Option("Use routing table", null, true), 0);
		}
		#endregion - - - - - - Overrides - - - - - -
	}
}
