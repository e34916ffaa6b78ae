/*
 * A managed item whose lazily created Data list holds one row's cell values in column order.
 */
using System.Collections.Generic;

namespace Ozeki
{
	public class OzGridRow : OzManagedItem
	{
		private	List<object> _data;

		public List<object> Data
		{
			get
			{ return _data ?? (_data = new List<object>()); }
		}
	}
}
