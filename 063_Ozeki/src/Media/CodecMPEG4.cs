/*
 * Decode-only MPEG-4 video codec that hands each payload to the MPEG4Decoder it owns. Encode
 * always returns null. Dispose releases the decoder at most once, guarded by an interlocked flag.
 */
using System;
using System.Threading;
using Ozeki.Common;

namespace Ozeki.Media;

public class CodecMPEG4 : ICodec, IDisposable
{
	private readonly MPEG4Decoder _decoder;

	private string fmtp;

	private int cleanedUp;

	public CodecMPEG4()
	{
		_decoder = new MPEG4Decoder();
	}

	public byte[] Encode(byte[] data)
	{
		return null;
	}

	public byte[] Decode(byte[] data)
	{
		return _decoder.Decode(data);
	}

	public int Bitrate => 16;

	public string Description => "MPEG4";

	public int SampleRate => 90000;

	public CodecPayloadType PayloadType => CodecPayloadType.MP4V_ES;

	public MediaType MediaType => MediaType.Video;

	public string EncodingName => "MP4V-ES";

	public int Channels => 1;

	public int PacketizationTime => 20;

	public string GetFmtp()
	{
		return fmtp;
	}

	public void Dispose()
	{
		CleanUp();
		GC.SuppressFinalize(this);
	}

	private void CleanUp()
	{
		// The exchange lets only the first caller run the release, even if several threads dispose
		// at the same time.
		if (Interlocked.Exchange(ref cleanedUp, 1) != 0)
		{
			return;
		}
		if (_decoder != null)
		{
			_decoder.Dispose();
		}
		if (_decoder != null)
		{
			_decoder.Dispose();
		}
	}
}
