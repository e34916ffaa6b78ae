/*
 * Describes the units a linear speed can be given in and converts speed values between them. Two
 * lookups split a unit into its time part and its distance part, with Second and Meter as the
 * fallbacks. ConvertSpeed first turns the input into meters per second, then scales that into the
 * target unit, so each unit needs only a factor to and from m/s rather than a factor for every
 * pair.
 */
using System.Data.Common;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki", Name = "OzLinearSpeedUnit")]
    public class OzLinearSpeedUnit : OzSpeedUnit
    {
        
        public enum Name { MeterPerSec, MillimeterPerSec, MillimeterPerMin, InchPerSec, InchPerMin, StepPerSec }
        
        /// <summary>
        /// Used when nothing else is chosen; m/s is also the base unit that ConvertSpeed works
        /// through.
        /// </summary>
        public const Name Default = Name.MeterPerSec;

        public Name Selected;

        /// <summary>
        /// Only the two per-minute units map to Minute; every other name maps to Second.
        /// </summary>
        public static OzTimeUnit.Name GetTimeUnitName(OzLinearSpeedUnit.Name name)
        {
            switch (name)
            {

                case Name.MeterPerSec: return OzTimeUnit.Name.Second;
                case Name.MillimeterPerSec: return OzTimeUnit.Name.Second;
                case Name.InchPerSec: return OzTimeUnit.Name.Second;
                case Name.MillimeterPerMin: return OzTimeUnit.Name.Minute;
                case Name.InchPerMin: return OzTimeUnit.Name.Minute;
                case Name.StepPerSec: return OzTimeUnit.Name.Second;
            }

            return OzTimeUnit.Name.Second;
        }

        /// <summary>
        /// Millimeter and inch speeds map to their own distance unit whatever their time base, so
        /// MillimeterPerSec and MillimeterPerMin both give Millimeter.
        /// </summary>
        public static OzDistanceUnit.Name GetDistanceUnitName(OzLinearSpeedUnit.Name name)
        {
            switch (name)
            {

                case Name.MeterPerSec: return OzDistanceUnit.Name.Meter;
                case Name.MillimeterPerSec: return OzDistanceUnit.Name.Millimeter;
                case Name.InchPerSec: return OzDistanceUnit.Name.Inch;
                case Name.MillimeterPerMin: return OzDistanceUnit.Name.Millimeter;
                case Name.InchPerMin: return OzDistanceUnit.Name.Inch;
                case Name.StepPerSec: return OzDistanceUnit.Name.Step;
            }

            return OzDistanceUnit.Name.Meter;
        }

        /// <summary>
        /// The `from` argument states which unit speed.Value is in. For example, 600 mm/min becomes
        /// 600 × 0.001 / 60 = 0.01 m/s, and asking for InchPerSec then gives 0.01 / 0.0254 ≈ 0.394.
        /// </summary>
        public static double ConvertSpeed(OzLinearSpeedUnit.Name from, OzLinearSpeedUnit.Name to, OzLinearSpeed speed)
        {
            double x = 0;
            switch (from)
            {
                case Name.InchPerMin: x = speed.Value * 0.0254 / 60.0; break;
                case Name.InchPerSec: x = speed.Value * 0.0254; break;
                case Name.MeterPerSec: x = speed.Value; break;
                case Name.MillimeterPerMin: x = speed.Value * 0.001 / 60.0; break;
                case Name.MillimeterPerSec: x = speed.Value * 0.001; break;
            }

            // The second switch undoes the first: divide by the metres per distance unit, and
            // multiply by 60 for per-minute targets.
            switch (to)
            {
                case Name.InchPerMin : return (x / 0.0254) * 60.0;
                case Name.InchPerSec : return (x / 0.0254);
                case Name.MeterPerSec : return x;
                case Name.MillimeterPerMin : return (x / 0.001) * 60.0;
                case Name.MillimeterPerSec : return (x / 0.001);
            }
            return 0;
        }

    }
}
