/*
 * Hooks serial-port support into loading: the feature stage adds the configuration page to the
 * home page list and registers the serial-ports feature.
 */
namespace Ozeki
{
	public class Loader_HW_Serial : OzLoader
	{
		public override void CreateTypes(object context)
		{
		}

		public override void CreateFeatures(object context)
		{
			Page_ControlPanel_Home.CustomPageList.Add(typeof(Page_SerialPortConfig));

			OzFeatureManager.Instance.Add(OzFeatureSerialPorts.Instance);

		}

		public override void CreateApps(object context)
		{
		}
	}
}
