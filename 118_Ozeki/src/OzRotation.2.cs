/*
 * Angle stored as degrees in Value, whatever unit it was built from, with conversions out to turns
 * and radians. Factories and Set go through OzRotationUnit.Convert. The arithmetic operators act
 * on the degree values directly and return new objects, so only Set and Add change an existing
 * instance.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Class to represent angular position. It can be used with different units.
    /// </summary>
    [DataContract(Name = "OzRotation", Namespace = "Ozeki")]
    [Serializable()]
    public class OzRotation
    {
        [DataMember]
        [OzA_Form("RotationValue", Label = "Rotation:")]
        public virtual double Value { get; set; } //in degrees

        public OzRotation(double value, OzRotationUnit.Name unit) 
        {
            Set(value, unit);
        }

        /// <summary>
        /// A Step unit converts to 0 in OzRotationUnit.Convert, so Set(5, Step) leaves Value at 0.
        /// </summary>
        public void Set(double value, OzRotationUnit.Name unit)
        {
            Value = OzRotationUnit.Convert(unit, OzRotationUnit.Name.Degrees, value);
        }
        public void Set(OzRotation r)
        {
            Value = r.Value;
        }
        /// <summary>
        /// Concerns the angle's Value as passed to XM.IsZero, not whether the reference is null.
        /// </summary>
        public bool IsNull
        {
            get
            {
                return XM.IsZero(Value);
            }
        }
        public static OzRotation Degrees(double val)
        {
            return new OzRotation(val, OzRotationUnit.Name.Degrees);
        }
        public static OzRotation Radian(double val)
        {
            return new OzRotation(val, OzRotationUnit.Name.Radian);
        }
        public static OzRotation Turn(double val)
        {
            return new OzRotation(val, OzRotationUnit.Name.Turn);
        }
        public double ToTurn()
        {
            return Value / 360.0;
        }
        public double ToDegrees()
        {
            return Value;
        }
        public double ToRadian()
        {
            // Takes the share of a full turn times 2π, so 90 degrees gives 0.25 * 2π ≈ 1.5708.
            return Value / 360.0 * (2*Math.PI);
        }
        public static OzRotation operator +(OzRotation x, OzRotation y)
        {
            // The initializer overwrites the zero-degree construction, so the result is the plain
            // sum in degrees, for example 30 + 45 = 75.
            return new OzRotation(0, OzRotationUnit.Name.Degrees) { Value = x.Value + y.Value };
        }
        public static OzRotation operator -(OzRotation x, OzRotation y)
        {
            return new OzRotation(0, OzRotationUnit.Name.Degrees) { Value = x.Value - y.Value };
        }
        public static OzRotation operator /(OzRotation x, OzRotation y)
        {
            // Divides the degree values, so the result is a bare ratio stored as degrees: 90 / 45
            // gives a rotation of 2.
            return new OzRotation(0, OzRotationUnit.Name.Degrees) { Value = x.Value / y.Value };
        }
        public static OzRotation operator *(double x, OzRotation y)
        {
            return new OzRotation(0, OzRotationUnit.Name.Degrees) { Value = x * y.Value };
        }
        public static OzRotation operator *(OzRotation x, double y)
        {
            return new OzRotation(0, OzRotationUnit.Name.Degrees) { Value = x.Value * y };
        }
        public static OzRotation operator *(OzRotation x, OzRotation y)
        {
            return new OzRotation(0, OzRotationUnit.Name.Degrees) { Value = x.Value * y.Value };
        }
        public static bool operator >(OzRotation x, OzRotation y)
        {
            return x.Value > y.Value;
        }
        public static bool operator <(OzRotation x, OzRotation y)
        {
            return x.Value < y.Value;
        }
        /// <summary>
        /// Changes this instance in place, unlike +, which returns a new object.
        /// </summary>
        public void Add(OzRotation rot)
        {
            Value = Value + rot.Value;
        }
        public static OzRotation Zero
        {
            get
            {
                return new OzRotation(0, OzRotationUnit.Name.Degrees);
            }
        }
        public override string ToString()
        {
            // N2 rounds to two decimals and adds group separators in the current culture, so
            // 1234.5 shows as 1,234.50° under an English culture.
            return Value.ToString("N2") + "°";
        }
    }
}
