using System;
using System.Drawing;
using System.Drawing.Imaging;
using AForge;

namespace Ozeki.Media
{
    /// <summary>
    /// Class holding information about YCbCr color in normalized RGB space.
    /// </summary>
    /// 
    /// <remarks>The structure is used by <see cref="YCbCrExtractChannel"/>,
    /// <see cref="YCbCrLinear"/>, <see cref="YCbCrFiltering"/> classes to specify
    /// color value.</remarks>
    /// 
    public class OzYCbCr
    {
        /// <summary>
        /// Cr (Red) color value.
        /// </summary>
        public float Cr { get; set; }

        /// <summary>
        /// Cb (Blue) color value.
        /// </summary>
        public float Cb { get; set; }

        /// <summary>
        /// Y (Luminance) color value.
        /// </summary>
        public float Y { get; set; }

        /// <summary>
        /// Initialize <see cref="OzYCbCr"/> structure.
        /// </summary>
        /// 
        /// <param name="y">Y (Luminance) color value</param>
        /// <param name="cb">Cb (Blue) color value</param>
        /// <param name="cr">Cr (Red) color value</param>
        /// 
        public OzYCbCr(float y, float cb, float cr)
        {
            // Parameters arrive in Y, Cb, Cr order but are stored in reverse; the values are the
            // same either way.
            Cr = cr;
            Cb = cb;
            Y = y;
        }
    }

    /// <summary>
    /// Perform filtering of an image using specified ranges for Y, Cb and Cr channels.
    /// </summary>
    /// 
    /// <remarks><para>The filter allows to filter out (fill with specified color)
    /// all pixels, which color belongs/doesn't belong to specified YCbCr color range.</para>
    /// 
    /// <para>The filter receives input image in RGB color space, converts it to
    /// <see cref="OzYCbCr"/> values using, performs filtering of YCbCr values and
    /// converts filtered values back to RGB. To perform filtering in YCbCr color
    /// space <see cref="YCbCrFilter"/> class should be used.</para>
    /// 
    /// <para>The filter accepts 24 and 32 bpp color images for processing.</para>
    ///
    /// <para>Check also <see cref="EuclideanColorFiltering"/> and <see cref="ColorFiltering"/> classes, which perform
    /// filtering in RGB color space. They would allow containing only those areas of the image, which
    /// have some particular color (i.e. grass with its greenish color).</para>
    /// 
    /// <para>Sample usage:</para>
    /// <code>
    /// // create filter
    /// YCbCrFiltering filter = new YCbCrFiltering( );
    /// // set color ranges to keep
    /// filter.Cb = new AForge.Range( 0.08f, 0.5f );
    /// filter.Cr = new AForge.Range( -0.5f, 0.5f );
    /// // apply the filter
    /// filter.ApplyInPlace( image );
    /// </code>
    /// 
    /// <para>Initial image:</para>
    /// <img src="img/imaging/sample3.png" width="480" height="361" />
    /// <para>Cb: [0.08, 0.5]</para>
    /// <para>Cr: [0.0, 0.5]</para>
    /// <para><img src="img/imaging/smallsample1.png" width="480" height="361" /></para>
    /// <para>Cb: [-0.1, 0.5]</para>
    /// <para>Cr: [0.12, 0.87]</para>
    /// <para><img src="img/imaging/smallsample2.png" width="480" height="361" /></para>
    /// </remarks>
    /// 
    /// <seealso cref="YCbCrFilter"/>
    /// <seealso cref="ColorFiltering"/>
    /// <seealso cref="EuclideanColorFiltering"/>
    /// 
    public class OzYbCrFiltering : IFilter
    {
        /// <summary>
        /// The wrapped filter; ranges and fill colour are converted to AForge types on every get
        /// and set.
        /// </summary>
        private AForge.Imaging.Filters.YCbCrFiltering filter;

        /// <summary>
        /// Cb color component value range to keep.
        /// </summary>
        /// 
        /// <remarks><para>The property allows to set color levels to keep. Only areas,
        /// which color is inside the pecified color range, are kept. Areas, which color
        /// is outside the specified color range, are filled with <see cref="FillColor"/>
        /// color.</para>
        /// 
        /// <para>The filter operates in <b>YCbCr</b> color space (see information about
        /// <see cref="OzYCbCr"/> color space). Cb color component is in the [-0.5, 0.5]
        /// range. Initial range is [-0.5, 0.2].</para>
        /// </remarks>
        /// 
        public OzRange Cb
        {
            // Returns a new OzRange each time, so changing the returned value does not affect the
            // filter; assign the property instead.
            get { return new OzRange(filter.Cb.Min, filter.Cb.Max); }
            // Only Min and Max are copied; the library does not check them against the documented
            // [-0.5, 0.5] range.
            set { filter.Cb = new AForge.Range(value.Min, value.Max); }
        }

        /// <summary>
        /// Cr color component value range to keep.
        /// </summary>
        ///
        /// <remarks><para>The property allows to set color levels to keep. Only areas,
        /// which color is inside the pecified color range, are kept. Areas, which color
        /// is outside the specified color range, are filled with <see cref="FillColor"/>
        /// color.</para>
        /// 
        /// <para>The filter operates in <b>YCbCr</b> color space (see information about
        /// <see cref="OzYCbCr"/> color space). Cr color component is in the [-0.5, 0.5]
        /// range. Initial range is [0, 2].</para>
        /// </remarks>
        /// 
        public OzRange Cr
        {
            get { return new OzRange(filter.Cr.Min, filter.Cr.Max); }
            // Values outside [-0.5, 0.5] are passed through unchanged to the filter.
            set { filter.Cr = new AForge.Range(value.Min, value.Max); }
        }

