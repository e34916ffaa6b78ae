/*
 * Bridges pushed network data to a blocking Stream. Receive appends bytes to a locked FIFO queue
 * and wakes readers, and Read blocks until bytes arrive or the stream is disposed. Writes are not
 * buffered: each Write copies its bytes and raises OnWrite for a subscriber. Length counts the
 * unread bytes and Position the total read, so after receiving 5 bytes and reading 3, Length is 2
 * and Position is 3.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Ozeki;

public class OzNetworkStream : Stream
{
    public event EventHandler<OzByteArrayArgs> OnWrite;

    /// <summary>
    /// _sync guards this queue together with _disposed and _bytesRead, and Monitor wait and pulse
    /// on _sync link Receive and Dispose to blocked readers.
    /// </summary>
    private readonly Queue<byte> _buffer = new Queue<byte>();
    private readonly object _sync = new object();
    private readonly string _name;
    private bool _disposed;
    private long _bytesRead;
    
    public OzNetworkStream(string name)
    {
        _name = !string.IsNullOrWhiteSpace(name) ? name : throw new ArgumentException("Name cannot be null or whitespace.", nameof(name));
    }

    public void Receive(byte[] data)
    {
        ArgumentNullException.ThrowIfNull(data);

        lock (_sync)
        {
            ThrowIfDisposed();

            foreach (byte b in data)
            {
                _buffer.Enqueue(b);
            }

            Monitor.PulseAll(_sync);
        }
    }

    public override bool CanRead => !_disposed;
    public override bool CanSeek => false;
    public override bool CanWrite => !_disposed;
    public override long Length
    {
        get
        {
            lock (_sync)
            {
                ThrowIfDisposed();
                return _buffer.Count;
            }
        }
    }

    public override long Position
    {
        get
        {
            lock (_sync)
            {
                ThrowIfDisposed();
                return _bytesRead;
            }
        }
        set => throw new NotSupportedException("Seeking is not supported.");
    }

    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException("Seeking is not supported.");
    public override void SetLength(long value) => throw new NotSupportedException("Setting length is not supported.");
    public override string ToString() => "OzNetworkStream(" + _name + ")";

    protected override void Dispose(bool disposing)
    {
        lock (_sync)
        {
            _disposed = true;
            // Wakes every blocked reader so it sees the disposal and returns 0 once the queue is
            // empty.
            Monitor.PulseAll(_sync);
        }

        base.Dispose(disposing);
    }

    private void ThrowIfDisposed()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(OzNetworkStream));
        }
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        ValidateBufferArguments(buffer, offset, count);
        return ReadCore(buffer.AsSpan(offset, count));
    }

    public override int Read(Span<byte> destination) => ReadCore(destination);

    /// <summary>
    /// Bytes still queued at disposal can still be read; 0 comes back only after they are drained,
    /// which callers treat as end of stream.
    /// </summary>
    private int ReadCore(Span<byte> destination)
    {
        // An empty destination returns at once without blocking, even when nothing is queued.
        if (destination.Length == 0)
        {
            return 0;
        }

        lock (_sync)
        {
            // The wait is looped because Wait can return while the queue is still empty, for
            // example when another reader took the bytes first.
            while (_buffer.Count == 0 && !_disposed)
            {
                Monitor.Wait(_sync);
            }

            if (_buffer.Count == 0 && _disposed)
            {
                return 0;
            }

            // Returns as many bytes as are available, up to the request: with 10 requested and 4
            // queued, Read yields 4 without waiting for more.
            int bytesToRead = Math.Min(destination.Length, _buffer.Count);
            for (int i = 0; i < bytesToRead; i++)
            {
                destination[i] = _buffer.Dequeue();
            }

            _bytesRead += bytesToRead;

            return bytesToRead;
        }
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        ValidateBufferArguments(buffer, offset, count);
        WriteCore(buffer.AsSpan(offset, count));
    }

    public override void Write(ReadOnlySpan<byte> buffer) => WriteCore(buffer);

    private void WriteCore(ReadOnlySpan<byte> buffer)
    {
        ThrowIfDisposed();
        // The bytes are copied so the handler holds its own array, independent of the caller's
        // buffer.
        byte[] bytesToWrite = buffer.ToArray();
        OnWrite?.Raise(this, new OzByteArrayArgs(bytesToWrite), null);
    }
    public override void Flush() => ThrowIfDisposed();

}
