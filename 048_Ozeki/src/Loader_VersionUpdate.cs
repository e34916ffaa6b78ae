/*
 * Registers the version-update feature with the feature manager during loading. No types and no
 * apps are created.
 */
using Ozeki;

namespace Ozeki
{
    public class Loader_VersionUpdate : OzLoader
    { // Loader_VersionUpdate
        public override void CreateTypes(object context)
        { // CreateTypes
        } //CreateTypes

        public override void CreateFeatures(object context)
        { // CreateFeatures
            OzFeatureManager.Instance.Add(OzFeatureVersionUpdate.Instance);
        } //CreateFeatures

        public override void CreateApps(object context)
        { // CreateApps
        } //CreateApps
    } //  Loader_VersionUpdate
} // Ozeki
