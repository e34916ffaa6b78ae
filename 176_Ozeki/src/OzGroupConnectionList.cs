/*
 * A named list type for a connection group's members, an OzList of OzC.
 */
namespace Ozeki
{
	using global::System.Collections.Generic;

	public class OzGroupConnectionList : OzList<OzC>
	{
		public OzGroupConnectionList()
		{
		}

		public OzGroupConnectionList(List<OzC> list)
			: base(list)
		{
		}
	}
}
