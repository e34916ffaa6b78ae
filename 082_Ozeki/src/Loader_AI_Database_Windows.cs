using System.Net.Sockets;

namespace Ozeki
{
    /// <summary>
    /// This class is used by the system to initialize the managers in the Ozeki namespace.
    /// </summary>
    public class Loader_AI_Database_Windows : OzLoader
    {
        public override void CreateTypes(object context)
        {
        }
        public override void CreateFeatures(object context)
        {
            // Adds the single shared feature instance, so repeated loader calls always hand over
            // the same object.
            OzFeatureManager.Instance.Add(OzFeatureAIDatabaseWindows.Instance);
        }
        public override void CreateApps(object context)
        {
        }
    }
}
