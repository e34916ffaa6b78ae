/*
 * Decodes MP4V-ES video into RGB24 frames through a native decoder. The native instance is created
 * in the constructor and initialized lazily, under the lock, from the first non-empty payload.
 * Each successful decode records width, height and frame rate, which the VideoData overload uses
 * in its output format. The native instance is released once, from Dispose or the finalizer.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Ozeki.Common;

namespace Ozeki.Media;

public class MPEG4Decoder : IVideoDecoder, IDisposable
{
	private IntPtr instance;

	private object sync;

	private int cleanedUp;

	private bool initialized;

	public int CurrentWidth { get; private set; }

	public int CurrentHeight { get; private set; }

	public double CurrentFramerate { get; private set; }

	public MPEG4Decoder()
	{
		instance = NativeAPI.CreateMPEG4Decoder();
		sync = new object();
	}

	~MPEG4Decoder()
	{
		CleanUp();
	}

	public void Dispose()
	{
		CleanUp();
		GC.SuppressFinalize(this);
	}

	public VideoData Decode(VideoData data)
	{
		if (data.Format.CodecType != VideoType.MP4V_ES)
		{
			return null;
		}
		byte[] decodedData = Decode(data.Data);
		if (decodedData == null)
		{
			return null;
		}
		// The format uses the dimensions and frame rate recorded by the byte overload's last
		// successful decode, and keeps the input timestamp.
		return new VideoData(new VideoFormat(VideoType.VideoNone, CurrentFramerate, new OzResolution(CurrentWidth, CurrentHeight), OzPixelFormat.RGB24), decodedData, data.Timestamp);
	}

	private void CleanUp()
	{
		if (Interlocked.Exchange(ref cleanedUp, 1) != 0)
		{
			return;
		}
		if (instance != IntPtr.Zero)
		{
			NativeAPI.ReleaseMPEG4Decoder(instance);
		}
	}

	public byte[] Decode(byte[] data)
	{
		if (data.Length == 0)
		{
			return null;
		}
		lock (sync)
		{
			if (!initialized)
			{
				Init(data);
			}
			// If Init did not succeed, this payload yields null and the next call tries Init again
			// with its own data.
			if (!initialized)
			{
				return null;
			}
			if (NativeAPI.MPEG4Decode(instance, data, data.Length, out var videoPacket) == StatusCode.OK)
			{
				CurrentWidth = videoPacket.Width;
				CurrentHeight = videoPacket.Height;
				CurrentFramerate = videoPacket.FrameRate;
				byte[] decodedData = new byte[videoPacket.DataSize];
				Marshal.Copy(videoPacket.DataPtr, decodedData, 0, videoPacket.DataSize);
				return decodedData;
			}
			return null;
		}
	}

	public VideoStreamInfo Init(byte[] data)
	{
		VideoCodecInfo videoCodec = CodecInfoHelper.CreateDefaultCodecInfo(0);
		initialized = NativeAPI.MPEG4DecoderInit(instance, data, out var streamInfo, videoCodec) == StatusCode.OK;
		return streamInfo;
	}
}
