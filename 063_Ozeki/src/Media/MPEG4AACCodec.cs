/*
 * Decode-only MPEG-4 AAC audio codec. The constructor creates and initializes an MPEG4AACDecoder
 * from the rate, channels and configuration string, Decode forwards to it, and Encode returns
 * null.
 */
using System;
using Ozeki.Common;

namespace Ozeki.Media;

internal class MPEG4AACCodec : ICodecWithConf, ICodec, IDisposable
{
	public MPEG4AACDecoder Decoder { get; private set; }

	public MPEG4AACCodec(int sample_rate, int channels, string mpeg4_aac_conf = "")
	{
		Decoder = new MPEG4AACDecoder(sample_rate, channels, mpeg4_aac_conf);
		// Init runs right after construction. It parses Conf and throws VoIPException if native
		// initialization fails, which aborts this constructor.
		Decoder.Init(sample_rate, channels);
		SampleRate = sample_rate;
		Channels = channels;
		Bitrate = 0;
	}

	public byte[] Encode(byte[] data)
	{
		return null;
	}

	public byte[] Decode(byte[] data)
	{
		return Decoder.Decode(data);
	}

	public string Description => string.Empty;

	public int SampleRate { get; private set; }

	public CodecPayloadType PayloadType => CodecPayloadType.MPEG4_AAC;

	public MediaType MediaType => MediaType.Audio;

	public string EncodingName => "MPEG4-AAC";

	public int Channels { get; private set; }

	public int PacketizationTime => 0;

	public int Bitrate { get; private set; }

	public string GetFmtp()
	{
		return string.Empty;
	}

	public string Conf => Decoder.Conf;

	public void Dispose()
	{
		if (Decoder != null)
		{
			Decoder.Dispose();
		}
	}
}
