/*
 * Supplies the fixed labels for the SMS gateway application: brand, product name, description,
 * icon names and contact strings. It points them at the application class through AppType. The
 * version string is worked out on first read and then cached. The single shared instance is
 * created on first access to Instance, behind a double-checked lock.
 */
namespace Ozeki
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// This is how your application looks in:
    /// - the list of all application
    /// - when you install it
    /// </summary>
    [DataContract(Namespace = "Ozeki", Name = "OzAppLabeling_SMSGw")]
    public class OzAppLabeling_SMSGw : OzAppLabeling
    {
        #region Template info

        public override string BrandName
        {
            get { return "VENDOR"; }
        }

        public override string ProductName
        {
            get { return "SMS Gateway"; }
        }

        /// <summary>
        /// Returns the Type of the application class these labels describe, not an instance of it.
        /// </summary>
        public override System.Type AppType
        {
            get { return typeof(OzAppSMSGw); }
        }

        /// <summary>
        /// Cache for Version; it stays null until Version is first read.
        /// </summary>
        private string _version;
        public override string Version
        {
            get
            {
                // Reads after the first return the cached string without consulting the master
                // version again.
                if (_version != null) { return _version; }
                _version = OzFeatureMyComputer.MasterVersion.ToString(3);
                return _version;
            }
        }

        public override string Website
        {
            get { return "www.vendor.example"; }
        }

        public override string Email
        {
            get { return "info@vendor.example"; }
        }

        public override string ProductDescription
        {
            get
            {
                return @"Various types of messages (SMS text messages, WAP Push, binary data messages, etc...) can be sent from multiple platforms,
                    applications, and devices to make it easier to connect internal and external systems. Deliver robust, integrated business intelligence solutions
                    that help drive informed business decisions and increase productivity across your entire organization. Control costs without sacrificing performance,
                    availability, or scalability. SMS Gateway can deliver in three key areas: enterprise messaging, developer productivity, and cost control.";
            }
        }

        public override string Icon
        {
            get { return "OzAppSMSGw_desktop.svg"; }
        }

        public override string ToolbarImage
        {
            get { return "OZEKI_App_image.svg"; }
        }

        #endregion

        #region Singleton Pattern
        /// <summary>
        /// Private, so the only instance is the one created through Instance.
        /// </summary>
        private OzAppLabeling_SMSGw() { }

        /// <summary>
        /// Holds the single instance; it is null until Instance is first read.
        /// </summary>
        static OzAppLabeling_SMSGw _instance = null;
        /// <summary>
        /// Lock object that guards the creation of _instance.
        /// </summary>
        private static readonly object _sync = new object();

        public static OzAppLabeling_SMSGw Instance
        {
            get
            {
                // This first check skips the lock once the instance exists, so ordinary reads take
                // no lock.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        // This second check, inside the lock, stops a thread that waited on the
                        // lock from creating a second instance after another thread already
                        // created one.
                        if (_instance == null)
                        {
                            _instance = new OzAppLabeling_SMSGw();
                        }
                    }
                }
                return _instance;
            }
        }
        #endregion 
    } 
}
