/*
 * Pairs a native Opus decoder and encoder built with the same bitrate, input channel count and
 * sample rate. Encode and Decode forward directly to them, and the fmtp string advertises the
 * configured bitrate.
 */
using System;
using Ozeki.Common;

namespace Ozeki.Media;

public class OpusCodec : ICodec, IDisposable
{
	protected int _bitrate;

	protected int _channels;

	protected int _sampleRate;

	private long _timestamp;

	private OzNativeAudioDecoder _decoder;

	private OzNativeAudioEncoder _encoder;

	private object _encodeLock;

	public int Bitrate => _bitrate;

	/// <summary>
	/// Reports two channels whatever input_channels was; the encoder is also passed 2 alongside
	/// input_channels.
	/// </summary>
	public int Channels => 2;

	public virtual string Description => "Opus";

	public string EncodingName => "Opus";

	public MediaType MediaType => MediaType.Audio;

	public int PacketizationTime => 20;

	public CodecPayloadType PayloadType => CodecPayloadType.Opus;

	public int SampleRate => _sampleRate;

	public OpusCodec(int bitrate, int input_channels, int samplerate)
	{
		_bitrate = bitrate;
		_channels = input_channels;
		_sampleRate = samplerate;
		// Each native Init must return 0; otherwise the constructor throws VoIPException.
		_decoder = new OzNativeAudioDecoder(OzNativeCodec.CODEC_OPUS, input_channels, samplerate, bitrate);
		if (_decoder.Init() != 0)
		{
			throw new VoIPException(10007, "Opus codec initialization failed", null);
		}
		_encoder = new OzNativeAudioEncoder(OzNativeCodec.CODEC_OPUS, bitrate, input_channels, 2, samplerate, samplerate);
		if (_encoder.Init() != 0)
		{
			throw new VoIPException(10007, "Opus codec initialization failed", null);
		}
	}

	public byte[] Decode(byte[] data)
	{
		return _decoder.Decode(data);
	}

	public byte[] Encode(byte[] data)
	{
		return _encoder.Encode(data);
	}

	public string GetFmtp()
	{
		// A codec built by the factory's parameterless path ends this string with
		// maxaveragebitrate=64000.
		return "useinbandfec=1;usedtx=1;maxaveragebitrate=" + Bitrate;
	}

	public void Dispose()
	{
		_decoder.Dispose();
		_encoder.Dispose();
	}
}
