/*
 * Hooks the audio-video pieces into shared singletons by installing the JPEG receiver factory,
 * adding the MJPEG stream filter to the web GUI and registering the camera feature.
 */
namespace Ozeki
{
    /// <summary>
    /// Loader to create types and features
    /// </summary>
    public class Loader_AvBase : OzLoader
    {
        public override void CreateTypes(object context)
        {
            OzMJPEGVideoReceiverFactory_Jpeg.Install();
        }

        public override void CreateFeatures(object context)
        {
            OzWebserverGui.Instance.AddFilter(OzHttpRequestFilterStatic_MJPEGStream.Instance);
            // Makes the all-AV feature depend on the camera feature.
            OzFeature_All_AV.Instance.AddDependency(OzFeatureCamera.Instance);
            OzFeatureManager.Instance.Add(OzFeatureCamera.Instance);
        }

        public override void CreateApps(object context)
        {
        }
    }
}
