/*
 * Lists the selectable codecs of one media type as checkboxes backing an OzPbxCodecInfoList.
 */
using Ozeki.Media;
using System;
using System.Linq;

namespace Ozeki.PBX
{
	/// <summary>
	/// pbx_codec1, pbx_codec2
	/// </summary>
	public class OzGPC_GeneratedCheckBox_PbxCodec : OzGPC_CheckBoxList<OzPbxCodecInfoList, CodecInfo>
	{
		public OzGPC_GeneratedCheckBox_PbxCodec(CodecMediaType filter)
			:
			base(SelectableCodecManager.CreateInstance().GetCodecs().Where(codec => codec.MediaType.Equals(filter)).ToList<object>(), 1, false)
		{
		}

		/// <summary>
		/// Maps a checkbox name back to its codec by ToString text. First throws if none matches.
		/// </summary>
		public override CodecInfo AddParam(string cbName)
		{
			return SelectableCodecManager.CreateInstance().GetCodecs().Where(codec => (codec).ToString().Equals(cbName)).First();
		}
	}
}
