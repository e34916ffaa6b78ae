/*
 * Base for native speech codecs built on a shared handle-based native API. Subclasses supply the
 * instance, the chunk sizes and the format values. The base splits input with ArrayUtil.Split,
 * runs each piece through the native encoder or decoder under its own lock, and joins the non-null
 * results with ArrayUtil.Aggregate. The native instance is released once, from Dispose or the
 * finalizer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Ozeki.Common;

namespace Ozeki.Media;

public abstract class IPPCodecBase : ICodec, IDisposable
{
	protected IntPtr instance;

	protected int pcmDataLength;

	private int disposed;

	protected object encSync { get; private set; }

	protected object decSync { get; private set; }

	protected abstract int EncoderDataSize { get; }

	protected abstract int DecoderDataSize { get; }

	public abstract string Description { get; }

	public abstract CodecPayloadType PayloadType { get; }

	public abstract string EncodingName { get; }

	public virtual int SampleRate => 8000;

	public MediaType MediaType => MediaType.Audio;

	public virtual int Channels => 1;

	public virtual int PacketizationTime => 20;

	public int Bitrate { get; protected set; }

	protected IPPCodecBase()
	{
		encSync = new object();
		decSync = new object();
		// This runs in the base constructor and calls the virtual SampleRate and
		// PacketizationTime. With the defaults of 8000 Hz and 20 ms it is 8000*20*2/1000 = 320
		// bytes of 16-bit PCM.
		pcmDataLength = SampleRate * PacketizationTime * 2 / 1000;
	}

	~IPPCodecBase()
	{
		Dispose(disposing: false);
	}

	public virtual byte[] Encode(byte[] data)
	{
		// Only exactly one packet of PCM is accepted; with the defaults, 319 or 640 bytes return
		// null.
		if (data.Length != pcmDataLength)
		{
			return null;
		}
		List<byte[]> chunks = ArrayUtil.Split(data, EncoderDataSize);
		List<byte[]> encodedChunks = new List<byte[]>();
		foreach (byte[] chunk in chunks)
		{
			byte[] encodedChunk = InternalEncode(chunk);
			if (encodedChunk != null)
			{
				encodedChunks.Add(encodedChunk);
			}
		}
		return ArrayUtil.Aggregate(encodedChunks);
	}

	public virtual byte[] Decode(byte[] data)
	{
		// Unlike Encode there is no length check: the payload is split by DecoderDataSize and each
		// piece is decoded on its own.
		List<byte[]> chunks = ArrayUtil.Split(data, DecoderDataSize);
		List<byte[]> decodedChunks = new List<byte[]>();
		foreach (byte[] chunk in chunks)
		{
			byte[] decodedChunk = InternalDecode(chunk);
			if (decodedChunk != null)
			{
				decodedChunks.Add(decodedChunk);
			}
		}
		return ArrayUtil.Aggregate(decodedChunks);
	}

	public virtual string GetFmtp()
	{
		return null;
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
		if (Interlocked.Exchange(ref disposed, 1) == 0)
		{
			NativeExceptions.Try(delegate
			{
				NativeAPI.ReleaseSpeechCodec(instance);
			});
		}
	}

	protected virtual byte[] InternalEncode(byte[] data)
	{
		lock (encSync)
		{
			IntPtr outDataPtr;
			int outDataLength;
			byte[] encodeData = null;
			NativeExceptions.Try(delegate
			{
				// Output is copied only when the native call returns 0; any other status leaves
				// encodeData null, and the caller drops that chunk.
				if (NativeAPI.SpeechCodecEncode(instance, data, data.Length, out outDataPtr, out outDataLength) == 0)
				{
					encodeData = new byte[outDataLength];
					Marshal.Copy(outDataPtr, encodeData, 0, outDataLength);
				}
			});
			return encodeData;
		}
	}

	protected virtual byte[] InternalDecode(byte[] data)
	{
		lock (decSync)
		{
			IntPtr outDataPtr;
			int outDataLength;
			byte[] decodedData = null;
			NativeExceptions.Try(delegate
			{
				if (NativeAPI.SpeechCodecDecode(instance, data, data.Length, out outDataPtr, out outDataLength) == 0)
				{
					decodedData = new byte[outDataLength];
					Marshal.Copy(outDataPtr, decodedData, 0, outDataLength);
				}
			});
			return decodedData;
		}
	}
}
