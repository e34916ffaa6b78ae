/*
 * Defines the connection-count limitation, with short code C and a default of 10000. The int
 * constructor chains to the parameterless one first, so ShortCode is set before SetValue stores
 * the limit as text.
 */
using System;
using System.Runtime.Serialization;
using Ozeki;

namespace Ozeki
{
    [Serializable]
    [DataContract(Namespace = "Ozeki", Name = "OzLimitationConnectionCount")]
    [OzA_NiceTypeName("C")]
    public class OzLimitationConnectionCount : OzLimitation
    {
        public const string GetShortCode = "C";

        public override string DefaultValue { get { return "10000"; } }
        public override string FullName { get { return "Connection Count (" + "C" + ")"; } }
        public OzLimitationConnectionCount()
            : base()
        {
            ShortCode = "C";
        }
        public OzLimitationConnectionCount(Int32 limit)
            : this()
        {
            SetValue(limit.ToString());
        }
    }
}
