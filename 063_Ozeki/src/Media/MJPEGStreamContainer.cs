/*
 * Adds nothing to OzBaseMJPEGStreamContainer beyond offering it with a public parameterless
 * constructor.
 */
using Ozeki;

namespace Ozeki.Media
{
    /// <summary>
    /// StreamContainer represents a MJPEG SteamContainer for the MJPEGStreamer sever
    /// </summary>
    public class MJPEGStreamContainer : OzBaseMJPEGStreamContainer
    {
        public MJPEGStreamContainer()
        { }
    }
}
