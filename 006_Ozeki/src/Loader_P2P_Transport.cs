using Ozeki.Libs.Win32;
using Ozeki.Libs.Rsos;
using Ozeki.Libs.Oml;

namespace Ozeki
{
	public class Loader_P2P_Transport : OzLoader
	{
		public override void CreateTypes(object context)
		{
		}

		/// <summary>
		/// Registers the P2P transport feature singleton with the feature manager; this plugin adds
		/// no types or apps of its own.
		/// </summary>
		public override void CreateFeatures(object context)
		{
			// features that provide functionality with the plugin installed i.e. features
			OzFeatureManager.Instance.Add(OzFeatureP2PTransport.Instance);
		}

		public override void CreateApps(object context)
		{
			// apps that add user interface
		}
	}
}
