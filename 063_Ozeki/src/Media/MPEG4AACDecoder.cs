/*
 * Drives a native AAC decoder. Construction allocates the instance, and Init configures it from a
 * hex configuration string. Decode copies native output into a managed array and, for multichannel
 * audio whose rate divides 44100, passes it through an ACM converter. Dispose releases the native
 * instance and any converter.
 */
using System;
using System.Runtime.InteropServices;
using Ozeki.Common;

namespace Ozeki.Media;

internal class MPEG4AACDecoder
{
	private IntPtr instance;

	private object _sync;

	private int _sampleRate;

	private int _channels;

	private ACMAudioDataConverter _converter;

	public string Conf { get; private set; }

	public MPEG4AACDecoder(int sampleRate, int channels, string mpeg4_aac_conf = "")
	{
		Conf = mpeg4_aac_conf;
		_sampleRate = sampleRate;
		_channels = channels;
		_sync = new object();
		instance = NativeAPI.CreateAACAudioDecoder();
	}

	public void Init(int sampleRate, int channels)
	{
		byte[] conf = new byte[2];
		// Only the first four hex characters are read, giving two bytes; a non-hex pair makes
		// Convert.ToByte throw. A shorter string leaves the array as allocated.
		if (Conf != string.Empty && Conf.Length >= 4)
		{
			conf[0] = Convert.ToByte(Conf.Substring(0, 2), 16);
			conf[1] = Convert.ToByte(Conf.Substring(2, 2), 16);
		}
		lock (_sync)
		{
			if (channels >= 2)
			{
				// With two or more channels the native decoder gets the rate divided by the
				// channel count, so 44100 with 2 channels becomes 22050.
				sampleRate /= channels;
			}
			if (NativeAPI.AACAudioDecoderInit(instance, channels, 16, sampleRate, conf) != 0)
			{
				throw new VoIPException(10007, "MPEG4-AAC  codec initialization has failed.", null);
			}
		}
	}

	public byte[] Decode(byte[] data)
	{
		NativeAPI.AACAudioDecode(instance, data, data.Length, out var outData, out var outDataLenght);
		byte[] decodedData = new byte[outDataLenght];
		Marshal.Copy(outData, decodedData, 0, outDataLenght);
		// The converter is created on the first qualifying call and reused. It maps the full rate
		// to the rate divided by channels, so 44100 stereo converts to 22050. A rate such as 48000
		// does not divide 44100 and is returned unconverted.
		if (44100 % _sampleRate == 0 && _channels >= 2)
		{
			if (_converter == null)
			{
				WaveFormat dstFormat = new WaveFormat(_sampleRate / _channels, 16, _channels);
				WaveFormat srcFormat = new WaveFormat(_sampleRate, 16, _channels);
				_converter = new ACMAudioDataConverter(srcFormat, dstFormat);
			}
			return _converter.Convert(decodedData);
		}
		return decodedData;
	}

	public void Dispose()
	{
		NativeAPI.ReleaseAACAudioDecoder(instance);
		if (_converter != null)
		{
			_converter.Dispose();
		}
	}
}
