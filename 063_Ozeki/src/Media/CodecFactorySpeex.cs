/*
 * Produces Speex codecs for one sample rate and maps that rate to the payload type used in the
 * description. 16000 and 32000 get their own types, and any other rate keeps the plain SPEEX type.
 */
using Ozeki.Common;

namespace Ozeki.Media;

internal class CodecFactorySpeex : ICodecFactory
{
	private int _sampleRate;

	private CodecPayloadType _payloadType;

	public string EncodingName => "speex";

	public CodecPayloadType PayloadType => (CodecPayloadType)(-1);

	public CodecFactorySpeex(int sampleRate)
	{
		_sampleRate = sampleRate;
		_payloadType = CodecPayloadType.SPEEX;
		if (sampleRate == 16000)
		{
			_payloadType = CodecPayloadType.SPEEX16;
		}
		else if (sampleRate == 32000)
		{
			_payloadType = CodecPayloadType.SPEEX32;
		}
	}

	public ICodec CreateCodec()
	{
		return new CodecSpeex(_sampleRate);
	}

	public ICodec CreateCodec(string fmtpString)
	{
		return new CodecSpeex(_sampleRate);
	}

	public CodecDescription CreateDescription()
	{
		// Reports one channel and the payload type chosen in the constructor, so 32000 gives
		// SPEEX32 and 8000 gives SPEEX.
		return new CodecDescription((int)_payloadType, "SPEEX", _sampleRate, 1, MediaType.Audio);
	}

	public MediaType GetMediaType()
	{
		return MediaType.Audio;
	}

	public string GetFmtpValue()
	{
		return null;
	}
}
