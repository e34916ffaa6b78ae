/*
 * Video-only codec checkbox list, passing CodecMediaType.Video to the shared codec filter.
 */
using Ozeki.Media;

namespace Ozeki.PBX
{
	/// <summary>
	/// GeneratedCheckBoxCodec1_PbxVideoCodec
	/// </summary>
	internal class OzGPC_GeneratedCheckBox_PbxVideoCodec : OzGPC_GeneratedCheckBox_PbxCodec
	{
		public OzGPC_GeneratedCheckBox_PbxVideoCodec()
			:
			base(CodecMediaType.Video)
		{
		}
	}
}
