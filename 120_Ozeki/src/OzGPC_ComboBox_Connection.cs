/*
 * Offers the connection manager's items in a combo box for picking one OzC.
 */
namespace Ozeki {
	public class OzGPC_ComboBox_Connection
		: OzGPC_ComboBox4ItemManager<OzC> {
		#region - - - - - - Constructors - - - - - -
		public OzGPC_ComboBox_Connection()
			: base(OzConnectionManager.Instance, "") {
		}
		#endregion - - - - - - Constructors - - - - - -
	}
}
