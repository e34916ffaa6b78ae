/*
 * Camera feature singleton. On initialize it makes the connection manager the default item manager
 * for camera connections. On type registration it places video connections under the general
 * connection type and camera devices under video connections, and gives video connections their
 * own type selector.
 */
namespace Ozeki
{
    [OzA_NiceTypeName("Camera")]
    public class OzFeatureCamera : OzFeature
    {
        #region Variables

        public static OzLogSource LogSourceGpc = OzLogSource.Create("Camera");

        private static readonly object _sync = new();

        private static OzFeatureCamera _instance;

        #endregion


        #region Feature

        protected override void DoInitialize()
        {
            // Set the default item manager
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzC_Camera), OzConnectionManager.Instance, true);
        }

        protected override void DoRegisterTypes()
        {
            OzEntityDescription<OzC_Video>.Get.TypeSelector = typeof(OzTypeSelector_C_Video);
            OzTypeSelector_Reg<OzC>.RegisterType(typeof(OzC_Video));
            OzTypeSelector_Reg<OzC_Video>.RegisterType(typeof(OzC_CameraDevice));
        }

        #endregion


        #region Constructor

        protected OzFeatureCamera()
        {

        }

        #endregion


        #region Singleton

        public static OzFeatureCamera Instance
        {
            get
            {
                // The outer test skips the lock once the instance exists; the inner test stops two
                // racing first callers from both constructing one.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzFeatureCamera();
                        }
                    }
                }

                return _instance;
            }
        }

        #endregion

    }
}
