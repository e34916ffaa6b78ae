/*
 * Registers codec factories under fixed payload numbers and enables a default subset. The
 * CodecG711ALaw, CodecG711uLaw, Opus, DTMFEventCodec, H.264 and L16 factories are registered on
 * every OS. The larger native set is registered only on Windows, and G729 only when the license
 * flag allows it.
 */
using Ozeki.Common;

namespace Ozeki.Media;

public class SelectableCodecManager : SelectableCodecManagerWrapper
{
	public SelectableCodecManager()
	{
		AddCodecFactory(8, new CodecG711ALaw());
		AddCodecFactory(0, new CodecG711uLaw());
		AddCodecFactory(120, new CodecFactoryOpus(48000));
		AddCodecFactory(101, new DTMFEventCodec());
		if (CommonOS.Os == OsType.Win)
		{
			AddCodecFactory(98, new CodecFactoryiLBC(20));
			AddCodecFactory(9, new CodecFactoryG722());
			AddCodecFactory(3, new CodecFactoryGSM());
			AddCodecFactory(97, new CodecFactorySpeex(8000));
			AddCodecFactory(100, new CodecFactorySpeex(16000));
			AddCodecFactory(108, new CodecFactorySpeex(32000));
			AddCodecFactory(102, new CodecFactoryH263Plus());
			AddCodecFactory(15, new CodecFactoryG728());
			AddCodecFactory(4, new CodecFactoryG723());
			AddCodecFactory(104, new CodecFactoryG726(16000));
			AddCodecFactory(105, new CodecFactoryG726(24000));
			AddCodecFactory(106, new CodecFactoryG726(32000));
			AddCodecFactory(107, new CodecFactoryG726(40000));
			AddCodecFactory(34, new CodecFactoryH263());
			// On Windows, G722, G726 at 16000, iLBC, GSM, H263 and H263Plus are enabled. Speex,
			// G728, G723 and the other G726 rates are registered but not enabled here.
			EnableCodec(9);
			EnableCodec(104);
			EnableCodec(98);
			EnableCodec(3);
			EnableCodec(34);
			EnableCodec(102);
		}
		AddCodecFactory(99, new CodecFactoryH264());
		AddCodecFactory(103, new CodecFactoryL16(8000, 1));
		AddCodecFactory(11, new CodecFactoryL16(44000, 1));
		AddCodecFactory(10, new CodecFactoryL16(44000, 2));
		if (LicenseManagement.Instance.Legitimacy.G729Enabled)
		{
			AddCodecFactory(18, new CodecFactoryG729());
		}
		EnableCodec(8);
		EnableCodec(0);
		EnableCodec(120);
		EnableCodec(101);
		EnableCodec(99);
	}

	public static SelectableCodecManager CreateInstance()
	{
		return new SelectableCodecManager();
	}
}
