/*
 * Supplies a fixed default color built from the R, G and B constants.
 */
namespace Ozeki
{
	public static class XDDefaultColor
	{
		public const int R = 250;
		public const int G = 50;
		public const int B = 80;

		public static OzColor color()
		{
			return OzColor.FromArgb(XDDefaultColor.R, XDDefaultColor.G, XDDefaultColor.B);
		}
	}
}
