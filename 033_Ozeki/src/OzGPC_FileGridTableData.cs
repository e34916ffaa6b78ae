namespace Ozeki
{
	/// <summary>
	/// This (pregenerated) GPC supports containing other GPCs.
	/// It renders a table data (td) element containing other elements, and usable in grid tables.
	/// </summary>
	[OzA_Model(typeof(OzGPC_FileGridTableData_Model), "FileGridTableData")]
	public class OzGPC_FileGridTableData : OzGPC_GridTableData
	{
    #region Constructors
		/// <summary>
		/// Creates a new instance of OzGPC_FileGridTableData.
		/// </summary>
		/// <param name="cell">
		/// Contains the GPCs of the grid cell.
		/// </param>
		public OzGPC_FileGridTableData(OzGridCell cell)
      : base(cell)
    {
    }
    #endregion Constructors
    
	}
}
