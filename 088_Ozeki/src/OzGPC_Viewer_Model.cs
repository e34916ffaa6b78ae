using System;
using System.Collections.Generic;

using Ozeki.Common;


namespace Ozeki
{
	/// <summary>
	/// Object Tree Viewer legacy compatible model.
	/// </summary>
	public class OzGPC_Viewer_Model : OzGPC_Model
	{
		/// <summary>
		/// Table header.
		/// </summary>
		public OzGPC_List Header { get; set; }

		/// <summary>
		/// Table rows.
		/// </summary>
		public List<OzGPC_TableRow> TableRows { get; set; }

		/// <summary>
		/// Visits the header first, then the rows. Returning true stops the walk, so rows are not
		/// visited once the header search reports true.
		/// </summary>
		public override bool IndexChildren(Func<OzGPC, bool> function)
		{
			if (IndexChildren(Header, function))
				return true;
			return IndexChildren(TableRows, function);
		}
	}
}
