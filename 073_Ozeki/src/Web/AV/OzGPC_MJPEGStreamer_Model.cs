/*
 * Model holding the image element used to show an MJPEG stream.
 */
namespace Ozeki.Web.AV
{
	public class OzGPC_MJPEGStreamer_Model : OzGPC_Model
	{
		public OzGPC_MJPEGStreamer_Model() { }

		public OzGPC_Image VideoStreamer { get; set; }
	}
}
