namespace Ozeki.Web.AV
{
    /// <summary>
    /// MJPEG streamer view model
    /// </summary>
    public class OzGPC_MJPEGStreamer_Model : OzGPC_Model
    {
        /// <summary>
        /// Only for schema
        /// </summary>
        public OzGPC_Image VideoStreamer { get; set; }
    }
}
