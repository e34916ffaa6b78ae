using System.Drawing;
using System.Drawing.Imaging;
using AForge;

namespace Ozeki.Media
{
    /// <summary>
    /// Simple postarization effect.
    /// This class implements simple filter, which screens image to given number of color levels.
    /// </summary>
    /// 
    public class OzSimplePostarization : IFilter
    {
        /// <summary>
        /// The wrapped filter; this class only maps its own enum and forwards the interval.
        /// </summary>
        private AForge.Imaging.Filters.SimplePosterization filter;


        /// <summary>
        /// Posterization filling type.
        /// </summary>
        /// 
        public PosterizationFillingType FillingType {
            get {
                // Maps the AForge filling type to this library's enum; anything unrecognised reads
                // back as Average.
                switch (filter.FillingType)
                {
                    case AForge.Imaging.Filters.SimplePosterization.PosterizationFillingType.Min:
                        return PosterizationFillingType.Min;
                    case AForge.Imaging.Filters.SimplePosterization.PosterizationFillingType.Max:
                        return PosterizationFillingType.Max;
                    case AForge.Imaging.Filters.SimplePosterization.PosterizationFillingType.Average:
                        return PosterizationFillingType.Average;

                }
                // Fallback for an AForge value none of the cases match.
                return PosterizationFillingType.Average;
            }
            set {
                // A value outside the three cases leaves the current filling type unchanged rather
                // than throwing.
                switch (value)
                {
                    case PosterizationFillingType.Min:
                        filter.FillingType = AForge.Imaging.Filters.SimplePosterization.PosterizationFillingType.Min;
                        break;
                    case PosterizationFillingType.Max:
                        filter.FillingType = AForge.Imaging.Filters.SimplePosterization.PosterizationFillingType.Max;
                        break;
                    case PosterizationFillingType.Average:
                        filter.FillingType = AForge.Imaging.Filters.SimplePosterization.PosterizationFillingType.Average;
                        break;
                }
            }
        }

        /// <summary>
        /// Posterization interval. If N is the interval value,
        /// then the image will have 256/N levels.
        /// </summary>
        /// 
        /// <remarks>Default value is set to <b>32</b>.</remarks>
        /// 
        public byte SimplePostarization
        {
            get { return filter.PosterizationInterval; }
            // An interval of 64 gives 256/64 = 4 levels per channel.
            set { filter.PosterizationInterval = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OzSimplePostarization"/> class.
        /// </summary>
        /// 
        public OzSimplePostarization()
        {
            filter = new AForge.Imaging.Filters.SimplePosterization();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OzSimplePostarization"/> class.
        /// </summary>
        /// 
        /// <param name="FillingType">Posterization type</param>
        /// 
        public OzSimplePostarization(AForge.Imaging.Filters.SimplePosterization.PosterizationFillingType FillingType)
        {
            // Takes the AForge enum directly, unlike the FillingType property, which uses this
            // library's enum.
            filter = new AForge.Imaging.Filters.SimplePosterization(FillingType)
;        }

        /// <summary>
        /// Apply filter to an image.
        /// </summary>
        /// 
        /// <param name="bitmap"><see cref="Bitmap">Bitmap</see> class to be processed.</param>
        /// 
        /// <returns>Returns the result of the filter applied.</returns>
        /// 
        public Bitmap Apply(Bitmap bitmap)
        {
            // The in-place base class is used, so the result comes from the same filter family
            // that edits pixels without a separate output pass.
            return ((AForge.Imaging.Filters.BaseInPlacePartialFilter)filter).Apply(bitmap);
        }

        /// <summary>
        /// Format translations dictionary.
        /// </summary>
        /// 
        public System.Collections.Generic.Dictionary<PixelFormat, PixelFormat> FormatTranslations { get => ((AForge.Imaging.Filters.BaseInPlacePartialFilter)filter).FormatTranslations; }
    }
}
