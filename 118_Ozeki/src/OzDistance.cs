/*
 * Represents a length stored in meters. The constructor and Set multiply the given number by
 * OzDistanceUnit's factor for the unit, and the To readers, ConvertTo and ToString all scale from
 * that meter value. Centimeter(250) and cm(250) agree, both giving 2.5 m. Operators work on Value
 * and return new instances.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;

namespace Ozeki
{
    [Serializable()]
    [DataContract(Name = "Distance", Namespace = "Ozeki")]
    public class OzDistance : OzMeasurement
    {
        /// <summary>
        /// For example, new OzDistance(5, Inch) stores 5 × 0.0254 = 0.127 m.
        /// </summary>
        public OzDistance(double value, OzDistanceUnit.Name unit)
        {
            Set(value,unit);
        }

        public static OzDistance Meter(double val)
        {
            return new OzDistance(val, OzDistanceUnit.Name.Meter);
        }

        public static OzDistance Centimeter(double val)
        {
            return new OzDistance(val/100.0, OzDistanceUnit.Name.Meter);
        }

        public static OzDistance Millimeter(double val)
        {
            return new OzDistance(val / 1000.0, OzDistanceUnit.Name.Meter);
        }
        
        public double ToMillimeter()
        {                        
            return this.Value * 1000.0;
        }

        public double ToMeter()
        {
            return this.Value;
        }

        public double ToCentiMeter()
        {
            return this.Value * 100.0;
        }

        /// <summary>
        /// A unit that FromUnitName has no factor for, such as Step, yields a factor of 0, so the
        /// stored distance becomes 0 whatever the input.
        /// </summary>
        public void Set(double value, OzDistanceUnit.Name unit)
        {
            _val = value * OzDistanceUnit.FromUnitName(unit);
        }

        /// <summary>
        /// Meter is passed as the source because _val is already in meters; for example, 0.0254 m
        /// converted to Inch gives 1, and a Step target gives 0.
        /// </summary>
        public double ConvertTo(OzDistanceUnit.Name unitName)
        {
            return OzDistanceUnit.Convert(OzDistanceUnit.Name.Meter, unitName, _val);
        }

        public override string ToString()
        {
            // Reports millimeters rounded to four decimals, so 0.0123456 m prints as 12.3456mm;
            // the number is formatted with the current culture.
            return (System.Math.Round(_val * 1000.0, 4).ToString()) + "mm";
        }

        public static bool operator <(OzDistance x, OzDistance y)
        {
            return x.Value < y.Value;
        }


        public static bool operator >(OzDistance x, OzDistance y)
        {
            return x.Value > y.Value;
        }

        /// <summary>
        /// Each operator builds a zero-meter instance and then overwrites Value in the initializer,
        /// so neither operand is modified.
        /// </summary>
        public static OzDistance operator +(OzDistance x, OzDistance y)
        {
            return new OzDistance(0, OzDistanceUnit.Name.Meter)
            {
                Value = (x.Value + y.Value)
            };            
        }

        /// <summary>
        /// The double is added to Value unscaled, so it is read as meters.
        /// </summary>
        public static OzDistance operator +(OzDistance x, double y)
        {
            return new OzDistance(0, OzDistanceUnit.Name.Meter)
            {
                Value = (x.Value + y)
            };
        }

        public static OzDistance operator -(OzDistance x, OzDistance y)
        {
            return new OzDistance(0, OzDistanceUnit.Name.Meter)
            {
                Value = (x.Value - y.Value)
            };
        }

        public static OzDistance operator -(OzDistance x, double y)
        {
            return new OzDistance(0, OzDistanceUnit.Name.Meter)
            {
                Value = (x.Value -y)
            };
        }

        /// <summary>
        /// Multiplies the meter values, so 2 m and 3 m give an OzDistance whose value is 6.
        /// </summary>
        public static OzDistance operator *(OzDistance x, OzDistance y)
        {
            return new OzDistance(0, OzDistanceUnit.Name.Meter)
            {
                Value = (x.Value * y.Value)
            };
        }

        public static OzDistance operator *(OzDistance x, double y)
        {
            return new OzDistance(0, OzDistanceUnit.Name.Meter)
            {
                Value = (x.Value * y)
            };
        }

        public static OzDistance operator *(double x, OzDistance y)
        {
            return new OzDistance(0, OzDistanceUnit.Name.Meter)
            {
                Value = (y.Value * x)
            };
        }

        public static OzDistance mm (double x)
        {
            return new OzDistance(x, OzDistanceUnit.Name.Millimeter);
        }

        public static OzDistance m (double x)
        {
            return new OzDistance(x, OzDistanceUnit.Name.Meter);
        }

        public static OzDistance cm(double x)
        {
            return new OzDistance(x, OzDistanceUnit.Name.Centimeter);
        }

        /// <summary>
        /// Returns a fresh instance on each read, so changing one result does not affect later
        /// ones.
        /// </summary>
        public static OzDistance Zero 
        {
            get
            {
                return new OzDistance(0, OzDistanceUnit.Name.Meter);
            } 
        }

        /// <summary>
        /// Returns the Euclidean length of per-axis components: X 3 m and Y 4 m give √(9 + 16) = 5
        /// m. Axis keys play no part in the sum, and an empty dictionary gives 0.
        /// </summary>
        public static OzDistance FromAxisValues(Dictionary<Axs.Name, OzDistance> d)
        {
            double sum = 0;
            foreach(OzDistance v in d.Values)
            {
                sum += v.Value * v.Value;
            }

            return Meter(System.Math.Sqrt(sum));
        }
    }
}
