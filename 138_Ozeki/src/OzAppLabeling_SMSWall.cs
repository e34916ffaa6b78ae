/*
 * Supplies the SMS Wall's brand, product, version, contact and icon text to the framework by
 * overriding the labeling base class, and exposes one lazily created shared instance for pages to
 * use. Version is built once from the machine's master version and then served from a cache.
 */
using System;
using Ozeki.Ext.System;

namespace Ozeki
{
    /// <summary>
    /// Branding and product details. Page_About receives this instance from CreatePages.
    /// </summary>
    public class OzAppLabeling_SMSWall : OzAppLabeling
    {
        #region OzAppLabeling members

        /// <summary>
        /// Stays null until Version is first read, and then holds the formatted text for every
        /// later read.
        /// </summary>
        private String _version;

        public override String BrandName
        {
            get
            {
                return "NORTHLIGHT";
            }
        }

        public override String ProductName
        {
            get { return "SMS Wall"; }
        }

        public override Type AppType
        {
            get { return typeof (OzAppSMSWall); }
        }

        public override String Version
        {
            get
            {
                if (_version != null)
                {
                    return _version;
                }
                // Formatted with ToString(3) and cached, so later reads skip the lookup and
                // formatting.
                _version = OzFeatureMyComputer.MasterVersion.ToString(3);
                return _version;
            }
        }

        public override String Website
        {
            get { return "www.northlight.example"; }
        }

        public override String Email
        {
            get { return "info@northlight.example"; }
        }

        public override string ProductDescription
        {
            get
            {
                // The returned text contains the CR/LF pairs and the leading spaces exactly as
                // they appear in the literal.
                return "SMS Wall can be used to display SMS text messages with a projector or on an LCD TV. It makes it easy for your audience to share information\r\n                    or ask questions. It is often used on conferences and on other events. This Text to Screen software is also perfect for operation centers,\r\n                    central commands and control facilities where incoming information needs to be displayed on a projected screen.";
            }
        }

        public override String Icon
        {
            // Points at the app's own icon constant, so the labeling and the app always show the
            // same file.
            get { return OzAppSMSWall.Desktop_icon; }
        }

        #endregion

        private static readonly object _sync = new object();

        private static OzAppLabeling_SMSWall _instance;

        /// <summary>
        /// Uses double-checked locking. The outer check skips the lock once the instance exists,
        /// and the inner check stops two threads that both saw null from each creating an instance.
        /// </summary>
        public static OzAppLabeling_SMSWall Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAppLabeling_SMSWall();
                        }
                    }
                }

                return _instance;
            }
        }
    }
}
