/*
 * Holds meter-based scale factors for distance units and converts numbers between units by passing
 * through meters. FromUnitName returns a unit's factor. Convert first multiplies into meters and
 * then divides by the target's factor. Default and Selected track a chosen unit, with Millimeter
 * as the starting choice.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzDistanceUnit", Namespace = "Ozeki")]
    public class OzDistanceUnit : OzUnit
    {
        public const double Meter = 1; //A méter a rendszer hosszúságegysége.
        public const double Millimeter = Meter / 1000.0;
        public const double Centimeter = Meter / 100.0;
        /// <summary>
        /// Each factor is the number of meters in one unit, so one inch is 0.0254 m.
        /// </summary>
        public const double Inch = 0.0254;

        public static double FromUnitName(OzDistanceUnit.Name unit)
        {
            switch (unit)
            {
                case Ozeki.OzDistanceUnit.Name.Meter:
                    return Meter;
                case Ozeki.OzDistanceUnit.Name.Millimeter:
                    return Millimeter;
                case Ozeki.OzDistanceUnit.Name.Centimeter:
                    return Centimeter;
                case Ozeki.OzDistanceUnit.Name.Inch:
                    return Inch;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Runs in two steps: the source switch turns val into meters, and the target switch
        /// divides by the target factor. For example, Convert(Inch, Millimeter, 1) gives 0.0254 /
        /// 0.001 = 25.4.
        /// </summary>
        public static double Convert(OzDistanceUnit.Name from, OzDistanceUnit.Name to, double val)
        {
            double mul = 0.0;
            switch (from)
            {
                case OzDistanceUnit.Name.Meter:
                    mul = val;
                    break;
                case OzDistanceUnit.Name.Millimeter:
                    mul = val * Ozeki.OzDistanceUnit.Millimeter;
                    break;
                case OzDistanceUnit.Name.Centimeter:
                    mul = val * Ozeki.OzDistanceUnit.Centimeter;
                    break;
                case OzDistanceUnit.Name.Inch:
                    mul = val * Ozeki.OzDistanceUnit.Inch;
                    break;
                // Step is read as already being in meters here, but as a target it falls to the
                // default case and returns 0.
                case OzDistanceUnit.Name.Step:
                    mul = val;
                    break;
            }

            switch (to)
            {
                case OzDistanceUnit.Name.Meter:
                    return mul;
                case OzDistanceUnit.Name.Millimeter:
                    return mul / Ozeki.OzDistanceUnit.Millimeter;
                case OzDistanceUnit.Name.Centimeter:
                    return mul / Ozeki.OzDistanceUnit.Centimeter;
                case OzDistanceUnit.Name.Inch:
                    return mul / Ozeki.OzDistanceUnit.Inch;
                default:
                    return 0;
            }
        }

        public static Name Default = Name.Millimeter;

        /// <summary>
        /// Copies Default when an instance is created, so changing the static Default later affects
        /// only instances made afterwards.
        /// </summary>
        public Name Selected = Default;

        public enum Name
        {
            Meter,
            Centimeter,
            Millimeter,
            Inch,
            Step
        }
    }
}
