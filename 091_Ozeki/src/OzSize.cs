/*
 * Integer width and height as a value type, with memberwise equality, addition and subtraction,
 * and an implicit widening to OzSizeF.
 */
using System;
using System.Globalization;

namespace Ozeki;

/// <summary>
/// Whole-number width and height.
/// </summary>
[Serializable]
public struct OzSize
{
	public static readonly OzSize Empty = new OzSize();

	public OzSize(int width, int height)
	{
		Width = width;
		Height = height;
	}

	/// <summary>
	/// Takes the point's X as the width and its Y as the height.
	/// </summary>
	public OzSize(OzPoint pt) : this(pt.X, pt.Y)
	{
	}

	public int Width { get; set; }

	public int Height { get; set; }

	public bool IsEmpty => Width == 0 && Height == 0;

	public static bool operator ==(OzSize left, OzSize right) => left.Width == right.Width && left.Height == right.Height;

	public static bool operator !=(OzSize left, OzSize right) => !(left == right);

	public static OzSize operator +(OzSize a, OzSize b) => new OzSize(a.Width + b.Width, a.Height + b.Height);

	/// <summary>
	/// Subtraction can give negative sizes, for example (3,4) - (5,1) = (-2,3).
	/// </summary>
	public static OzSize operator -(OzSize a, OzSize b) => new OzSize(a.Width - b.Width, a.Height - b.Height);

	/// <summary>
	/// Implicit because every int fits in a float, though values above 2^24 lose precision.
	/// </summary>
	public static implicit operator OzSizeF(OzSize s) => new OzSizeF(s.Width, s.Height);

	public override bool Equals(object obj) => obj is OzSize s && this == s;

	public override int GetHashCode() => HashCode.Combine(Width, Height);

	public override string ToString()
	{
		return "{Width=" + Width.ToString(CultureInfo.InvariantCulture) + ", Height=" + Height.ToString(CultureInfo.InvariantCulture) + "}";
	}
}
