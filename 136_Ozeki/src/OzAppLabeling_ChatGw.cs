/*
 * Supplies the chat gateway's product labeling: brand and product names, the app type it
 * describes, version, contact details, description and icons. It is a lazily created singleton
 * that the gateway app returns as its default label. The version text is computed once from the
 * master version and then cached.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki", Name = "OzAppLabeling_ChatGw")]
    public class OzAppLabeling_ChatGw : OzAppLabeling
    {
        private static readonly object _sync = new object();
        /// <summary>
        /// Cache for Version; null means it has not been computed yet.
        /// </summary>
        private string _version = null;

        private static OzAppLabeling_ChatGw _instance;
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
                return "Chat Gateway";
            }
        }

        public override Type AppType
        {
            get
            {
                return typeof(OzAppChatGw);
            }
        }

        public override string Version
        {
            get
            {
                // After the first call the cached text is returned, so later changes to the master
                // version are not reflected.
                if (_version != null) return _version;

                _version = OzFeatureMyComputer.MasterVersion.ToString(3);
                return _version;
            }
        }


        public override string Website
        {
            get
            {
                return "www.chatgw-vendor.example";
            }
        }

        public override string Email
        {
            get
            {
                return "info@chatgw-vendor.example";
            }
        }

        public override string ProductDescription
        {
            get
            {
                // This is a verbatim string, so its line breaks and leading indentation are part
                // of the returned text.
                return @"Various types of chat messages can be sent from multiple platforms,
                    applications, and devices to make it easier to connect internal and external systems. Deliver robust, integrated business intelligence solutions
                    that help drive informed business decisions and increase productivity across your entire organization. Control costs without sacrificing performance,
                    availability, or scalability. Chat Gateway can deliver in three key areas: enterprise messaging, developer productivity, and cost control.";
            }
        }

        public override string Icon
        {
            get
            {
                // Reuses the app's icon constant, so the label and the app always show the same
                // icon.
                return OzAppChatGw.App_icon;
            }
        }

        public override string ToolbarImage
        {
            get
            {
              return "OZEKI_App_image.svg";
            }
        }


        public static OzAppLabeling_ChatGw Instance
        {
            get
            {
                // Same double-checked locking as the app singleton: the lock is taken only while
                // no instance exists.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAppLabeling_ChatGw();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// A private constructor means code outside the class obtains the label only through
        /// Instance.
        /// </summary>
        private OzAppLabeling_ChatGw()
        {
        }
    }
}
