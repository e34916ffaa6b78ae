/*
 * Makes install items whose link opens the InstallSolo action with the type's URL-encoded short
 * Name as typetoinstall, laid out in the given direction.
 */
using Ozeki;
using System;

namespace Ozeki
{
	public class OzGPC_PbxComponentInstallList : OzGPC_BlueInstallList
	{
		public OzGPC_PbxComponentInstallList(OzListItemType direction = OzListItemType.Horizontal)
			: base(direction)
		{
		}

		protected override OzGPC CreateInstallItem(Type type)
		{
			string url = "?a=InstallSolo&typetoinstall=" + CyneTraStrings.UrlEncode(type.Name);
			var result = new OzGPC_BlueInstallItem(type, url);
			return result;
		}
	}
}
