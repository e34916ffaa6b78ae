/*
 * Pass-through codec for 16-bit linear PCM: Encode and Decode return the same array unchanged, and
 * only the reported format values differ between instances.
 */
using Ozeki.Common;

namespace Ozeki.Media;

public class CodecL16 : ICodec
{
	public CodecL16(int sampleRate, int channels)
	{
		SampleRate = sampleRate;
		Channels = channels;
		// Counts two bytes per sample per channel, so 8000 Hz mono yields 16000 and 44000 Hz
		// stereo yields 176000.
		Bitrate = sampleRate * 2 * channels;
	}

	public byte[] Encode(byte[] data)
	{
		return data;
	}

	public byte[] Decode(byte[] data)
	{
		return data;
	}

	public string Description => "L16";

	public int SampleRate { get; private set; }

	public CodecPayloadType PayloadType => CodecPayloadType.L16;

	public MediaType MediaType => MediaType.Audio;

	public string EncodingName => "L16";

	public int Channels { get; private set; }

	public int PacketizationTime => 20;

	public int Bitrate { get; private set; }

	public string GetFmtp()
	{
		return null;
	}
}
