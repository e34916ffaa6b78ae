/*
 * String list used for the PBX address checkbox selections, built empty or from a given list.
 */
using System.Collections.Generic;

namespace Ozeki.PBX
{
	/// <summary>
	/// Pbx address list
	/// </summary>
	public class OzPbxAddressList : Ozeki.OzList<string>
	{
		public OzPbxAddressList()
		{
		}

		public OzPbxAddressList(List<string> list)
			:
			base(list)
		{
		}
	}
}
