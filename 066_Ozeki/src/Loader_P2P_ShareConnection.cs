/*
 * Registers OzPowerShare as a selectable OzPowerChatBase type; this loader adds no features or
 * apps.
 */
namespace Ozeki
{
	/***********************/
	#region Loader_P2P_ShareConnection
	public class Loader_P2P_ShareConnection :OzLoader
		{
		public override void CreateTypes(object context)
			{
			OzTypeSelector_Reg<OzPowerChatBase>.RegisterType(typeof(OzPowerShare));
			}

		public override void CreateFeatures(object context)
			{
			}

		public override void CreateApps(object context)
			{
			}
		}
	#endregion Loader_P2P_ShareConnection
}
