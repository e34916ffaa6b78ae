/*
 * Registers the Windows Lego image factory during type creation; feature and app creation add
 * nothing.
 */
using Ozeki.Ext.HW.Lego;

namespace Ozeki
{
	public class Loader_Lego_Windows : OzLoader
	{
		public override void CreateTypes(object context)
		{
			OzLegoImageFactory_Windows.TakeOver();
		}

		public override void CreateFeatures(object context)
		{
		}

		public override void CreateApps(object context)
		{
		}
	}
}
