/*
 * Rotations are held as one degree value: constructors, factory methods and Set pass input through
 * OzRotationUnit.Convert into degrees, and the To* methods and operators read that value back.
 * Conversion goes via turns, scaling by the source unit's turns-per-unit factor and dividing by
 * the target's. Arithmetic operators return new instances, while Add and Set change the instance
 * in place. OnRotationArgs pairs a turn amount with an optional position.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki
{
  /// <summary>
  /// A single rotation data.
  /// </summary>
  public class OnRotationArgs : EventArgs
  {
    public OzRotation Turn;
    public OzRotation Position;

    public OnRotationArgs(OzRotation turn, OzRotation position)
    {
      this.Turn = turn;
      this.Position = position;
    }

    /// <summary>
    /// Position stays null with this overload; ToString then leaves it out.
    /// </summary>
    public OnRotationArgs(OzRotation turn)
    {
      this.Turn = turn;
    }

    /// <summary>
    /// Null members print as empty text through ?., so Position 90° and Turn 5° give "90.00°
    /// (5.00°)", and a turn alone gives a string starting with a space.
    /// </summary>
    public override string ToString()
    {
      return this.Position?.ToString() + " (" + this.Turn?.ToString() + ")";
    }
  }

  /// <summary>
  /// A rotation value stored in degrees.
  /// </summary>
  [DataContract(Name = nameof(OzRotation), Namespace = "Ozeki")]
  [Serializable]
  public class OzRotation
  {
    /// <summary>
    /// Always degrees; the public setter bypasses unit conversion entirely.
    /// </summary>
    [DataMember]
    [OzA_Form("RotationValue", Label = "Rotation:")]
    public virtual double Value { get; set; }

    public OzRotation(double value, OzRotationUnit.Name unit)
    {
      Set(value, unit);
    }

    public void Set(double value, OzRotationUnit.Name unit)
    {
      // Converting to Degrees normalizes any unit: Set(0.5, Turn) gives 0.5 turns, then 0.5 /
      // (1/360) = 180.
      Value = OzRotationUnit.Convert(unit, OzRotationUnit.Name.Degrees, value);
    }

    public void Set(OzRotation r)
    {
      Value = r.Value;
    }

    public bool IsNull { get { return XM.IsZero(Value); } }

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
      return Value / 360;
    }

    public double ToDegrees()
    {
      return Value;
    }


    public double ToRadian()
    {
      // Degrees to turns, then times 2π: 90 gives 0.25 × 2π ≈ 1.5708.
      return Value / 360 * Math.PI * 2;
    }

    public static OzRotation operator +(OzRotation x, OzRotation y)
    {
      // Each operator fills a fresh zero-degree instance, so neither operand is modified.
      OzRotation res = new OzRotation(0, OzRotationUnit.Name.Degrees);
      res.Value = x.Value + y.Value;
      return res;
    }

    public static OzRotation operator -(OzRotation x, OzRotation y)
    {
      OzRotation res = new OzRotation(0, OzRotationUnit.Name.Degrees);
      res.Value = x.Value - y.Value;
      return res;
    }

    public static OzRotation operator /(OzRotation x, OzRotation y)
    {
      OzRotation res = new OzRotation(0, OzRotationUnit.Name.Degrees);
      res.Value = x.Value / y.Value;
      return res;
    }

    public static OzRotation operator *(double x, OzRotation y)
    {
      OzRotation res = new OzRotation(0, OzRotationUnit.Name.Degrees);
      res.Value = x * y.Value;
      return res;
    }

    public static OzRotation operator *(OzRotation x, double y)
    {
      OzRotation res = new OzRotation(0, OzRotationUnit.Name.Degrees);
      res.Value = x.Value * y;
      return res;
    }
    public static OzRotation operator *(OzRotation x, OzRotation y)
    {
      OzRotation res = new OzRotation(0, OzRotationUnit.Name.Degrees);
      res.Value = x.Value * y.Value;
      return res;
    }

    public static bool operator >(OzRotation x, OzRotation y)
    {
      // Operands are dereferenced directly, so a null side throws NullReferenceException; a NaN
      // Value makes both comparisons false.
      return x.Value > y.Value;
    }

    public static bool operator <(OzRotation x, OzRotation y)
    {
      return x.Value < y.Value;
    }

    public void Add(OzRotation rot)
    {
      // Unlike operator +, this mutates the current instance, visible to every holder of it.
      this.Value = this.Value + rot.Value;
    }

    public static OzRotation Zero
    {
      // A new instance per call, so mutating the result never alters later Zero values.
      get { return new OzRotation(0, OzRotationUnit.Name.Degrees); }
    }

    public override string ToString()
    {
      // N2 rounds to two decimals with current-culture separators: 1234.567 prints as 1,234.57° in
      // an English culture.
      return this.Value.ToString("N2") + "°";
    }
  }

  /// <summary>
  /// The rotation unit is used to define the value of rotation.
  /// </summary>
  [DataContract(Name = nameof(OzRotationUnit), Namespace = "Ozeki")]
  public class OzRotationUnit : OzUnit
  {
    /// <summary>
    /// Used unit for rotation calculation.
    /// </summary>
    public static OzRotationUnit.Name Default;
    /// <summary>
    /// Turn conversion factor.
    /// </summary>
    public const double Turn = 1.0;
    /// <summary>
    /// Degree conversion factor.
    /// </summary>
    public const double Degrees = 1.0 / 360.0;
    /// <summary>
    /// Radian conversion factor.
    /// </summary>
    public const double Radian = 1.0 / (Math.PI * 2);

    /// <summary>
    /// Converts rotations given in rotation unit names to the actual conversion ratio.
    /// </summary>
    static public double FromUnitName(OzRotationUnit.Name unit)
    {
      // Returns how many turns one unit equals; Step and any other value give 0.
      switch (unit)
      {
        case Name.Turn: return 1.0;
        case Name.Degrees: return Degrees;
        case Name.Radian: return Radian;
        default: return 0.0;
      }
    }

    /// <summary>
    /// Converts rotations from unit to another unit.    
    /// </summary>
    static public double Convert(OzRotationUnit.Name from, OzRotationUnit.Name to, double val)
    {
      // Equal units return val untouched, the only path where Step yields a nonzero result, since
      // Step has no source case below.
      if (from == to) return val;
      double tmpVal = 0.0;
      switch (from)
      {
        case Name.Turn: tmpVal = val; break;
        case Name.Degrees: tmpVal = val * Degrees; break;
        case Name.Radian: tmpVal = val * Radian; break;
      }
      switch (to)
      {
        case Name.Turn: return tmpVal;
        // Dividing turns by turns-per-degree: Convert(Radian, Degrees, π) is π × 1/(2π) = 0.5
        // turns, then 0.5 × 360 = 180.
        case Name.Degrees: return tmpVal / Degrees;
        case Name.Radian: return tmpVal / Radian;
        default: return 0.0;
      }
    }

    /// <summary>
    /// Copied from static Default at construction, so later changes to Default skip existing units;
    /// Default starts as Turn, the enum's zero value.
    /// </summary>
    public OzRotationUnit.Name Selected = OzRotationUnit.Default;

    public enum Name
    {
      Turn,
      Degrees,
      Radian,
      Step
    }
  }



}
