/*
 * Defines the license limitation for the cluster's service count, known by its short code and with
 * a default value of 2.
 */
using System;
using System.Runtime.Serialization;
using Ozeki;
namespace Ozeki
{
    [Serializable]
    [DataContract(Name = "OzLimitationServiceCount", Namespace = "Ozeki")]
    [OzA_NiceTypeName("SCN")]
    public class OzLimitationServiceCount
        : OzLimitation
    {
        public const string GetShortCode = "SCN";
        public override string DefaultValue
        {
            get
            {
                return "2"; // 2 services
            }
        }
        public override string FullName
        {
            get
            {
                return "Service Count Number (SCN)";
            }
        }
        public OzLimitationServiceCount()
        {
            // This short code is what OzClusterServiceLimitInspector passes to GetIntLimitation to
            // read this limit.
            ShortCode = GetShortCode;
        }
    }
}
