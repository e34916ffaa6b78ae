/*
 * Adds less-than and greater-than for speeds by comparing raw Value only, ignoring Unit and State.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzSpeed", Namespace = "Ozeki")]
    [Serializable]
    public class OzSpeed : OzMeasurement
    {
        public static bool operator < (OzSpeed x, OzSpeed y)
        {
            return x.Value < y.Value;
        }
        public static bool operator > (OzSpeed x, OzSpeed y)
        {
            return x.Value > y.Value;
        }
    }
}
