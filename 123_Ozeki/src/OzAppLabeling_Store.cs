/*
 * Supplies fixed brand, product, contact and description texts for the store application through a
 * lazily created singleton, plus a version string computed once from
 * OzFeatureMyComputer.MasterVersion and then cached. The singleton is passed to the store's About
 * page and read by the update page for its version text.
 */
using System;
using Ozeki.Common;
using Ozeki.Ext.Installer;
using Ozeki.Gui;

namespace Ozeki
{
    /// <summary>
    /// Provides product application labels for marketing
    /// </summary>
    public class OzAppLabeling_Store : OzAppLabeling
    {
        /// <summary>
        /// An object used for locking.
        /// </summary>
        private static readonly object _sync = new object();

        /// <summary>
        /// Backing field for the Version property.
        /// </summary>
        private string _version;

        private OzAppLabeling_Store() { }

        /// <summary>
        /// Static instance.
        /// </summary>
        private static OzAppLabeling_Store _instance;

        public override string BrandName
        {
            get { return "OZEKI"; }
        }

        public override string ProductName
        {
            get { return "Store"; }
        }

        public override Type AppType
        {
            // Ties these labels to the store app type, OzAppStore.
            get { return typeof(OzAppStore); }
        }

        public override string Version
        {
            get
            {
                // A null field means the version is not yet computed. The first call formats
                // MasterVersion with ToString(3), and every later call returns that same string
                // without reading MasterVersion again.
                if (_version != null) return _version;

                _version = OzFeatureMyComputer.MasterVersion.ToString(3);
                return _version;
            }
        }

        public override string Website
        {
            get { return "www.ozeki.example"; }
        }

        public override string Email
        {
            get { return "info@evdano.example"; }
        }

        public override string ProductDescription
        {
            get { return "The Ozeki Store is an online store for purchasing and downloading software applications and mobile apps for computing devices. Most apps run on all platforms such as laptops, desktop PC's, embedded computers, robots, smart devices and mobile phones."; }
        }

        public static OzAppLabeling_Store Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test inside the lock stops two threads that both saw null from
                // each constructing one.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAppLabeling_Store();
                        }
                    }
                }

                return _instance;
            }
        }

    }
}
