using System.Drawing;
using System.Drawing.Imaging;
using AForge.Imaging.Filters;


namespace Ozeki.Media
{
    /// <summary>
    /// Sharpen image.
    /// 
    /// Initial image:  
    /// <img src="img/imaging/sample1.png" width="320" height="240" />   
    /// Result image:  
    /// <img src="img/imaging/sharp.png" width="320" height="240" />   
    /// </summary>
    /// 
    public class OzSharpen : IFilter
    {
        /// <summary>
        /// The wrapped AForge Sharpen filter; every property below casts it to Convolution so
        /// settings act on its kernel and thresholds directly.
        /// </summary>
        private AForge.Imaging.Filters.Sharpen filter;

        /// <summary>
        /// Divisor
        /// </summary>
        /// 
        public int Divisor
        {
            get { return ((AForge.Imaging.Filters.Convolution)filter).Divisor; }
            // Sharpen inherits from Convolution, so this cast always succeeds and changes go
            // straight to the live filter.
            set { ((AForge.Imaging.Filters.Convolution)filter).Divisor = value; }
        }

        /// <summary>
        /// Dynamic divisor for edges
        /// </summary>
        /// 
        public bool DynamicDivisorForEdges
        {
            get { return ((AForge.Imaging.Filters.Convolution)filter).DynamicDivisorForEdges; }
            set { ((AForge.Imaging.Filters.Convolution)filter).DynamicDivisorForEdges = value; }
        }

        /// <summary>
        /// Threshold.
        /// </summary>
        /// 
        public int Treshold
        {
            get { return ((AForge.Imaging.Filters.Convolution)filter).Threshold; }
            set { ((AForge.Imaging.Filters.Convolution)filter).Threshold = value; }
        }

        /// <summary>
        /// Process alpha channel or not.
        /// </summary>
        /// 
        public bool ProcessAlpha
        {
            get { return ((AForge.Imaging.Filters.Convolution)filter).ProcessAlpha; }
            set { ((AForge.Imaging.Filters.Convolution)filter).ProcessAlpha = value; }
        }

        /// <summary>
        /// Convolution kernel.
        /// </summary>
        /// 
        public int[,] Kernel
        {
            get { return ((AForge.Imaging.Filters.Convolution)filter).Kernel; }
            // Replacing the kernel changes what "sharpen" means; the wrapper keeps no copy and
            // does not restore the default one.
            set { ((AForge.Imaging.Filters.Convolution)filter).Kernel = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OzSharpen"/> class.
        /// </summary>
        /// 
        public OzSharpen()
        {
            filter = new AForge.Imaging.Filters.Sharpen();
        }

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
            // The cast picks the copy-based Apply, which returns a new bitmap and leaves the input
            // untouched.
            return ((AForge.Imaging.Filters.BaseUsingCopyPartialFilter)filter).Apply(bitmap);
        }

        /// <summary>
        /// Format translations dictionary.
        /// </summary>
        /// 
        public System.Collections.Generic.Dictionary<PixelFormat, PixelFormat> FormatTranslations { get => ((AForge.Imaging.Filters.BaseUsingCopyPartialFilter)filter).FormatTranslations; }
    }
}
