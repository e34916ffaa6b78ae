namespace Ozeki {
    /// <summary>
	/// ComboBox to select an OzContent item.
	/// </summary>
	public class OzGPC_ComboBoxContentTemplate
		: OzGPC_ComboBox4ItemManager<OzContent> {
		#region - - - - - - Constructors - - - - - -
		/// <summary>
		/// Item picker fed by the content manager.
		/// </summary>
		public OzGPC_ComboBoxContentTemplate()
			: base(OzContentManager.Instance, "") {
		}
		#endregion - - - - - - Constructors - - - - - -
	}
}
