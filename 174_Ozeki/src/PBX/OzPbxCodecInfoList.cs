/*
 * CodecInfo list used for the allowed audio and video codec settings, built empty or from a given
 * list.
 */
using Ozeki.Media;
using System.Collections.Generic;

namespace Ozeki.PBX
{
	/// <summary>
	/// Pbx codec list
	/// </summary>
	public class OzPbxCodecInfoList : Ozeki.OzList<CodecInfo>
	{
		public OzPbxCodecInfoList()
		{
		}

		public OzPbxCodecInfoList(List<CodecInfo> list)
			:
			base(list)
		{
		}
	}
}
