/*
 * Wraps a native iLBC instance in 20 ms or 30 ms mode, with separate locks for encoding and
 * decoding. Decode watches frame sizes, and when a frame matches the other mode it recreates the
 * native instance in that mode while holding both locks. The native instance is released once,
 * from Dispose or the finalizer.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Ozeki.Common;

namespace Ozeki.Media;

public class CodeciLBC : ICodec
{
	private IntPtr instance;

	private object _encSync;

	private object _decSync;

	private int _mode;

	private bool _initialized;

	public const int NO_OF_WORDS_20MS = 19;

	public const int NO_OF_WORDS_30MS = 25;

	private int disposed;

	/// <summary>
	/// ReInit runs before the lock objects are created; any mode other than 20 is treated as 30 ms.
	/// </summary>
	public CodeciLBC(int mode)
	{
		ReInit(mode);
		_encSync = new object();
		_decSync = new object();
	}

	~CodeciLBC()
	{
		Dispose(disposing: false);
	}

	private void ReInit(int mode)
	{
		// The current native instance is released before a new one is created, so a mode switch
		// replaces it instead of keeping both.
		if (_initialized)
		{
			Destroy();
		}
		_mode = mode;
		if (mode == 20)
		{
			PacketizationTime = 20;
			Bitrate = 15200;
		}
		else
		{
			PacketizationTime = 30;
			Bitrate = 13300;
		}
		if (NativeAPI.CreateiLBCCodec(out instance, mode) != 0)
		{
			throw new VoIPException(10007, "iLBC codec initialization has failed.", null);
		}
		_initialized = true;
	}

	public byte[] Encode(byte[] data)
	{
		lock (_encSync)
		{
			short[] pcmData = Converters.ToShortArray(data);
			IntPtr iLBCData;
			int iLBCDataLength = NativeAPI.ILBCEncode(instance, pcmData, out iLBCData);
			// A zero or negative length from the native encoder yields null rather than an empty
			// array.
			if (iLBCDataLength > 0)
			{
				byte[] array = new byte[iLBCDataLength];
				Marshal.Copy(iLBCData, array, 0, iLBCDataLength);
				return array;
			}
			return null;
		}
	}

	public byte[] Decode(byte[] data)
	{
		lock (_decSync)
		{
			// A 50-byte frame in 20 ms mode switches to 30 ms, and a 38-byte frame in 30 ms mode
			// switches to 20 ms. The encoder lock is also taken because ReInit replaces the
			// instance Encode uses.
			if (_mode == 20 && data.Length == 50)
			{
				lock (_encSync)
				{
					ReInit(30);
				}
			}
			else if (_mode == 30 && data.Length == 38)
			{
				lock (_encSync)
				{
					ReInit(20);
				}
			}
			IntPtr iLBCData;
			int pcmDataLength = NativeAPI.ILBCDecode(instance, data, data.Length, out iLBCData);
			if (pcmDataLength > 0)
			{
				short[] array = new short[pcmDataLength];
				Marshal.Copy(iLBCData, array, 0, array.Length);
				return Converters.ToByteArray(array);
			}
			return null;
		}
	}

	public string Description => "iLBC";

	public int SampleRate => 8000;

	public CodecPayloadType PayloadType => CodecPayloadType.ILBC;

	public MediaType MediaType => MediaType.Audio;

	public string EncodingName => "iLBC";

	public int Channels => 1;

	public int PacketizationTime { get; private set; }

	public int Bitrate { get; private set; }

	public string GetFmtp()
	{
		return "mode=" + _mode;
	}

	protected virtual void Dispose(bool disposing)
	{
		if (Interlocked.Exchange(ref disposed, 1) != 0)
		{
			return;
		}
		Destroy();
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}

	private void Destroy()
	{
		NativeAPI.ReleaseiLBCCodec(instance);
		_initialized = false;
	}
}
