/*
 * Holds a temperature as degrees Celsius and defines the Celsius, Fahrenheit and Kelvin scales it
 * can be converted from. Each constructor and Set pass their input through
 * OzTemperatureUnit.Convert into Celsius, so all operators compare or combine the stored Celsius
 * numbers directly. Equality and inequality handle null references before comparing values, while
 * the tolerance-based Equals is built on the + , - , < and > operators.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [Serializable]
    [DataContract(Namespace = "Ozeki", Name ="OzTemperature")]
    public class OzTemperature : OzMeasurement
    {
        [OzA_Validator(typeof(OzValidator_NonNegativeDouble))]
        [OzA_Form("OzTemperatureValue", Label = "Temperature:")]
        public override double Value
        {
            get
            {
                return (base.Value);
            }
            set
            {
                base.Value = value;
            }
        }

        public OzTemperature() : this(0.0) { }
        /// <summary>
        /// The single-number constructor goes through a Set overload that takes no unit.
        /// </summary>
        public OzTemperature(double val)
        {
            Set(val);
        }
        public OzTemperature(double val, OzTemperatureUnit.Name unit)
        {
            Set(val, unit);
        }
        /// <summary>
        /// For example, 212 Fahrenheit is stored as (212 − 32) × 5 / 9 = 100.
        /// </summary>
        public void Set(double val, OzTemperatureUnit.Name unit)
        {
            _val = OzTemperatureUnit.Convert(unit,OzTemperatureUnit.Name.Celsius, val);
        }

        public static bool operator <(OzTemperature a, OzTemperature b)
        {
            return a._val < b._val;
        }
        public static bool operator >(OzTemperature a, OzTemperature b)
        {
            return a._val > b._val;
        }
        /// <summary>
        /// Checking null with `is null` avoids calling this operator again. Two null references are
        /// equal, and one null reference is never equal to an object.
        /// </summary>
        public static bool operator ==(OzTemperature a, OzTemperature b)
        {
            if (b is null)
            {
                return (a is null);
            }
            else if (a is null)
            {
                return (b is null);
            }
            return XM.IsEqual(a._val , b._val);
        }
        public static bool operator !=(OzTemperature a, OzTemperature b)
        {
            if (b is null)
            {
                return !(a is null);
            }
            else if (a is null)
            {
                return !(b is null);
            }
            return !XM.IsEqual(a._val, b._val);
        }



        /// <summary>
        /// The difference is built with the single-number constructor from the two Celsius values.
        /// </summary>
        public static OzTemperature operator -(OzTemperature a, OzTemperature b)
        {
            return new OzTemperature(a._val - b._val);
        }

        public static OzTemperature operator +(OzTemperature a, OzTemperature b)
        {
            return new OzTemperature(a._val + b._val);
        }

        /// <summary>
        /// Returns true only when this value lies strictly inside midPoint ± tolerance. For this =
        /// 20, tolerance = 0.5 and midPoint = 20.3: 20.5 &gt; 20.3 and 19.5 &lt; 20.3, so the
        /// result is true, but a gap of exactly 0.5 gives false.
        /// </summary>
        public bool Equals(OzTemperature midPoint, OzTemperature tolerance)
        {
            if(this + tolerance > midPoint && this - tolerance < midPoint) { return (true); }
            return (false);
        }

        public override string ToString()
        {
            // Uses the default number format with no rounding and always shows Celsius.
            return (_val.ToString() + "°C");
        }

        public static OzTemperature Celsius(double x) { return (new OzTemperature(x, OzTemperatureUnit.Name.Celsius)); }
    } 




    [DataContract(Namespace = "Ozeki", Name = "OzTemperatureUnit")]
    public class OzTemperatureUnit : OzUnit
    {

        public const double Celsius = 1.0;

        public enum Name { Celsius, Fahrenheit, Kelvin }
        public const Name Default = Name.Celsius;
        public Name Selected;


        /// <summary>
        /// Passes through Celsius: 300 Kelvin becomes 26.85 °C, then 26.85 × 9 / 5 + 32 = 80.33
        /// when the target is Fahrenheit.
        /// </summary>
        public static double Convert (OzTemperatureUnit.Name from, OzTemperatureUnit.Name to, double val)
        {
            double o = 0;
            switch (from)
            {
                case Name.Celsius: o = val; break;
                case Name.Fahrenheit: o = (val - 32) * 5.0 / 9.0; break;
                case Name.Kelvin: o = val - 273.15; break;
            }

            switch (to)
            {
                case Name.Celsius: return (o);
                case Name.Fahrenheit: return ((o * 9.0 / 5.0) + 32);
                case Name.Kelvin: return (o + 273.15);
            }
            return 0;
        }
    } 
}
