using System;
using System.Runtime.Serialization;

namespace Ozeki;

/// <summary>
/// A representation of a measured value including its Unit.
/// </summary>
[DataContract(Name = nameof(OzMeasurement), Namespace = "Ozeki")]
[Serializable]
public class OzMeasurement
{
  /// <summary>
  /// This value is an internal representation of the Value field
  /// </summary>
  protected double _val;

  [DataMember]
  public Status State { get; set; }
  [DataMember]
  [OzA_Form("MeasurementValue", Label = "Value:")]
  public virtual double Value { get => _val;
    set
    {
      // Every assignment through Value marks State as Specified, so writing a value also
      // overwrites a Default, Max or Min state.
      State = Status.Specified;
      _val = value;
    }
  }
  [DataMember]
  public OzUnit? Unit {get; set;}

  public void Set(double value)
  {
    Value = value;
  }

  /// <summary>
  /// Copies the content of the current class instance into newSet instance
  /// </summary>
  public virtual void CopyTo(OzMeasurement newSet)
  {
    // Value must be copied before State: the Value setter forces State to Specified, and the next
    // line then restores the source's state.
    newSet.Value = this.Value;
    newSet.State = this.State;
    newSet.Unit = this.Unit;
  }

  /// <summary>
  /// Creates and returns a copy of this class.
  /// </summary>
  public virtual OzMeasurement Fork()
  {
    Type t = this.GetType();
    try
    {
      // This needs a public parameterless constructor. OzSpeedPwm has none, so forking it throws
      // here and falls back to the base type below.
      var isv = (OzMeasurement)Activator.CreateInstance(t)!;
      CopyTo(isv);
      return isv;
    }
    catch (Exception e)
    {
      OzLogger.Log(XDMath.LogSource, LogLevel.Error, "Could not fork " + t.Name + "'. " + e.Message);
    }
    // The fallback copy is a plain OzMeasurement, so the derived type is lost. Value, State and
    // Unit are kept.
    OzMeasurement nirv = new OzMeasurement();
    CopyTo(nirv);
    return nirv;
  }

  /// <summary>
  /// Checks of the value is zero or close to zero.
  /// </summary>
  public bool IsZero()
  {
    // Uses a fixed tolerance of 1e-6. For example, 0.0000005 counts as zero, while 0.00001 does
    // not.
    if (Math.Abs(Value) < 0.000001) return true;
    return false;
  }

  //---|---|---|---|---|---|---|---|
  #region Status

  /// <summary>
  /// Value can contain the current state of measurement value.
  /// </summary>
  public enum Status : byte
  {
    /// <summary>
    /// Unspecified is the first member, so it is the state of a new instance until Value is
    /// assigned.
    /// </summary>
    Unspecified,
    Specified,
    Default,
    Max,
    Min
  }
  #endregion
}
