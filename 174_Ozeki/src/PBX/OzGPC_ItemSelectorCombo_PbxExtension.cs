/*
 * Form parser for ring group members. It lets the base selector parse the chosen items, then keeps
 * only extensions with a number that are not ring groups themselves, and returns them as an
 * OzRingGroupMemberList.
 */
using Ozeki;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki.PBX
{
	public class OzGPC_ItemSelectorCombo_PbxExtension : OzGPC_ItemSelectorCombo<OzC>
	{
		public override bool TryParse(OzHttpRequestParams request, object sender, Dictionary<string, string> from, object obj, OzPropertyTreeItem reflection, out object to, List<OzInvalidValue> invalidValues)
		{
			base.TryParse(request, sender, from, obj, reflection, out to, invalidValues);
			var list = new OzRingGroupMemberList();
			list.AddRange(((OzList<OzC>)to).Where(x => x is IOzPbxExtensionWithNumber && !(x is OzC_PbxExtension_RingGroup)).Select(x => (IOzPbxExtensionWithNumber)x).ToList());

			to = list;
			return true;
		}
	}
}
