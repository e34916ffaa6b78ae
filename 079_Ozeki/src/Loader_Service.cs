namespace Ozeki
{
    /// <summary>
    /// Registers nothing. Each override is an empty hook.
    /// </summary>
    public class Loader_Service : OzLoader
    {
        /// <summary>
        /// Adding custom managed types.
        /// </summary>
        public override void CreateTypes(object context)
        {
        }

        /// <summary>
        /// Adding custom managed features.
        /// </summary>
        public override void CreateFeatures(object context)
        {
        }

        /// <summary>
        /// Adding custom managed apps.
        /// </summary>
        public override void CreateApps(object context)
        {
        }
    }
}
