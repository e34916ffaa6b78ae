using System.Drawing;
using System.Drawing.Imaging;
using AForge;
using AForge.Imaging;

namespace Ozeki.Media
{
    /// <summary>
    /// Water wave distortion.
    /// The filter produces wave distortion on specified direction.
    /// It moves each pixel by specified distance in both X and Y directions.
    /// </summary>
    /// 
    public class OzWaterWave : IFilter
    {
        /// <summary>
        /// The wrapped filter; the constructor overrides its defaults.
        /// </summary>
        private AForge.Imaging.Filters.WaterWave filter;

        /// <summary>
        /// Horizontal waves count.
        /// </summary>
        /// 
        public int HorizontalWavesCount
        {
            get { return filter.HorizontalWavesCount; }
            set { filter.HorizontalWavesCount = value; }
        }

        /// <summary>
        /// Horizontal waves amplitude.
        /// </summary>
        /// 
        public int HorizontalWavesAmplitude
        {
            get { return filter.HorizontalWavesAmplitude; }
            set { filter.HorizontalWavesAmplitude = value; }
        }

        /// <summary>
        /// Vertical waves count.
        /// </summary>
        /// 
        public int VerticalWavesCount
        {
            get { return filter.VerticalWavesCount; }
            set { filter.VerticalWavesCount = value; }
        }

        /// <summary>
        /// Vertical waves amplitude.
        /// </summary>
        /// 
        public int VerticalWavesAmplitude
        {
            get { return filter.VerticalWavesAmplitude; }
            set { filter.VerticalWavesAmplitude = value; }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="OzWaterWave"/> class.
        /// </summary>
        /// 
        public OzWaterWave()
        {
            // The lines below replace the library defaults, so a new instance always starts with
            // 10 horizontal waves of amplitude 5 and 3 vertical waves of amplitude 15.
            filter = new AForge.Imaging.Filters.WaterWave();

            //Default values
            filter.HorizontalWavesCount = 10;
            filter.HorizontalWavesAmplitude = 5;

            filter.VerticalWavesCount = 3;
            filter.VerticalWavesAmplitude = 15;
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
            // Calls BaseFilter.Apply, which produces a new bitmap because a distortion reads
            // pixels from other positions.
            return ((AForge.Imaging.Filters.BaseFilter)filter).Apply(bitmap);
        }

        /// <summary>
        /// Format translations dictionary.
        /// </summary>
        /// 
        public System.Collections.Generic.Dictionary<PixelFormat, PixelFormat> FormatTranslations { get => ((AForge.Imaging.Filters.BaseFilter)filter).FormatTranslations; }
    }
}
