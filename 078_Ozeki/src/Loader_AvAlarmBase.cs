/*
 * Registers nothing, because all three loader overrides have empty bodies.
 */
namespace Ozeki
{
	public class Loader_AvAlarmBase : OzLoader
	{
		public override void CreateTypes(object context) 
		{
		}

		public override void CreateFeatures(object context)
		{
		}

		public override void CreateApps(object context)
		{
		}
	}
}
