namespace Ozeki
{
    /// <summary>
    /// Declaration of Ozeki Module loader
    /// </summary>
    public class Loader_Database_Export : OzLoader
    {
        /// <summary>
        /// Install the module on desired Ozeki components 
        /// </summary>
        /// <param name="context">Registration context of the Ozeki Module Loader</param>
        public override void CreateTypes(object context)
        {
            
        }
        /// <summary>
        /// Registers export through the feature list; CreateTypes and CreateApps stay empty because
        /// this module adds no data types or applications.
        /// </summary>
        public override void CreateFeatures(object context)
        {
            // Adds the single shared export instance, so every caller refers to the same feature
            // object.
            OzFeatureManager.Instance.Add( OzFeatureSQLExport.Instance );
        }
        public override void CreateApps(object context)
        {
        }
    }
}
