/*
 * Supplies the branding values for the phone system app through one lazily created shared
 * instance. The version string is built once from the master version and then reused on every
 * later read.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzAppLabeling_Pbx", Namespace = "Ozeki")]
    public class OzAppLabeling_Pbx : OzAppLabeling
    {
        private string _version = null;

        public override string BrandName { get { return "OZEKI"; } }
        public override string ProductName { get { return "Phone System"; } }

        public override string Version
        {
            get
            {
                // A non-null cache means the version was already formatted, so later reads skip
                // the call to OzFeatureMyComputer.
                if (_version != null)
                    return _version;

                _version = OzFeatureMyComputer.MasterVersion.ToString(3);
                return _version;
            }
        }
        public override string ProductDescription { get { return @"Ozeki Phone System is a next generation software-based IP PBX 
that replaces traditional hardware PBX / PABX systems and first generation software PBX systems.
It is the most advanced PBX system you can use. It is designed to support mobile and fixed 
communication endpoints and is ready for the demanding requirements of today's 
software developers and system integrators.."; } }
        public override string Website { get { return "www.pbxvendor.example"; } }
        public override string Email { get { return "info@pbxvendor.example"; } }
        public override string Icon { get { return "Ozeki2D.svg"; } }

        private static readonly object _sync = new object();
        private static OzAppLabeling_Pbx _instance = null;
        public static OzAppLabeling_Pbx Instance
        {
            get
            {
                if (_instance == null)
                {
                    // The outer check avoids taking the lock once the instance exists. The inner
                    // check stops a thread that waited on the lock from creating a second
                    // instance.
                    lock (_sync)
                    {
                        if (_instance == null)
                            _instance = new OzAppLabeling_Pbx();
                    }
                }
                return _instance;
            }
        }
        /// <summary>
        /// Private, so code outside this class can only reach the object through Instance.
        /// </summary>
        private OzAppLabeling_Pbx()
        {
        }
    }
}
