using System;

namespace Ozeki;

/// <summary>
/// Picture or video size in pixels; a null resolution means "not set".
/// </summary>
[Serializable]
public class OzResolution : IEquatable<OzResolution>
{
	public OzResolution(int width, int height)
	{
		Width = width;
		Height = height;
	}

	public int Width { get; set; }

	public int Height { get; set; }

	/// <summary>
	/// Width divided by height, 0 when the height is 0.
	/// </summary>
	public double Ratio => Height == 0 ? 0 : (double)Width / Height;

	/// <summary>
	/// Number of pixels, width times height.
	/// </summary>
	public int GetPixels() => Width * Height;

	/// <summary>
	/// Whichever of the two has a pixel count nearer to this one; the first on a tie.
	/// </summary>
	public OzResolution GetClosest(OzResolution first, OzResolution second)
	{
		long pixels = GetPixels();
		return Math.Abs(first.GetPixels() - pixels) <= Math.Abs(second.GetPixels() - pixels) ? first : second;
	}

	public bool Equals(OzResolution other) => other is not null && Width == other.Width && Height == other.Height;

	public override bool Equals(object obj) => obj is OzResolution r && Equals(r);

	public override int GetHashCode() => HashCode.Combine(Width, Height);

	public static bool operator ==(OzResolution a, OzResolution b) => a is null ? b is null : a.Equals(b);

	public static bool operator !=(OzResolution a, OzResolution b) => !(a == b);

	public override string ToString() => Width + "x" + Height;
}
