/*
 * Offers each local IP address, as a string, as a checkbox choice for an OzPbxAddressList setting.
 */
using System.Collections.Concurrent;
using Ozeki.Media;
using System;
using System.Linq;

namespace Ozeki.PBX
{
	/// <summary>
	/// pbx_address1,
	/// </summary>
	public class OzGPC_GeneratedCheckBox_PbxAddress : OzGPC_CheckBoxList<OzPbxAddressList, string>
	{
		public OzGPC_GeneratedCheckBox_PbxAddress()
			:
			base(Ozeki.OzNetworkInfo.Instance.GetIPAddresses().Select(addr => addr.ToString()).ToList(), 1, false)
		{
		}

		/// <summary>
		/// Re-reads the addresses. First throws if the named address is no longer present.
		/// </summary>
		public override string AddParam(string cbName)
		{
			return Ozeki.OzNetworkInfo.Instance.GetIPAddresses().Select(addr => addr.ToString()).Where(addr => addr.Equals(cbName)).First();
		}
	}
}
