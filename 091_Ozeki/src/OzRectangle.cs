/*
 * Value type for an integer rectangle: position and size are stored, and the edges, location and
 * size are computed from them on each read.
 */
using System;
using System.Globalization;

namespace Ozeki;

/// <summary>
/// Rectangle of whole-number position and size; Right and Bottom are exclusive.
/// </summary>
[Serializable]
public struct OzRectangle
{
	public static readonly OzRectangle Empty = new OzRectangle();

	public OzRectangle(int x, int y, int width, int height)
	{
		X = x;
		Y = y;
		Width = width;
		Height = height;
	}

	public OzRectangle(OzPoint location, OzSize size) : this(location.X, location.Y, size.Width, size.Height)
	{
	}

	public int X { get; set; }

	public int Y { get; set; }

	public int Width { get; set; }

	public int Height { get; set; }

	public int Left => X;

	public int Top => Y;

	public int Right => X + Width;

	public int Bottom => Y + Height;

	public OzPoint Location => new OzPoint(X, Y);

	public OzSize Size => new OzSize(Width, Height);

	/// <summary>
	/// Only the all-zero rectangle is empty; a zero-size rectangle at (5, 5) is not.
	/// </summary>
	public bool IsEmpty => X == 0 && Y == 0 && Width == 0 && Height == 0;

	/// <summary>
	/// Right and Bottom are excluded: for X=0 and Width=10, x=9 is inside and x=10 is not. A zero
	/// or negative width contains nothing.
	/// </summary>
	public bool Contains(int x, int y) => X <= x && x < Right && Y <= y && y < Bottom;

	public static bool operator ==(OzRectangle a, OzRectangle b) => a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;

	public static bool operator !=(OzRectangle a, OzRectangle b) => !(a == b);

	public override bool Equals(object obj) => obj is OzRectangle r && this == r;

	public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);

	public override string ToString()
	{
		// Uses the invariant culture, giving for example {X=1,Y=2,Width=3,Height=4}.
		return "{X=" + X.ToString(CultureInfo.InvariantCulture) + ",Y=" + Y.ToString(CultureInfo.InvariantCulture) +
			",Width=" + Width.ToString(CultureInfo.InvariantCulture) + ",Height=" + Height.ToString(CultureInfo.InvariantCulture) + "}";
	}
}
