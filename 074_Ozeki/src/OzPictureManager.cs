/*
 * Lazily created singleton that persists OzPicture records under the "Picture" name. It registers
 * itself as the default item manager for pictures.
 */
namespace Ozeki
{
    public class OzPictureManager : OzItemManager<OzPicture> 
    {
        private static readonly object _sync = new object();
        private static OzPictureManager _instance;
        public static OzPictureManager Instance
        {
            get
            {
                createInstance();
                return _instance;
            }
        }


        /// <summary>
        /// Double-checked creation under _sync: the inner check returns early if another thread
        /// already published the instance.
        /// </summary>
        private static void createInstance()
        {
            if (_instance != null)
                return;

            lock (_sync)
            {
                if (_instance != null)
                    return;

                OzPictureManager instance = new OzPictureManager();
                // Setup runs before the instance is published, so no thread can see it before
                // it is registered as the default manager.
                instance.setup();
                _instance = instance;
            }
        }

        /// <summary>
        /// The constructor is empty; the persistence work is done in setup.
        /// </summary>
        private OzPictureManager()
        {
        }

        /// <summary>
        /// Sets up persistence with the "CIO_" prefix, then registers this manager as the default
        /// for OzPicture.
        /// </summary>
        private void setup()
        {
            this.MakePersistent("AppData", "CRM", "Picture", "CIO_");
            OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzPicture), this, true);
        }
    }
}
