/*
 * Creates Opus codecs at a chosen sample rate, 16000 by default. The parameterless path builds a
 * 64000 bps codec with one input channel. The fmtp path reads a maxaveragebitrate value and builds
 * a codec with two input channels.
 */
using Ozeki.Common;

namespace Ozeki.Media;

public class CodecFactoryOpus : ICodecFactory
{
	private int _sampleRate;

	public CodecFactoryOpus(int sampleRate = 16000)
	{
		_sampleRate = sampleRate;
	}

	public ICodec CreateCodec()
	{
		return new OpusCodec(64000, 1, _sampleRate);
	}

	public string EncodingName => "opus";

	public CodecPayloadType PayloadType => (CodecPayloadType)(-1);

	public ICodec CreateCodec(string fmtpString)
	{
		int bitrate = 64000;
		// Each semicolon-separated parameter is checked. If maxaveragebitrate appears twice, the
		// last one wins. A non-numeric value makes int.Parse throw, and a null fmtpString throws
		// at Split.
		string[] array = fmtpString.Split(';');
		foreach (string param in array)
		{
			if (param.Contains("maxaveragebitrate="))
			{
				bitrate = int.Parse(param.Split('=')[1]);
			}
		}
		return new OpusCodec(bitrate, 2, _sampleRate);
	}

	public CodecDescription CreateDescription()
	{
		return new CodecDescription(-1, EncodingName, _sampleRate, 2, GetMediaType());
	}

	public string GetFmtpValue()
	{
		return "useinbandfec=1;usedtx=1;maxaveragebitrate=" + 64000;
	}

	public MediaType GetMediaType()
	{
		return MediaType.Audio;
	}
}
