namespace Ozeki {
    /// <summary>
	/// Connection version of the ControlTableItem with icon for the connection type
	/// and connection status item.
	/// </summary>
	public class OzControlTableItem_C
		: OzControlTableItem {
		#region - - - - - - Inner data - - - - - -
		/// <summary>
		/// Icon identifier for the connection type, set by callers.
		/// </summary>
		public string Icon;
		#endregion - - - - - - Inner data - - - - - -


		#region - - - - - - Constructors - - - - - -
		public OzControlTableItem_C() : base() {
		}
		#endregion - - - - - - Constructors - - - - - -
	}
}
