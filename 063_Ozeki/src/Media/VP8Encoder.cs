/*
 * Encodes raw frames to VP8 through a native encoder. The constructor creates the native instance
 * and sets fixed parameters. Init applies resolution, frame rate and bitrate, and must succeed
 * before Encode returns data. Encode holds a static lock, so all instances encode one at a time.
 * It also uses a reset event so Dispose waits for an in-progress encode before releasing the
 * native instance once.
 */
using System;
using System.Threading;
using Ozeki;
using Ozeki.Common;

namespace Ozeki.Media;

public class VP8Encoder : IVideoEncoder, IDisposable
{
	private static readonly object _sync = new object();

	private OzNativeCodecParameters _params;

	protected IntPtr _instance;

	protected VideoFormat _format;

	private long _initDone;

	private long _disposed = 0L;

	private ManualResetEventSlim _canDispose;

	public long CurrentTimestamp { get; private set; }

	public bool InitSuccess => Interlocked.Read(ref _initDone) == 1;

	public VP8Encoder()
	{
		_canDispose = new ManualResetEventSlim(initialState: true);
		NativeExceptions.Try(delegate
		{
			_instance = OzNativeCodecApi.Instance.CreateNativeVideoEncoder(OzNativeCodec.CODEC_ID_VP8);
		});
		_params = OzNativeCodecParameters.CreateEmptyParams();
		_params.gop_size = 1;
		_params.thread_count = 4;
		_params.flags = 524288;
		_params.keyint_min = 10;
		_params.slices = 8;
		_params.thread_type = 2;
		_params.qmin = 4;
		_params.qmax = 56;
		_params.priv_data = "quality=realtime;cpu-used=0;deadline=30;preset=ultrafast;speed=4;passes=1;end-usage=cbr";
		_params.thread_count = 4;
	}

	public VideoData Encode(VideoData data)
	{
		if (Interlocked.Read(ref _initDone) == 0 || Interlocked.Read(ref _disposed) == 1)
		{
			return null;
		}
		// The event is reset before _disposed is checked again, closing the gap where Dispose
		// could pass its Wait between the first check and this line.
		_canDispose.Reset();
		if (Interlocked.Read(ref _disposed) == 1)
		{
			_canDispose.Set();
			return null;
		}
		StatusCode sts = StatusCode.FAILED;
		IntPtr outdata = IntPtr.Zero;
		int outlength = 0;
		long timestamp = 0L;
		lock (_sync)
		{
			NativeExceptions.Try(delegate
			{
				sts = OzNativeCodecApi.Instance.NativeVideoEncode(_instance, data.Data, data.Data.Length, out outdata, out outlength, out timestamp);
				CurrentTimestamp = timestamp;
			});
			// Every return after the Reset sets the event again; a missed Set would leave Dispose
			// blocked in Wait.
			if (sts != 0)
			{
				_canDispose.Set();
				return null;
			}
		}
		byte[] encodeData = new byte[outlength];
		System.Runtime.InteropServices.Marshal.Copy(outdata, encodeData, 0, outlength);
		_canDispose.Set();
		return new VideoData(_format, encodeData, data.Timestamp);
	}

	public bool Init(OzResolution resolution, int framerate, int bitrate)
	{
		// The buffer size is three times the bitrate and the initial occupancy equals it, so
		// 500000 gives 1500000 and 500000.
		_params.rc_buffer_size = bitrate * 3;
		_params.rc_initial_buffer_occupancy = bitrate;
		// _initDone is cleared first, so Encode returns null while reinitialization runs, and
		// keeps returning null if it fails.
		Interlocked.Exchange(ref _initDone, 0L);
		StatusCode sts = StatusCode.FAILED;
		NativeExceptions.Try(delegate
		{
			sts = OzNativeCodecApi.Instance.InitNativeVideoEncoder(_instance, resolution.Width, resolution.Height, framerate, bitrate, 0, 0, _params);
		});
		_format = new VideoFormat(VideoType.VP8, resolution);
		if (sts == StatusCode.OK)
		{
			Interlocked.Exchange(ref _initDone, 1L);
		}
		return sts == StatusCode.OK;
	}

	public void Dispose()
	{
		if (Interlocked.Exchange(ref _disposed, 1) != 1)
		{
			_canDispose.Wait();
			NativeExceptions.Try(delegate
			{
				OzNativeCodecApi.Instance.ReleaseNativeVideoEncoder(_instance);
			});
		}
	}
}
