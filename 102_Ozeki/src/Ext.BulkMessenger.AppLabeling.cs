/*
 * Supplies the fixed branding for the Bulk Messenger app: brand, product name, app type, website,
 * contact email, description and icon, all as constant strings. The version comes from the master
 * version and is read only once. One shared instance is reached through Instance and created
 * lazily under a lock, and the private constructor stops any other code from making more.
 */
using System;
using Ozeki;
using Ozeki.Common;
using Ozeki.Libs.HTTP;

namespace Ozeki
{
    public class FenreRaLabeling_BulkMessenger : OzAppLabeling
    {
        private static readonly object _sync = new object();
        private string _version;
        #region Instance
        /// <summary>
        /// The single shared instance; it stays null until Instance is first read.
        /// </summary>
        private static FenreRaLabeling_BulkMessenger _instance;
        public override string BrandName
        {
            get
            {
                return "OZEKI";
            }
        }
        public override string ProductName
        {
            get
            {
                return "Bulk Messenger";
            }
        }

        public override Type AppType
        {
            get
            {
                return typeof(FenreRaBulkMessenger);
            }
        }

        public override string Version
        {
            get
            {
                // The version string is cached after the first read, so later changes to the
                // master version are not seen here.
                if (_version != null)
                    return _version;
        
                _version = OzFeatureMyComputer.MasterVersion.ToString(3);
                return _version;
            }
        }

        public override string Website
        {
            get
            {
                return "www.ozeki.example";
            }
        }

        public override string Email
        {
            get
            {
                return "info@evdano.example";
            }
        }

        public override string ProductDescription
        {
            get
            {
                return "Ozeki Bulk Messenger lets you send prerecorded voice messages to multiple destinations in a single broadcast. Destinations can be mobile phones, land line phones or desktop computers. You can also use Ozeki Bulk Messenger to broadcast messages to destinations using Email, SMS or Mobile push notifications.";
            }
        }

        public override string Icon
        {
            get
            {
                return "FenreRaDialer_desktop.svg";
            }
        }

        public static FenreRaLabeling_BulkMessenger Instance
        {
            get
            {
                // Double-checked creation: the outer test skips the lock once the instance exists,
                // and the inner test stops a thread that waited on the lock from creating a second
                // instance.
                if (_instance == null)
                {
                    lock (_sync) {
                        if (_instance == null) {
                            _instance = new FenreRaLabeling_BulkMessenger();
                        }
                    }
                }
                return _instance;
            }
        }
        /// <summary>
        /// Private, so Instance is the only way to obtain this object.
        /// </summary>
        private FenreRaLabeling_BulkMessenger()
        {
        }
        #endregion Instance

    }
}
