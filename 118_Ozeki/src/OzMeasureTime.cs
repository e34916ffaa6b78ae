/*
 * Keeps durations as a number of seconds and defines the time units that convert to and from that
 * base. Values given in another unit are multiplied by that unit's length in seconds when they are
 * stored, and the To* readers divide the value back out. The comparison, division and copy helpers
 * all act on that second-based value, so two times can be compared whatever units they were built
 * from. OzTimeUnit.Convert passes any value through seconds, in the same way the speed units work.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    public class OzMeasureTime : OzMeasurement
    {
        public OzMeasureTime() { }
        public OzMeasureTime(double value, OzTimeUnit.Name unit)
        {
            Set(value, unit);
        }

        /// <summary>
        /// Scales the value by the unit's length in seconds, so Set(2, Minute) stores 120.
        /// </summary>
        public void Set(double value, OzTimeUnit.Name unit)
        {
            _val = value * OzTimeUnit.FromUnitName(unit);
        }

        public static OzMeasureTime Second(double val) { return (new OzMeasureTime(val, OzTimeUnit.Name.Second)); }
        public static OzMeasureTime Minute(double val) { return (new OzMeasureTime(val, OzTimeUnit.Name.Minute)); }

        public double ToSecond() { return (Value); }
        public double ToMinute() { return (Value / 60.0); }
        /// <summary>
        /// 7200 seconds gives 7200 / 3600 = 2 hours.
        /// </summary>
        public double ToHour() { return (Value / (60.0 * 60)); }
        public double ToDay() { return (Value / (60.0 * 60 * 24)); }

        /// <summary>
        /// A new object is built with 0 seconds, and its Value is then overwritten with the
        /// quotient, which is in seconds.
        /// </summary>
        public static OzMeasureTime operator /(OzMeasureTime x, double y) { return (new OzMeasureTime(0, OzTimeUnit.Name.Second) { Value = x.Value / y }); }
        
        
        public static bool operator <(OzMeasureTime x, OzMeasureTime y) { return (x.Value < y.Value); }
        public static bool operator >(OzMeasureTime x, OzMeasureTime y) { return (x.Value > y.Value); }
        /// <summary>
        /// Equality goes through XM.IsEqual and not plain ==, unlike the &lt; and &gt; operators.
        /// </summary>
        public static bool operator ==(OzMeasureTime x, OzMeasureTime y) { return (XM.IsEqual(x.Value, y.Value)); }
        public static bool operator !=(OzMeasureTime x, OzMeasureTime y) { return (!XM.IsEqual(x.Value, y.Value)); }

        /// <summary>
        /// The copy is built from Value alone, so later changes to it do not affect this instance.
        /// </summary>
        public OzMeasureTime Fork() { return (new OzMeasureTime() { Value = this.Value }); }

        public override string ToString()
        {
            // Always prints seconds with two decimals, whatever unit was used to build the value.
            return (Value.ToString("N2") + "sec");
        }
    }




    [DataContract(Namespace = "Ozeki", Name = "OzTimeUnit")]
    public class OzTimeUnit : OzUnit
    {

        /// <summary>
        /// Each constant is that unit's length in seconds, which is the factor FromUnitName
        /// returns.
        /// </summary>
        public const double Second = 1.0;
        public const double Minute = 60.0;
        public const double Millisecond = 0.001;

        public enum Name { Second, Minute, Millisecond }
        public const Name Default = Name.Second;

        public Name Selected;

        /// <summary>
        /// A name with no case returns 0, so Set would then store 0 for any input.
        /// </summary>
        public static double FromUnitName(OzTimeUnit.Name unit)
        {
            switch (unit)
            {
                case OzTimeUnit.Name.Second: return (OzTimeUnit.Second);
                case OzTimeUnit.Name.Minute: return (OzTimeUnit.Minute);
                case OzTimeUnit.Name.Millisecond: return (OzTimeUnit.Millisecond);
            }
            return (0);
        }

        /// <summary>
        /// 1500 ms becomes 1500 × 0.001 = 1.5 s in the first switch, then 1.5 / 60 = 0.025 when the
        /// target is Minute.
        /// </summary>
        public static double Convert(OzTimeUnit.Name from, OzTimeUnit.Name to, double val)
        {
            double o = 0;
            switch (from)
            {
                case Name.Second: o = val; break;
                case Name.Minute: o = val * OzTimeUnit.Minute; break;
                case Name.Millisecond: o = val * OzTimeUnit.Millisecond; break;
            }

            switch (to)
            {
                case Name.Second: return (o);
                case Name.Minute: return (o / OzTimeUnit.Minute); 
                case Name.Millisecond: return ((o / OzTimeUnit.Millisecond));
            }

            return 0;
        }
    }
}
