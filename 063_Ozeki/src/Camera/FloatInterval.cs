/*
 * Holds a float range as Min and Max, serialized through DataContract and changeable only from
 * inside this assembly.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki.Camera
{
    [DataContract(Name = "FloatInterval", Namespace = "Ozeki.Camera")]
    public class FloatInterval
    {
        [DataMember]
        public float Min { get; private set; }
        [DataMember]
        public float Max { get; private set; }

        internal FloatInterval()
            : this(0, 0)
        {
        }

        /// <summary>
        /// Neither this constructor nor SetInterval checks that min is not above max.
        /// </summary>
        public FloatInterval(float min, float max)
        {
            Min = min;
            Max = max;
        }

        internal void SetInterval(float min, float max)
        {
            Min = min;
            Max = max;
        }

        public override string ToString()
        {
            // Formats with the current culture, so FloatInterval(0.5f, 2f) gives "(0.5, 2)" or
            // "(0,5, 2)", depending on the decimal separator.
            return String.Format("({0}, {1})", Min, Max);
        }
    }
}
