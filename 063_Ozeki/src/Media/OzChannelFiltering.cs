/*
 * Filters RGB channels through AForge's ChannelFiltering; Apply returns a new bitmap. Each channel
 * has a range, a fill value and a flag choosing whether values outside or inside the range are
 * replaced. The range setters silently ignore any range with Min below 0 or Max above 255; Min
 * greater than Max is not checked. The constructors pass ranges on without that check.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using AForge.Imaging.Filters;
using Ozeki.Media;

namespace Ozeki.Media
{
    public class OzChannelFiltering : IFilter
    {
        private AForge.Imaging.Filters.ChannelFiltering filter;

        /// <summary>
        /// The getter returns a new OzIntRange copy each time.
        /// </summary>
        public OzIntRange Blue
        {
            get
            {
                return new OzIntRange(filter.Blue.Min, filter.Blue.Max);
            }

            set
            {

                // For example, Min -1 or Max 256 leaves the current range in place.
                if (value.Min >= 0 && value.Max < 256)
                    filter.Blue = new AForge.IntRange(value.Min, value.Max);
            }
        }

        public OzIntRange Green
        {
            get
            {
                return new OzIntRange(filter.Green.Min, filter.Green.Max);
            }

            set
            {
                if (value.Min >= 0 && value.Max < 256)
                    filter.Green = new AForge.IntRange(value.Min, value.Max);
            }
        }

        public OzIntRange Red
        {
            get
            {
                return new OzIntRange(filter.Red.Min, filter.Red.Max);
            }

            set
            {
                if (value.Min >= 0 && value.Max < 256)
                    filter.Red = new AForge.IntRange(value.Min, value.Max);
            }
        }

        /// <summary>
        /// When true, values outside the blue range are replaced with FillBlue; when false, values
        /// inside it are.
        /// </summary>
        public bool BlueFillOutsideRange
        {
            get
            {
                return filter.BlueFillOutsideRange;
            }
            set
            {
                filter.BlueFillOutsideRange = value;
            }
        }

        public bool GreenFillOutsideRange
        {
            get
            {
                return filter.GreenFillOutsideRange;
            }
            set
            {
                filter.GreenFillOutsideRange = value;
            }
        }

        public bool RedFillOutsideRange
        {
            get
            {
                return filter.RedFillOutsideRange;
            }
            set
            {
                filter.RedFillOutsideRange = value;
            }
        }

        /// <summary>
        /// Ranges are handed to AForge without the 0 to 255 check the setters apply.
        /// </summary>
        public OzChannelFiltering(OzIntRange red, OzIntRange green, OzIntRange blue)
        {
            filter = new ChannelFiltering(new AForge.IntRange(red.Min, red.Max), new AForge.IntRange(green.Min, green.Max), new AForge.IntRange(blue.Min, blue.Max));
        }

        public OzChannelFiltering()
        {
            // Without arguments every channel keeps 100 to 150.
            filter = new ChannelFiltering(new AForge.IntRange(100, 150), new AForge.IntRange(100, 150), new AForge.IntRange(100, 150));
        }

        /// <summary>
        /// Replacement value for blue, used on whichever side of the range BlueFillOutsideRange
        /// selects.
        /// </summary>
        public byte FillBlue
        {
            get
            {
                return filter.FillBlue;
            }
            set
            {
                filter.FillBlue = value;
            }
        }

        public byte FillGreen
        {
            get

            {
                return filter.FillGreen;
            }
            set
            {
                filter.FillGreen = value;
            }
        }

        public byte FillRed
        {
            get
            {
                return filter.FillRed;
            }
            set
            {
                filter.FillRed = value;
            }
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
