/*
 * Floating-point width and height as a value type, with memberwise equality and a truncating
 * conversion to OzSize.
 */
using System;
using System.Globalization;

namespace Ozeki;

/// <summary>
/// Width and height as floating-point values.
/// </summary>
[Serializable]
public struct OzSizeF
{
	public static readonly OzSizeF Empty = new OzSizeF();

	public OzSizeF(float width, float height)
	{
		Width = width;
		Height = height;
	}

	public float Width { get; set; }

	public float Height { get; set; }

	public bool IsEmpty => Width == 0 && Height == 0;

	/// <summary>
	/// Uses exact float comparison; NaN never equals itself, so a size holding NaN is not == to
	/// itself.
	/// </summary>
	public static bool operator ==(OzSizeF left, OzSizeF right) => left.Width == right.Width && left.Height == right.Height;

	public static bool operator !=(OzSizeF left, OzSizeF right) => !(left == right);

	/// <summary>
	/// The cast truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
	/// </summary>
	public OzSize ToSize() => new OzSize((int)Width, (int)Height);

	public override bool Equals(object obj) => obj is OzSizeF s && this == s;

	public override int GetHashCode() => HashCode.Combine(Width, Height);

	public override string ToString()
	{
		return "{Width=" + Width.ToString(CultureInfo.InvariantCulture) + ", Height=" + Height.ToString(CultureInfo.InvariantCulture) + "}";
	}
}
