/*
 * Exposes the camera feature as a lazily created singleton; initializing it makes the connection
 * manager the default item manager for camera items.
 */
namespace Ozeki
{
    /// <summary>
    /// Feature which registers camera items
    /// </summary>
    [OzA_NiceTypeName("Camera")]
    public class OzFeatureCamera : OzFeature
    {
        public static OzLogSource LogSourceGpc = OzLogSource.Create("Camera");

        /// <summary>
        /// Registers camera type
        /// </summary>
        protected override void DoInitialize()
        {
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzC_Camera), OzConnectionManager.Instance, true);
        }

        private static readonly object _sync = new object();
        private static OzFeatureCamera _instance;

        /// <summary>
        /// Get instance of this feature, Singleton pattern
        /// </summary>
        public static OzFeatureCamera Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        // The second null test inside the lock stops two threads that both passed
                        // the first test from each creating an instance.
                        if (_instance == null)
                        {
                            _instance = new OzFeatureCamera();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// A protected constructor leaves creation to Instance and to subclasses.
        /// </summary>
        protected OzFeatureCamera() { }
    }
}
