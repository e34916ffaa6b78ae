using System;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki
{
  /// <summary>
  /// General type of all speeds.
  /// </summary>
  [DataContract(Name = nameof(OzSpeed), Namespace = "Ozeki")]
  [Serializable]
  public class OzSpeed : OzMeasurement
  {
    /// <summary>
    /// Compares raw Value with no unit conversion; for linear speeds this is metres per second.
    /// </summary>
    public static bool operator <(OzSpeed x, OzSpeed y)
    {
      return x.Value < y.Value;
    }
    public static bool operator >(OzSpeed x, OzSpeed y)
    {
      return x.Value > y.Value;
    }
  }

  /// <summary>
  /// The contract name is used exactly as written, leading space included; changing it changes the
  /// serialized name.
  /// </summary>
  [DataContract(Name = " OzSpeedUnit", Namespace = "Ozeki")]
  public class OzSpeedUnit : OzUnit
  {
    public OzUnit _ChangeUnit { get; set; }
    public OzTimeUnit.Name _TimeUnit;

    public enum Name
    {
      Hz,
    }
  }

  /// <summary>
  /// The linear speed is defined by the distance passed and the time limitation within will be passed.
  /// </summary>
  [DataContract(Name = nameof(OzLinearSpeed), Namespace = "Ozeki")]
  [Serializable]
  public class OzLinearSpeed : OzSpeed
  {
    public OzLinearSpeed() { }

    public OzLinearSpeed(double val, OzDistanceUnit.Name dunit, OzTimeUnit.Name tunit)
    {
      Set(val, dunit, tunit);
    }

    public OzLinearSpeed(double val, OzLinearSpeedUnit.Name unit)
    {
      Set(val, unit);
    }

    public void Set(double val, OzLinearSpeedUnit.Name unit)
    {
     OzDistanceUnit.Name dName = OzLinearSpeedUnit.GetDistanceUnitName(unit);
     OzTimeUnit.Name tName = OzLinearSpeedUnit.GetTimeUnitName(unit);
      // Stores metres per second in _val directly, so State is not set to Specified. For example,
      // 120 metres over a time unit worth 60 seconds stores 2.
      Set(val, dName, tName);            
    }
    /// <summary>
    /// Defines the value which will be represent the given distance by the giveen time.
    /// </summary>
    public void Set(double val, OzDistanceUnit.Name distanceUnitName, OzTimeUnit.Name timeUnitName)
    {
      //convert distance unit to Meter.
      double randVal = OzDistanceUnit.Convert(distanceUnitName, OzDistanceUnit.Name.Meter, val);
      //convert the time unit to seconds
      double plusVal = OzTimeUnit.Convert(timeUnitName, OzTimeUnit.Name.Second, 1);
      //divide them and save the value.
      this._val = randVal / plusVal;
    }

    /// <summary>
    /// Get the defined value in the specified unit.
    /// </summary>
    public double Get(OzLinearSpeedUnit.Name unit)
    {
      OzDistanceUnit.Name dName = OzLinearSpeedUnit.GetDistanceUnitName(unit);
      OzTimeUnit.Name tName = OzLinearSpeedUnit.GetTimeUnitName(unit);
      //set distance unit fro Meter.
      double randVal = OzDistanceUnit.Convert(OzDistanceUnit.Name.Meter, dName, _val);
      //convert the time unit to seconds
      double plusVal = OzTimeUnit.Convert(OzTimeUnit.Name.Second, tName, 1);

      // This reverses Set: metres are converted to the target distance unit and divided by the
      // seconds in one target time unit.
      return randVal / plusVal;
    }

    /// <summary>
    /// Returns the time value of the planned distance.
    /// </summary>
    public OzMeasureTime GetTime(OzDistance distance)
    {
      // Divides distance.Value as it stands, while operator / converts with ToMeter first. A zero
      // speed yields Infinity or NaN.
      return OzMeasureTime.Second(distance.Value / this._val);
    }

    /// <summary>
    /// Returns the value and unit of movement as seconds and the unit. 
    /// </summary>
    public static OzMeasureTime operator /(OzDistance d, OzLinearSpeed s)
    {
      // A zero speed yields Infinity or NaN under double division.
      return OzMeasureTime.Second(d.ToMeter() / s.Value);
    }

    /// <summary>
    /// Returns a new created speed which reult the given speed value multiplied by a value.
    /// </summary>
    public static OzLinearSpeed operator *(OzLinearSpeed x, double y)
    {
      // Value is already in metres per second, so it is rebuilt with MeterPerSec.
      return new OzLinearSpeed(x.Value * y, OzLinearSpeedUnit.Name.MeterPerSec);
    }

    /// <summary>
    /// Converts the defined speed with the time to an distance value.
    /// </summary>
    public static OzDistance operator *(OzLinearSpeed rpert, OzMeasureTime t)
    {
      // Multiplies the time's Value by metres per second and wraps the product as metres.
      return OzDistance.Meter(t.Value * rpert.Value);
    }
    /// <summary>
    /// Converts the defined speed with the time to an distance value.
    /// </summary>
    public static OzDistance operator *(OzMeasureTime t, OzLinearSpeed rpert)
    {
      return OzDistance.Meter(t.Value * rpert.Value);
    }

    public double ToStepPerSec(double stepsPerMillimeter = 2.0)
    {
      // m/s times 1000 gives mm/s, then steps. For example, 0.05 m/s at 2 steps/mm gives 100
      // steps/s.
      return stepsPerMillimeter * this._val * 1000;
    }

    /// <summary>
    /// Returns Zero value of a linear speed.
    /// </summary>
    public static OzLinearSpeed Zero
    {
      // The parameterless constructor leaves _val at 0 and State Unspecified.
      get { return new OzLinearSpeed(); }
    }

    /// <summary>
    /// Completes the information about a linear speed in friendly text.
    /// </summary>
    public override String ToString()
    {
      // The suffix is always "m/sec", since Value is held in metres per second.
      return this.Value.ToString("N2") + "m/sec";
    }
  }

  [DataContract(Name = nameof(OzSpeedPwm), Namespace = "Ozeki")]
  public class OzSpeedPwm : OzSpeed
  {
    public OzSpeedPwm(double val)
    {
      this._val = val;
      // This matches the Value setter's effect. Without a parameterless constructor, Fork falls
      // back to OzMeasurement.
      State = Status.Specified;
    }
  }
}
