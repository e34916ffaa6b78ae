/*
 * Supplies the fixed branding text, product description and icon for the services app through one
 * shared instance, which the app returns as its default label.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{

    [DataContract(Name = nameof(OzAppLabeling_Services), Namespace = "Ozeki")]
    public class OzAppLabeling_Services : OzAppLabeling
    {
        private static readonly object _sync = new object();
        private static OzAppLabeling_Services _instance;

        public override string BrandName { get => "OZEKI"; }
        public override string ProductName { get => "Services"; }
        public override Type AppType { get => typeof(OzAppServices); }

        public override string Website { get => "www.vendor.example"; }
        public override string Email { get => "info@vendor.example"; }

        public override string ProductDescription { get => @"A service allows users to connect to your system.
                You may create an SMPP service to accept connections from SMS clients over the internet. 
                You can also setup your own chat network for smartphones and PCs. 
                Using this P2P network makes free instant messaging over the Internet possible."; }

        public override string Icon { get => OzAppServices.Desktop_Icon; }

        /// <summary>
        /// Created lazily: the unlocked check skips the lock once the instance exists, and the
        /// repeated check inside the lock stops two threads that both saw null from each building
        /// one.
        /// </summary>
        public static OzAppLabeling_Services Instance
        {
            get
            {
                if (_instance == null)
                    lock (_sync)
                        if (_instance == null)
                            _instance = new OzAppLabeling_Services();
                return _instance;
            }
        }
        /// <summary>
        /// Private, so Instance is the only way to obtain an object.
        /// </summary>
        private OzAppLabeling_Services() { }
    }
}
