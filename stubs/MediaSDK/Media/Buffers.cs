// Stand-in for the absent media SDK: the jitter buffer, the circular byte stream and the audio
// mixer the media graph buffers and mixes PCM with.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ozeki.Common;

namespace Ozeki.Media
{
    public enum JitterBufferResult { JITTER_BUFFER_OK = 0, JITTER_BUFFER_MISSING = 1, JITTER_BUFFER_INSERTION = 2 }

    public struct JitterBufferPacket
    {
        public byte[] data;
        public int len;
        public int timestamp;
        public int span;
        public int sequence;
    }

    /// <summary>Holds frames in timestamp order and hands out the oldest; frames beyond the latency are dropped.</summary>
    public class JitterBuffer
    {
        private readonly SortedList<int, JitterBufferPacket> _packets = new SortedList<int, JitterBufferPacket>();
        private readonly int _maxLatency;

        public JitterBuffer(int stepSize, int concealmentSize, int maxLatency)
        {
            // stepSize and concealmentSize are ignored in this stub, unlike the SDK's jitter
            // buffer, which uses them to pace its output. Here only maxLatency counts: it is
            // raised to at least 1 and caps how many frames Put keeps before the oldest are
            // dropped.
            _maxLatency = Math.Max(1, maxLatency);
        }

        public void Put(JitterBufferPacket packet)
        {
            _packets[packet.timestamp] = packet;
            while (_packets.Count > _maxLatency)
                _packets.RemoveAt(0);
        }

        public JitterBufferResult Get(ref JitterBufferPacket packet, int desiredSpan, out int startOffset)
        {
            startOffset = 0;
            if (_packets.Count == 0)
                return JitterBufferResult.JITTER_BUFFER_MISSING;
            JitterBufferPacket stored = _packets.Values[0];
            _packets.RemoveAt(0);
            if (packet.data != null && stored.len <= packet.data.Length)
                Array.Copy(stored.data, packet.data, stored.len);
            else
                packet.data = stored.data;
            packet.len = stored.len;
            packet.timestamp = stored.timestamp;
            packet.span = stored.span;
            packet.sequence = stored.sequence;
            return JitterBufferResult.JITTER_BUFFER_OK;
        }

        /// <summary>
        /// Tick does nothing in this stub, while the SDK's jitter buffer moves its playout time on
        /// by one step per tick. As a result, Get here never waits for a late frame and never skips
        /// one. It hands out the oldest frame held, gives MISSING only when the buffer is empty,
        /// and never gives INSERTION.
        /// </summary>
        public void Tick()
        {
        }
    }
}

namespace Ozeki.Common
{
    /// <summary>A bounded FIFO byte stream: writes append (the oldest bytes give way when full), reads take from the front.</summary>
    public class CircularBufferStream : Stream
    {
        private readonly byte[] _buffer;
        private int _start;
        private int _count;
        private readonly object _sync = new object();

        public CircularBufferStream(int capacity)
        {
            _buffer = new byte[Math.Max(1, capacity)];
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length { get { lock (_sync) return _count; } }
        public override long Position { get => 0; set => throw new NotSupportedException(); }

        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (_sync)
            {
                int n = Math.Min(count, _count);
                for (int i = 0; i < n; i++)
                    buffer[offset + i] = _buffer[(_start + i) % _buffer.Length];
                _start = (_start + n) % _buffer.Length;
                _count -= n;
                return n;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (_sync)
            {
                for (int i = 0; i < count; i++)
                {
                    int end = (_start + _count) % _buffer.Length;
                    _buffer[end] = buffer[offset + i];
                    if (_count == _buffer.Length)
                        _start = (_start + 1) % _buffer.Length;
                    else
                        _count++;
                }
            }
        }

        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}

namespace Ozeki.Media
{
    /// <summary>Mixes 16-bit PCM of several sources: each packet time it takes a frame of every source and adds them up.</summary>
    public class AudioMixer : IDisposable
    {
        public static readonly WaveFormat Format = new WaveFormat(8000, 16, 1);

        private readonly Dictionary<int, IMediaBuffer> _buffers = new Dictionary<int, IMediaBuffer>();
        private readonly MediaBufferType _bufferType;
        private readonly int _frameSize;
        private readonly MediaTimer _timer;

        public AudioMixer(int packetizationTime, MediaBufferType bufferType)
        {
            _bufferType = bufferType;
            _frameSize = Format.AverageBytesPerSec * packetizationTime / 1000;
            _timer = new MediaTimer(packetizationTime);
            _timer.Tick += (s, e) => Mix();
        }

        public event EventHandler<GenericEventArgs<byte[]>> DataMixed;

        public int BufferCount { get { lock (_buffers) return _buffers.Count; } }

        public void AddSource(int id)
        {
            lock (_buffers)
            {
                if (!_buffers.ContainsKey(id))
                    _buffers[id] = MediaBuffer.Create(_bufferType, _frameSize);
                // One source passes through its handler unmixed; the mixing clock runs from the second on.
                if (_buffers.Count > 1 && !_timer.IsStarted)
                    _timer.Start();
            }
        }

        public void RemoveSource(int id)
        {
            lock (_buffers)
            {
                if (_buffers.Remove(id, out var buffer))
                    buffer.Dispose();
                if (_buffers.Count <= 1 && _timer.IsStarted)
                    _timer.Stop();
            }
        }

        public void EnqueueData(int id, WaveFormat format, byte[] data)
        {
            lock (_buffers)
            {
                if (_buffers.TryGetValue(id, out var buffer))
                    buffer.Put(data);
            }
        }

        private void Mix()
        {
            List<byte[]> frames;
            lock (_buffers)
                frames = _buffers.Values.Select(b => b.Get(_frameSize)).Where(f => f != null).ToList();
            if (frames.Count == 0)
                return;
            var mixed = new byte[_frameSize];
            for (int i = 0; i + 1 < _frameSize; i += 2)
            {
                int sum = 0;
                foreach (var frame in frames)
                    if (i + 1 < frame.Length)
                        sum += (short)(frame[i] | frame[i + 1] << 8);
                sum = Math.Clamp(sum, short.MinValue, short.MaxValue);
                mixed[i] = (byte)sum;
                mixed[i + 1] = (byte)(sum >> 8);
            }
            DataMixed?.Invoke(this, new GenericEventArgs<byte[]>(mixed));
        }

        public void Dispose()
        {
            _timer.Dispose();
            lock (_buffers)
            {
                foreach (var buffer in _buffers.Values)
                    buffer.Dispose();
                _buffers.Clear();
            }
        }
    }
}
