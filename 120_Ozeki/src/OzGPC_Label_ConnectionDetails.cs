namespace Ozeki {
    /// <summary>
	/// PLEASE NOTE, THIS IS AN ARCHIVED FUNTION, YOU SHOULD USE
	/// OzGPC_HyperLink_DetailsPage
	/// It creates a hyperlink for a Connection's details page,
	/// for instance the Connection TYPE and Name is "Modem ozeki_01", the link is 
	/// "/administrator/connection" with the Label tag as the Connection's Name 
	/// <para>Examples:
	/// <example>
	/// OzGPC_Label_ConnectionDetails connection = new OzGPC_Label_ConnectionDetails(connectionItem);
	/// this.Items.Add("Connection", connection);
	/// </example>
	/// </para>
	/// </summary>
	public class OzGPC_Label_ConnectionDetails
		: OzGPC_HyperLink_DetailsPage {
		#region - - - - - - Constructors - - - - - -
		/// <summary>
		/// Kept for existing callers; all behaviour comes from the base details hyperlink.
		/// </summary>
		public OzGPC_Label_ConnectionDetails()
			: base() {
		}

		public OzGPC_Label_ConnectionDetails(OzC connection)
			: base(connection) {
		}
		#endregion - - - - - - Constructors - - - - - -
	}
}
