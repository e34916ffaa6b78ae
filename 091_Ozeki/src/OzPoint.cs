/*
 * Integer 2-D point value type, with conversions from OzPointF, arithmetic with OzSize, and
 * field-wise equality.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Ozeki;


[Serializable]
[ComVisible(true)]
public struct OzPoint
{
	public static readonly OzPoint Empty = new OzPoint();


	public static OzPoint Ceiling(OzPointF value)
	{
		// checked makes a coordinate outside int range throw OverflowException; for example, (1.2,
		// -1.2) gives (2, -1).
		int x = checked((int)Math.Ceiling(value.X));
		int y = checked((int)Math.Ceiling(value.Y));
		return new OzPoint(x, y);
	}


	public static OzPoint Round(OzPointF value)
	{
		// Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
		int x = checked((int)Math.Round(value.X));
		int y = checked((int)Math.Round(value.Y));
		return new OzPoint(x, y);
	}


	public static OzPoint Truncate(OzPointF value)
	{
		// Casting truncates toward zero, so -1.7 gives -1.
		int x = checked((int)value.X);
		int y = checked((int)value.Y);
		return new OzPoint(x, y);
	}

	public static OzPoint operator +(OzPoint pt, OzSize sz)
	{
		return Add(pt, sz);
	}


	public static bool operator ==(OzPoint left, OzPoint right)
	{
		return left.X == right.X && left.Y == right.Y;
	}


	public static bool operator !=(OzPoint left, OzPoint right)
	{
		return !(left == right);
	}


	public static OzPoint operator -(OzPoint pt, OzSize sz)
	{
		return Subtract(pt, sz);
	}


	public static explicit operator OzSize(OzPoint p)
	{
		return new OzSize(p.X, p.Y);
	}


	public static implicit operator OzPointF(OzPoint p)
	{
		return new OzPointF(p.X, p.Y);
	}

	public OzPoint(int dw)
	{
		// Packs y in the high 16 bits and a signed x in the low 16 bits: 0x0002FFFF gives x -1 and
		// y 2.
		y = dw >> 16;
		x = unchecked((short)(dw & 0xFFFF));
	}


	public OzPoint(OzSize sz)
	{
		x = sz.Width;
		y = sz.Height;
	}


	public OzPoint(int x, int y)
	{
		this.x = x;
		this.y = y;
	}


	public bool IsEmpty => x == 0 && y == 0;

	public int X
	{
		get { return x; }
		set { x = value; }
	}

	public int Y
	{
		get { return y; }
		set { y = value; }
	}

	private int x;
	private int y;


	public override bool Equals(object obj)
	{
		if (!(obj is OzPoint))
			return false;

		return this == (OzPoint)obj;
	}


	public override int GetHashCode()
	{
		// With XOR, (1,2) and (2,1) share hash 3; Equals still tells them apart.
		return x ^ y;
	}



	public void Offset(int dx, int dy)
	{
		// Mutates this struct, so calling it on a copy, such as a value returned by a property,
		// leaves the original unchanged.
		X += dx;
		Y += dy;
	}


	public override string ToString()
	{
		// Uses invariant culture, giving text such as {X=3,Y=-4}.
		return "{X=" + x.ToString(CultureInfo.InvariantCulture) + ",Y=" + y.ToString(CultureInfo.InvariantCulture) + "}";
	}


	public static OzPoint Add(OzPoint pt, OzSize sz)
	{
		return new OzPoint(pt.X + sz.Width, pt.Y + sz.Height);
	}


	public void Offset(OzPoint p)
	{
		Offset(p.X, p.Y);
	}


	public static OzPoint Subtract(OzPoint pt, OzSize sz)
	{
		return new OzPoint(pt.X - sz.Width, pt.Y - sz.Height);
	}
}
