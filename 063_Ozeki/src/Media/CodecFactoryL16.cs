/*
 * Builds pass-through L16 codecs and their descriptions from a sample rate and channel count fixed
 * at construction, so every codec it creates shares those two values.
 */
using Ozeki.Common;

namespace Ozeki.Media;

internal class CodecFactoryL16 : ICodecFactory
{
	private int _sampleRate;

	private int _channels;

	public string EncodingName => "L16";

	public CodecPayloadType PayloadType => (CodecPayloadType)(-1);

	public CodecFactoryL16(int sampleRate, int channels)
	{
		_sampleRate = sampleRate;
		_channels = channels;
	}

	public ICodec CreateCodec()
	{
		return new CodecL16(_sampleRate, _channels);
	}

	public ICodec CreateCodec(string fmtpString)
	{
		// The fmtp string is never read, so any value, including null, gives the same codec as the
		// parameterless overload.
		return CreateCodec();
	}

	public CodecDescription CreateDescription()
	{
		return new CodecDescription(103, "L16", _sampleRate, _channels, GetMediaType(), 16, 20, "1");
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
