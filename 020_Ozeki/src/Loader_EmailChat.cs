/*
 * Registers the e-mail chat feature singleton with the feature manager; type and app creation do
 * nothing.
 */
using System;

namespace Ozeki
{
	public class Loader_EmailChat : OzLoader
	{
		public override void CreateTypes(Object context) { }

		public override void CreateFeatures(Object context)
		{
			OzFeatureManager.Instance.Add(OzFeatureEmailChat.Instance);
		}

		public override void CreateApps(Object context)
		{
		}
	}
}
