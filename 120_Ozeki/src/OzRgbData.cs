/*
 * Holds one colour reading as three doubles and can be serialized through DataContract;
 * OzMH_RGB_Sensor compares these values against thresholds and limits.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>Red, green and blue components of a colour reading.</summary>
    [DataContract(Name = "OzRgbData", Namespace = "Ozeki")]
    public class OzRgbData
    {
        [DataMember]
        public double Red { get; set; }

        [DataMember]
        public double Green { get; set; }

        [DataMember]
        public double Blue { get; set; }

        public OzRgbData()
        {
        }

        public OzRgbData(double red, double green, double blue)
        {
            Red   = red;
            Green = green;
            Blue  = blue;
        }

        public override string ToString()
        {
            // Formats each component with the current culture's number format.
            return Red.ToString() + "," + Green.ToString() + "," + Blue.ToString();
        }
    }
}
