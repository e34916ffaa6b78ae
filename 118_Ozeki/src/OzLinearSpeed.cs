/*
 * Holds a linear speed as meters per second in the inherited _val. Values are converted on the way
 * in through Set and on the way out through Get. A combined speed unit is split into its distance
 * and time parts, so every path ends in the two-unit Set. The operators pair speed with distance
 * and time to give times and distances.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzLinearSpeed", Namespace = "Ozeki")]
    [Serializable]
    public class OzLinearSpeed : OzSpeed
    {
        public OzLinearSpeed() { }
        public OzLinearSpeed(double val, OzDistanceUnit.Name dunit, OzTimeUnit.Name tunit)
        {
            Set(val, dunit, tunit);
        }
        public OzLinearSpeed(double val,OzLinearSpeedUnit.Name unit)
        {
            Set(val, unit);
        }
        public void Set(double val, OzLinearSpeedUnit.Name unit)
        {
            OzDistanceUnit.Name dunit = OzLinearSpeedUnit.GetDistanceUnitName(unit);
            OzTimeUnit.Name tunit = OzLinearSpeedUnit.GetTimeUnitName(unit);
            Set(val, dunit, tunit);
        }
        /// <summary>
        /// Converts the amount to meters, then divides by the number of seconds in one time unit,
        /// so 120 over a one-minute unit gives 120 / 60 = 2. Writes _val directly, so State keeps
        /// its previous value.
        /// </summary>
        public void Set(double val, OzDistanceUnit.Name distanceUnitName, OzTimeUnit.Name timeUnitName)
        {
            val = OzDistanceUnit.Convert(distanceUnitName, OzDistanceUnit.Name.Meter, val);
            _val = val/ OzTimeUnit.Convert(timeUnitName, OzTimeUnit.Name.Second, 1);
        }
        
        
        public double Get(OzLinearSpeedUnit.Name unit)
        {
            OzDistanceUnit.Name distanceUnitName = OzLinearSpeedUnit.GetDistanceUnitName(unit);
            OzTimeUnit.Name timeUnitName = OzLinearSpeedUnit.GetTimeUnitName(unit);
            // Reverses Set: converts meters to the target distance unit, then divides by how many
            // target time units fit in one second.
            return OzDistanceUnit.Convert(OzDistanceUnit.Name.Meter, distanceUnitName, _val) / OzTimeUnit.Convert(OzTimeUnit.Name.Second, timeUnitName, 1);
        }
        public OzMeasureTime GetTime(OzDistance distance)
        {
            return OzMeasureTime.Second(distance.Value / _val);
        }
        public static OzMeasureTime operator /(OzDistance d, OzLinearSpeed s)
        {
            return OzMeasureTime.Second(d.ToMeter() / s.Value);
        }
        public static OzLinearSpeed operator *(OzLinearSpeed x, double y)
        {
            return new OzLinearSpeed(x.Value * y, OzLinearSpeedUnit.Name.MeterPerSec);
        }
        public static OzDistance operator *(OzLinearSpeed rpert, OzMeasureTime t)
        {
            return OzDistance.Meter(t.Value * rpert.Value);
        }
        public static OzDistance operator *(OzMeasureTime t, OzLinearSpeed rpert)
        {
            return OzDistance.Meter(t.Value * rpert.Value);
        }
        /// <summary>
        /// Turns meters into millimeters, then multiplies by steps per millimeter, so 0.05 m/s with
        /// the default of 2 gives 100 steps per second.
        /// </summary>
        public double ToStepPerSec(double stepsPerMillimeter = 2)
        {
            return stepsPerMillimeter * _val * 1000.0;
        }
        /// <summary>
        /// Each read returns a new instance with _val 0 and State left Unspecified.
        /// </summary>
        public static OzLinearSpeed Zero
        {
            get
            {
                return new OzLinearSpeed();
            }
        }
        public override string ToString()
        {
            return Value.ToString("N2") + "m/sec";
        }
    }
}
