using Ozeki;
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The class of the DTR limitation.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzLimitationDriverTypeRestriction", Namespace = "Ozeki")]
    public class OzLimitationDriverTypeRestriction : OzLimitation
    {
        /// <summary>
        /// The shortcode of the limitation.
        /// </summary>
        public const string GetShortCode = "DTR";

        /// <summary>
        /// The default value of the limitation.
        /// </summary>
        public override string DefaultValue 
        {
            // "ALL" is the default, so no driver type is restricted unless a value is set.
            get { return "ALL"; }
        }

        public override string FullName
        {
            get { return "Driver Type Restriction (DTR)"; }
        }

        /// <summary>
        /// The constructor of the OzLimitationDriverTypeRestriction class. 
        /// </summary>
        public OzLimitationDriverTypeRestriction()
            : base()
        {
            this.ShortCode = GetShortCode;
        }
    }

    /// <summary>
    /// The class of the RTL limitation.
    /// </summary>
    
    [Serializable]
    [DataContract(Name = "OzLimitationRouteLimit", Namespace = "Ozeki")]
    [OzA_NiceTypeName("RTL")]
    public class OzLimitationRouteLimit : OzLimitation
    {
        /// <summary>
        /// The shortcode of the limitation.
        /// </summary>
        public const string GetShortCode = "RTL";

        /// <summary>
        /// The default value of the limitation.
        /// </summary>
        public override string DefaultValue
        {
            // The route limit defaults to "0", unlike the other count limits, which default to
            // "1000".
            get { return "0"; }
        }

        public override string FullName
        {
            get { return "Route Count (RTL)"; }
        }

        /// <summary>
        /// The constructor of the OzLimitationRouteLimit class. 
        /// </summary>
        public OzLimitationRouteLimit()
            : base()
        {
            this.ShortCode = GetShortCode;
        }
    }

    /// <summary>
    /// The class of the DL limitation.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzLimitationServiceProviderCount", Namespace = "Ozeki")]
    [OzA_NiceTypeName("DL")]
    public class OzLimitationServiceProviderCount : OzLimitation
    {
        /// <summary>
        /// The shortcode of the limitation.
        /// </summary>
        public const string GetShortCode = "DL";

        /// <summary>
        /// The default value of the limitation.
        /// </summary>
        public override string DefaultValue
        {
            // The default is 1000 service providers.
            get { return "1000"; }
        }

        public override string FullName
        {
            get { return "Service Provider Count (DL)"; }
        }

        /// <summary>
        /// The constructor of the OzLimitationServiceProviderCount class. 
        /// </summary>
        public OzLimitationServiceProviderCount()
            : base()
        {
            this.ShortCode = GetShortCode;
        }
    }

    /// <summary>
    /// The class of the CA limitation.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzLimitationSpeedLimitMPM", Namespace = "Ozeki")]
    [OzA_NiceTypeName("CA")]
    public class OzLimitationSpeedLimitMPM : OzLimitation
    {
        /// <summary>
        /// The shortcode of the limitation.
        /// </summary>
        public const string GetShortCode = "CA";

        /// <summary>
        /// The default value of the limitation.
        /// </summary>
        public override string DefaultValue
        {
            // The speed default is "1000000". FullName labels the unit as MPM.
            get { return "1000000"; }
        }

        public override string FullName
        {
            get { return "Speed limit (MPM)"; }
        }

        /// <summary>
        /// The constructor of the OzLimitationSpeedLimitMPM class. 
        /// </summary>
        public OzLimitationSpeedLimitMPM()
            : base()
        {
            this.ShortCode = GetShortCode;
        }

        /// <summary>
        /// The constructor of the OzLimitationSpeedLimitMPM class with int parameter. 
        /// </summary>
        /// <param name="limit">The int parameter.</param>
        public OzLimitationSpeedLimitMPM(int limit)
            : this()
        {
            this.SetValue(limit.ToString());
        }
    }

    /// <summary>
    /// The class of the UL limitation.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzLimitationUserCount", Namespace = "Ozeki")]
    [OzA_NiceTypeName("UL")]
    public class OzLimitationUserCount : OzLimitation
    {
        /// <summary>
        /// The shortcode of the limitation.
        /// </summary>
        public const string GetShortCode = "UL";

        /// <summary>
        /// The default value of the limitation.
        /// </summary>
        public override string DefaultValue
        {
            // The default is 1000 users.
            get { return "1000"; }
        }

        public override string FullName
        {
            get { return "User Count (UL)"; }
        }

        /// <summary>
        /// The constructor of the OzLimitationUserCount class. 
        /// </summary>
        public OzLimitationUserCount()
            : base()
        {
            this.ShortCode = GetShortCode;
        }
    }

    /// <summary>
    /// The class of the UTR limitation.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OzLimitationUserTypeRestriction", Namespace = "Ozeki")]
    [OzA_NiceTypeName("UTR")]
    public class OzLimitationUserTypeRestriction : OzLimitation
    {
        /// <summary>
        /// The shortcode of the limitation.
        /// </summary>
        public const string GetShortCode = "UTR";

        /// <summary>
        /// The default value of the limitation.
        /// </summary>
        public override string DefaultValue
        {
            // As with DTR, "ALL" leaves user types unrestricted by default.
            get { return "ALL"; }
        }
        
        public override string FullName
        {
            get { return "User Type Restriction (UTR)"; }
        }

        /// <summary>
        /// The constructor of the OzLimitationUserTypeRestriction class. 
        /// </summary>
        public OzLimitationUserTypeRestriction()
            : base()
        {
            this.ShortCode = GetShortCode;
        }
    }
}