        /// <summary>
        /// Y color component value range to keep.
        /// </summary>
        /// 
        /// <remarks><para>The property allows to set color levels to keep. Only areas,
        /// which color is inside the pecified color range, are kept. Areas, which color
        /// is outside the specified color range, are filled with <see cref="FillColor"/>
        /// color.</para>
        /// 
        /// <para>The filter operates in <b>YCbCr</b> color space (see information about
        /// <see cref="OzYCbCr"/> color space). Y color component is in the [0, 1] range.
        /// It represents intensinty of pixels. Initial range is [0, 1].</para>
        /// </remarks>
        /// 
        public OzRange Y
        {
            // Y is intensity in [0, 1]; like Cb and Cr, the getter returns a copy.
            get { return new OzRange(filter.Y .Min, filter.Y.Max); }
            set { filter.Y = new AForge.Range(value.Min, value.Max); }
        }

        /// <summary>
        /// Cb color component update flag.
        /// </summary>
        /// 
        /// <remarks>The property specifies if Cb (Blue) component should be updated, when
        /// filled. Filling is done using <see cref="FillColor"/>.</remarks>
        /// 
        public bool UpdateCb
        {
            get { return filter.UpdateCb; }
            // When false, filled pixels keep their original Cb and only the enabled components
            // take FillColor values.
            set { filter.UpdateCb = value; }
        }

        /// <summary>
        /// Cr color component update flag.
        /// </summary>
        /// 
        /// <remarks>The property specifies if Cr (Red) component should be updated, when
        /// filled. Filling is done using <see cref="FillColor"/>.</remarks>
        /// 
        public bool UpdateCr
        {
            get { return filter.UpdateCr; }
            set { filter.UpdateCr = value; }
        }

        /// <summary>
        /// Y color component update flag.
        /// </summary>
        /// 
        /// <remarks>The property specifies if Y (Luminance) component should be updated, when
        /// filled. Filling is done using <see cref="FillColor"/>.</remarks>
        /// 
        public bool UpdateY
        {
            get { return filter.UpdateY; }
            set { filter.UpdateY = value; }
        }

        /// <summary>
        /// Fill pixels outside of the specified range or inside of it.
        /// </summary>
        /// 
        /// <remarks><para><note>Setting this property to <b>false</b> results in filling pixels,
        /// which color falls inside of the specified color range with <see cref="FillColor"/>.
        /// Areas with color outside the range are kept with their initial color.</note></para>
        /// 
        /// <para>Default value is set to <see langword="true"/>.</para></remarks>
        /// 
        public bool FillOutsideRange
        {
            get { return filter.FillOutsideRange; }
            // True fills pixels outside the ranges; false inverts this and fills the pixels inside
            // them.
            set { filter.FillOutsideRange = value; }
        }

        /// <summary>
        /// Fill color in YCbCr format.
        /// </summary>
        /// 
        /// <remarks>The property specifies color value, which is used for filling areas outside/inside
        /// of <see cref="FillOutsideRange"/> range.</remarks>
        /// 
        public OzYCbCr Fillcolor
        {
            // A new OzYCbCr is built on each read, so setting its fields does not change the fill
            // colour; assign a whole value.
            get { return new OzYCbCr(filter.FillColor.Y, filter.FillColor.Cb, filter.FillColor.Cr); }
            // Arguments go in Y, Cb, Cr order to match the AForge constructor.
            set { filter.FillColor = new AForge.Imaging.YCbCr(value.Y, value.Cb, value.Cr); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OzYbCrFiltering"/> class with
        /// Cb set to [-0.5, 0.2] and Cr set to [0, 2] ranges.
        /// </summary>
        /// 
        public OzYbCrFiltering()
        {
            filter = new AForge.Imaging.Filters.YCbCrFiltering();
            // The default ranges stated in the constructor summary are applied here over the
            // library's own defaults.
            filter.Cb = new AForge.Range(-0.5f, 0.2f);
            // The Cr upper bound of 2 lies above the documented top of 0.5, so no Cr value is
            // excluded from above.
            filter.Cr = new AForge.Range(0f, 2);

        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="OzYbCrFiltering"/> class.
        /// </summary>
        /// 
        /// <param name="yRange">Y color component range to keep.</param>
        /// <param name="cbRange">Cb color component range to keep.</param>
        /// <param name="crRange">Cr color component range to keep.</param>
        /// 
        public OzYbCrFiltering(AForge.Range yRange, AForge.Range cbRange, AForge.Range crRange)
        {
            // The three ranges go straight to AForge; FillColor and the update flags keep the
            // library defaults.
            filter = new AForge.Imaging.Filters.YCbCrFiltering(yRange, cbRange, crRange);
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
            // Uses the in-place partial filter's Apply.
            return ((AForge.Imaging.Filters.BaseInPlacePartialFilter)filter).Apply(bitmap);
        }

        /// <summary>
        /// Format translations dictionary.
        /// </summary>
        /// 
        public System.Collections.Generic.Dictionary<PixelFormat, PixelFormat> FormatTranslations { get => ((AForge.Imaging.Filters.BaseInPlacePartialFilter)filter).FormatTranslations; }
    }
}
