/*
 * Hooks the PBX into loader startup, where only the feature step does work: it adds the PBX
 * feature singleton to the feature manager.
 */
using Ozeki;
using Ozeki.Common;
using System.ComponentModel.Composition;
using System.Net.Mail;
using System.Web;

namespace Ozeki
{
	public class Loader_PbxMain : OzLoader
	{
		public override void CreateTypes(object context)
		{
		}

		public override void CreateFeatures(object context)
		{
			OzFeatureManager.Instance.Add(OzFeaturePBX.Instance);
		}

		public override void CreateApps(object context)
		{
		}
	}
}
