/*
 * Floating-point 2-D point value type with OzSize and OzSizeF arithmetic and exact field-wise
 * equality.
 */
using System.Globalization;
using System.Runtime.InteropServices;

namespace Ozeki;
using System;

[Serializable]
[ComVisible(true)]
public struct OzPointF
{
	public static readonly OzPointF Empty = new OzPointF();

	public static OzPointF operator +(OzPointF pt, OzSize sz)
	{
		return Add(pt, sz);
	}


	public static OzPointF operator +(OzPointF pt, OzSizeF sz)
	{
		return Add(pt, sz);
	}

	public static bool operator ==(OzPointF left, OzPointF right)
	{
		// Compares floats exactly, so a point with a NaN coordinate is not equal to itself,
		// through either == or Equals.
		return left.X == right.X && left.Y == right.Y;
	}


	public static bool operator !=(OzPointF left, OzPointF right)
	{
		return !(left == right);
	}


	public static OzPointF operator -(OzPointF pt, OzSize sz)
	{
		return Subtract(pt, sz);
	}


	public static OzPointF operator -(OzPointF pt, OzSizeF sz)
	{
		return Subtract(pt, sz);
	}


	public OzPointF(float x, float y)
	{
		this.x = x;
		this.y = y;
	}


	/// <summary>
	/// True only for exactly (0, 0), which is also the Empty value.
	/// </summary>
	public bool IsEmpty => x == 0f && y == 0f;


	public float X
	{
		get { return x; }
		set { x = value; }
	}


	public float Y
	{
		get { return y; }
		set { y = value; }
	}

	private float x;
	private float y;


	public override bool Equals(object obj)
	{
		if (!(obj is OzPointF))
			return false;
		return this == (OzPointF)obj;
	}


	public override int GetHashCode()
	{
		// Truncates each coordinate before the XOR: (1.2, 3.7) and (1.9, 3.1) both hash to 1 ^ 3 =
		// 2.
		return unchecked((int)x) ^ unchecked((int)y);
	}


	public override string ToString()
	{
		// Uses the current culture, so the decimal separator varies by locale, unlike OzPoint's
		// invariant output.
		return "{X=" + x.ToString(CultureInfo.CurrentCulture) + ", Y=" + y.ToString(CultureInfo.CurrentCulture) + "}";
	}


	public static OzPointF Add(OzPointF pt, OzSize sz)
	{
		// Integer sizes widen to float before adding.
		return new OzPointF(pt.X + sz.Width, pt.Y + sz.Height);
	}


	public static OzPointF Add(OzPointF pt, OzSizeF sz)
	{
		return new OzPointF(pt.X + sz.Width, pt.Y + sz.Height);
	}


	public static OzPointF Subtract(OzPointF pt, OzSize sz)
	{
		return new OzPointF(pt.X - sz.Width, pt.Y - sz.Height);
	}


	public static OzPointF Subtract(OzPointF pt, OzSizeF sz)
	{
		return new OzPointF(pt.X - sz.Width, pt.Y - sz.Height);
	}
}
