/*
 * Rotates a bitmap with nearest-neighbour sampling through AForge's RotateNearestNeighbor.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using AForge.Imaging.Filters;
using Ozeki.Media;

namespace Ozeki.Media
{
    public class OzRotate : IFilter
    {
        private RotateNearestNeighbor filter;

        /// <summary>
        /// Rotation angle in degrees; 0, the constructor default, gives no rotation.
        /// </summary>
        public double Angle
        {
            get
            {
                return filter.Angle;
            }

            set
            {
                filter.Angle = value;
            }
        }

        /// <summary>
        /// True keeps the source dimensions and clips the corners; false enlarges the result to
        /// hold the whole rotated image.
        /// </summary>
        public bool KeepSize 
        { 
            get
            {
                return filter.KeepSize;
            } 
            set
            {
                filter.KeepSize = value;
            }
        }

        /// <summary>
        /// Color for areas of the result not covered by the rotated source.
        /// </summary>
        public Color FillColor
        {
            get
            {
                return filter.FillColor;
            }
            set
            {
                filter.FillColor = value;
            }
        }

        public OzRotate(double angle = 0, bool keepsize = true)
        {
            filter = new RotateNearestNeighbor(angle, keepsize);
        }

        public Bitmap Apply(Bitmap bitmap)
        {
            return filter.Apply(bitmap);
        }

        public Dictionary<PixelFormat, PixelFormat> FormatTranslations
        {
            get { return filter.FormatTranslations; }
        }
    }
}
