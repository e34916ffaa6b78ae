/*
 * Represents rotational speed as turns per second and connects it to rotations and time. Set
 * splits a named unit into a rotation part and a time part. It converts the amount to turns
 * through OzRotationUnit and divides by the length of one time unit in seconds. The operators
 * multiply a speed by a time to get a rotation, and divide a rotation by a speed to get a time, so
 * a motion's angle and its duration can be derived from each other. ToStepPerSec turns the stored
 * rate into a step rate for a stepper motor.
 */
using System;
using System.Data.Common;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki
{
    [Serializable]
    [DataContract(Namespace ="Ozeki", Name ="OzRotationalSpeed")]
    public class OzRotationalSpeed : OzSpeed
    {
        [OzA_Form("RotationalSpeedValue", Label = "Rotational speed:")]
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

        public OzRotationalSpeed() { }
        public OzRotationalSpeed(double val, OzRotationalSpeedUnit.Name unit)
        {
            Set(val, unit);
        }

        /// <summary>
        /// The result is an absolute value, so direction is lost. A zero time gives an infinite or
        /// NaN value, because double division does not throw.
        /// </summary>
        public OzRotationalSpeed(OzRotation r, OzMeasureTime t)
        {
            // hány turn/ekörben
            double t_rot = r.ToTurn();
            double t_sec = t.ToSecond();
            Value = Math.Abs( t_rot / t_sec);
        }


        /// <summary>
        /// For RPM, 60 is converted to 60 turns, and one minute is 60 seconds, so 60 / 60 = 1
        /// turn/s is stored.
        /// </summary>
        public void Set(double val, OzRotationalSpeedUnit.Name unit)
        {
            OzRotationUnit.Name rotunit = OzRotationalSpeedUnit.getRotationUnitName(unit);
            OzTimeUnit.Name t_unit = OzRotationalSpeedUnit.getTimeUnitName(unit);

            val = OzRotationUnit.Convert(rotunit, OzRotationUnit.Name.Turn, val);
            //  turn/sec / t_sec => turn/t_sec
            _val = val / OzTimeUnit.Convert(t_unit, OzTimeUnit.Name.Second, 1);
        }

        /// <summary>
        /// The default of 1.8 degrees per step gives 360 / 1.8 = 200 steps per turn, so 2 turn/s
        /// returns 400.
        /// </summary>
        public double ToStepPerSec(double degreesofstep = 1.8)
        {
            double stepsperturn = 360 / degreesofstep;
            return _val * stepsperturn;
        }

        /// <summary>
        /// Turns per second times seconds gives turns; this works because both values are held in
        /// those base units.
        /// </summary>
        public static OzRotation operator *(OzRotationalSpeed rpert, OzMeasureTime t)
        {
            return OzRotation.Turn(t.Value * rpert.Value);
        }
        public static OzRotation operator *(OzMeasureTime t, OzRotationalSpeed rpert)
        {
            return OzRotation.Turn(t.Value * rpert.Value);
        }

        /// <summary>
        /// The time is made non-negative by Math.Abs, so a negative rotation still gives a forward
        /// duration.
        /// </summary>
        public static OzMeasureTime operator / (OzRotation r, OzRotationalSpeed s)
        {
            return OzMeasureTime.Second(Math.Abs(r.ToTurn() / s.Value));
        }
        public override string ToString()
        {
            return Value.ToString("N2")+"turn/sec";
        }
    }


    [DataContract(Namespace = "Ozeki", Name = "OzRotationalSpeedUnit")]
    public class OzRotationalSpeedUnit : OzSpeedUnit
    {
        /// <summary>
        /// Hz is read as turns per second; RPM is the only name whose time base is a minute.
        /// </summary>
        public enum Name { Hz, RPM, RadPerSec, DegPerSec }
        public const Name Default = Name.Hz;
        public Name Selected;

        public static OzTimeUnit.Name getTimeUnitName(OzRotationalSpeedUnit.Name name)
        {
            switch (name)
            {
                case OzRotationalSpeedUnit.Name.Hz: return OzTimeUnit.Name.Second;
                case OzRotationalSpeedUnit.Name.RadPerSec: return OzTimeUnit.Name.Second;
                case OzRotationalSpeedUnit.Name.DegPerSec: return OzTimeUnit.Name.Second;
                case OzRotationalSpeedUnit.Name.RPM: return OzTimeUnit.Name.Minute;
            }

            return OzTimeUnit.Name.Second;
        }

        /// <summary>
        /// Hz and RPM both count whole turns and differ only in the time unit that getTimeUnitName
        /// returns.
        /// </summary>
        public static OzRotationUnit.Name getRotationUnitName(OzRotationalSpeedUnit.Name name)
        {
            switch (name)
            {
                case OzRotationalSpeedUnit.Name.Hz: return OzRotationUnit.Name.Turn;
                case OzRotationalSpeedUnit.Name.RadPerSec: return OzRotationUnit.Name.Radian;
                case OzRotationalSpeedUnit.Name.DegPerSec: return OzRotationUnit.Name.Degrees;
                case OzRotationalSpeedUnit.Name.RPM: return OzRotationUnit.Name.Turn;
            }

            return OzRotationUnit.Name.Turn;
        }

    }
}
