/*
 * Maps each OzRotateFlipType value to the System.Drawing.RotateFlipType of the same name, through
 * an extension method that callers use before rotating a Bitmap.
 */
namespace Ozeki.Media
{
    using Ozeki;

    /// <summary>
    /// Extensions for OzRotateFlipType.
    /// </summary>
    public static class OzRotateFlipTypeConvert
    {
        /// <summary>
        /// Translates the OzRotateFlipType to DrawingRotateFlipType.
        /// </summary>
        /// <param name="value">The OzRotateFlipValue.</param>
        /// <returns>The DrawingRotateFlipType</returns>
        public static System.Drawing.RotateFlipType ToRotateFlipType(this OzRotateFlipType value)
        {
            // Seven values are matched by name; every other value takes the default branch.
            switch (value)
            {
                case OzRotateFlipType.RotateNoneFlipNone:
                    return System.Drawing.RotateFlipType.RotateNoneFlipNone;

                case OzRotateFlipType.Rotate90FlipNone:
                    return System.Drawing.RotateFlipType.Rotate90FlipNone;

                case OzRotateFlipType.Rotate180FlipNone:
                    return System.Drawing.RotateFlipType.Rotate180FlipNone;

                case OzRotateFlipType.Rotate270FlipNone:
                    return System.Drawing.RotateFlipType.Rotate270FlipNone;

                case OzRotateFlipType.RotateNoneFlipX:
                    return System.Drawing.RotateFlipType.RotateNoneFlipX;

                case OzRotateFlipType.Rotate90FlipX:
                    return System.Drawing.RotateFlipType.Rotate90FlipX;

                case OzRotateFlipType.RotateNoneFlipY:
                    return System.Drawing.RotateFlipType.RotateNoneFlipY;

                // Rotate270FlipX is returned for any value not matched above, including values
                // outside the named members.
                default:
                    return System.Drawing.RotateFlipType.Rotate270FlipX;
            }
        }

    }
}
