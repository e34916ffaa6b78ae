/*
 * Audio-only codec checkbox list, passing CodecMediaType.Audio to the shared codec filter.
 */
using Ozeki.Media;

namespace Ozeki.PBX
{
	/// <summary>
	/// GeneratedCheckBoxCodec0_PbxAudioCodec
	/// </summary>
	internal class OzGPC_GeneratedCheckBox_PbxAudioCodec : OzGPC_GeneratedCheckBox_PbxCodec
	{
		public OzGPC_GeneratedCheckBox_PbxAudioCodec()
			:
			base(CodecMediaType.Audio)
		{
		}
	}
}
