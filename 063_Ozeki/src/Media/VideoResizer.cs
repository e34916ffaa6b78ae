/*
 * Video handler that declares raw 24-bit RGB at a chosen resolution as its supported format, and
 * forwards frames unchanged.
 */
namespace Ozeki.Media
{
    public class VideoResizer : VideoHandler
    {
        #region Variables

        private OzResolution _resizingResolution;

        #endregion

        #region Properties

        public OzResolution ResizingResolution { get { return _resizingResolution; } }

        #endregion

        #region Methods

        #region public methods
        /// <summary>
        /// Both overloads store the resolution and replace the supported formats with a single raw
        /// 24-bit RGB format of that size. OnDataReceived does not touch the frames.
        /// </summary>
        public void SetResolution(OzResolution resolution)
        {
            _resizingResolution = resolution;
            SetSupportedFormats(new VideoFormat(VideoType.RAW, _resizingResolution, OzPixelFormat.Format24bppRgb));
        }

        public void SetResolution(int width, int height)
        {
            _resizingResolution = new OzResolution(width, height);
            SetSupportedFormats(new VideoFormat(VideoType.RAW, _resizingResolution, OzPixelFormat.Format24bppRgb));
        }
        #endregion

        #region ~

        public override void OnDataReceived(object sender, VideoData data)
        {
            this.SendData(data);
        }
        #endregion

        #endregion
    }
}
