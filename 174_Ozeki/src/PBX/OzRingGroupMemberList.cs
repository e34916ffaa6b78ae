/*
 * List of ring group members, each an extension that has a number.
 */
using System.Collections.Generic;

namespace Ozeki.PBX
{
	public class OzRingGroupMemberList : List<IOzPbxExtensionWithNumber>
	{
		public OzRingGroupMemberList()
		{
		}

		public OzRingGroupMemberList(List<IOzPbxExtensionWithNumber> list)
		{
			AddRange(list);
		}
	}
}
