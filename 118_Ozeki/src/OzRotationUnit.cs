/*
 * Converts angles through turns as the core unit. The source value is multiplied by its
 * turns-per-unit constant, then divided by the target's. Step has no constant, so it yields 0 in
 * either direction unless both units match.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzRotationUnit", Namespace = "Ozeki")]
    public class OzRotationUnit : OzUnit
    {
        public enum Name
        {
            Turn = 0,
            Degrees = 1,
            Radian = 2,
            Step = 3
        }
        public static Name Default;
        /// <summary>
        /// Copies Default when the instance is created; Default is never assigned here, so it is
        /// Turn, the enum's zero value.
        /// </summary>
        public Name Selected = Default;
        public static double FromUnitName(Name unit)
        {
            switch (unit)
            {
                case Name.Turn: return 1;
                case Name.Degrees: return Degrees;
                case Name.Radian: return Radian;
            }
            return 0;
        }
        // Core unit is turn
        public const double Turn = 1;
        public const double Degrees = 0.0027777777777777777777777777777778;
        public const double Radian = 0.15915494309189533576888376337251;
        public static double Convert(Name from, Name to, double val)
        {
            if (from == to)
            {
                return val;
            }
            double rotation = 0.0;
            switch (from)
            {
                case Name.Turn:
                    rotation = val; break;
                case Name.Degrees:
                    rotation = val * Degrees; break;
                case Name.Radian:
                    rotation = val * Radian; break;
            }
            switch (to)
            {
                case Name.Turn: return rotation;
                // 180 degrees becomes 0.5 turns, and 0.5 / Radian then gives π.
                case Name.Degrees: return rotation / Degrees;
                case Name.Radian: return rotation / Radian;
            }
            return 0;
        }
    }
}
