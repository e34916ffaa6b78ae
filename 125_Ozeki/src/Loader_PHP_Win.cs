namespace Ozeki
{
    /// <summary>
    /// Unpacks the embedded PHP runtime beside the executable at start; the resource manager logs
    /// to its log source.
    /// </summary>
    public class Loader_PHP_Win : OzLoader
    {
        public static OzLogSource LogSource = OzLogSource.Create("PHP");

        public override void CreateTypes(object context)
        {
            OzPHP_ResourceManager.UnpackResources();
        }

        public override void CreateFeatures(object context)
        {
        }

        public override void CreateApps(object context)
        {
        }
    }
}
