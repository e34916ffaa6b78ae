// Stand-in for the absent camera SDK (Ozeki.Camera): the camera contract the camera connection (073)
// and the Camera Recorder (135) call, an IP camera that reads an MJPEG stream over HTTP
// (multipart/x-mixed-replace of JPEG frames) and sends each frame to the media graph, and a local
// video device that opens nothing (no capture device is driven here).
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using Ozeki.Media;

namespace Ozeki.Camera
{
    public enum CameraState
    {
        NotInitialized, NotInitalized = NotInitialized, Initializing, Connecting, Connected, Started, Running,
        streaming, SessionStarted, LocalMedia, Disconnected, Closed, Unplugged, Error, Disposed
    }

    public interface ICamera : IDisposable
    {
        IVideoSender VideoChannel { get; }
        IAudioSender AudioChannel { get; }
        CameraState State { get; }
        int StateCode { get; }
        event EventHandler StateChanged;
        void Start();
        void Stop();
    }

    /// <summary>The camera's video channel: frames handed to it are sent to the connected receivers.</summary>
    public class CameraVideoSender : VideoSender
    {
        public void Send(VideoData data)
        {
            SendMediaData(data);
        }
    }

    /// <summary>
    /// Splits an MJPEG byte stream into JPEG frames: a frame runs from a start of image marker
    /// (FF D8) to the end of image marker (FF D9) that follows it; multipart headers and
    /// boundaries between frames are skipped.
    /// </summary>
    public class MJPEGFrameReader
    {
        readonly MemoryStream _buffer = new MemoryStream();

        /// <summary>Adds bytes read from the stream and returns the frames they complete.</summary>
        public System.Collections.Generic.List<byte[]> Add(byte[] data, int count)
        {
            var frames = new System.Collections.Generic.List<byte[]>();
            _buffer.Write(data, 0, count);
            var buf = _buffer.GetBuffer();
            var len = (int)_buffer.Length;
            var consumed = 0;
            while (true)
            {
                var start = IndexOf(buf, consumed, len, 0xD8);
                if (start < 0) { consumed = Math.Max(consumed, len - 1); break; }
                var end = IndexOf(buf, start + 2, len, 0xD9);
                if (end < 0) { consumed = start; break; }
                var frame = new byte[end + 2 - start];
                Buffer.BlockCopy(buf, start, frame, 0, frame.Length);
                frames.Add(frame);
                consumed = end + 2;
            }
            var rest = len - consumed;
            var tail = new byte[rest];
            Buffer.BlockCopy(buf, consumed, tail, 0, rest);
            _buffer.SetLength(0);
            _buffer.Write(tail, 0, rest);
            return frames;
        }

        static int IndexOf(byte[] buf, int from, int len, byte marker)
        {
            for (var i = from; i + 1 < len; i++)
                if (buf[i] == 0xFF && buf[i + 1] == marker) return i;
            return -1;
        }

        /// <summary>Width and height from a JPEG's start of frame segment (SOF0..SOF2), or null.</summary>
        public static OzResolution ReadResolution(byte[] jpeg)
        {
            var i = 2;
            while (i + 9 < jpeg.Length)
            {
                if (jpeg[i] != 0xFF) return null;
                var marker = jpeg[i + 1];
                var segLen = (jpeg[i + 2] << 8) | jpeg[i + 3];
                if (marker >= 0xC0 && marker <= 0xC2)
                    return new OzResolution((jpeg[i + 7] << 8) | jpeg[i + 8], (jpeg[i + 5] << 8) | jpeg[i + 6]);
                i += 2 + segLen;
            }
            return null;
        }
    }

    /// <summary>Base of the stand-in cameras: state, state event and channels.</summary>
    public abstract class CameraBase : ICamera
    {
        protected readonly CameraVideoSender _video = new CameraVideoSender();
        CameraState _state = CameraState.NotInitialized;

        public IVideoSender VideoChannel => _video;
        public IAudioSender AudioChannel => null;
        public CameraState State => _state;
        public int StateCode => (int)_state;
        public event EventHandler StateChanged;

        protected void SetState(CameraState state)
        {
            if (_state == state) return;
            _state = state;
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        public abstract void Start();
        public abstract void Stop();

        public virtual void Dispose()
        {
            Stop();
            _video.Dispose();
        }
    }

    /// <summary>
    /// An IP camera serving MJPEG over HTTP: its frames go to the video channel as MJPEG video data.
    /// Connecting, then Running once the stream's answer came, streaming while frames arrive.
    /// </summary>
    public class MJPEGIPCamera : CameraBase
    {
        readonly string _url;
        CancellationTokenSource _cts;

        public MJPEGIPCamera(string url)
        {
            _url = url;
        }

        public override void Start()
        {
            if (_cts != null) return;
            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            SetState(CameraState.Connecting);
            new Thread(() => Read(token)) { IsBackground = true, Name = "MJPEG camera" }.Start();
        }

        void Read(CancellationToken token)
        {
            try
            {
                using var http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
                using var response = http.GetAsync(_url, HttpCompletionOption.ResponseHeadersRead, token).Result;
                response.EnsureSuccessStatusCode();
                using var stream = response.Content.ReadAsStream(token);
                var reader = new MJPEGFrameReader();
                var buffer = new byte[65536];
                var started = DateTime.UtcNow;
                SetState(CameraState.Running);
                int n;
                while (!token.IsCancellationRequested && (n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    foreach (var frame in reader.Add(buffer, n))
                    {
                        var resolution = MJPEGFrameReader.ReadResolution(frame);
                        if (resolution == null) continue;
                        var format = new VideoFormat(VideoType.MJPEG, resolution);
                        SetState(CameraState.streaming);
                        _video.Send(new VideoData(format, frame, (uint)(DateTime.UtcNow - started).TotalMilliseconds));
                    }
                }
                if (!token.IsCancellationRequested) SetState(CameraState.Disconnected);
            }
            catch (Exception)
            {
                if (!token.IsCancellationRequested) SetState(CameraState.Error);
            }
        }

        public override void Stop()
        {
            if (_cts == null) return;
            _cts.Cancel();
            _cts = null;
            SetState(CameraState.Closed);
        }
    }

    /// <summary>A local video device (e.g. /dev/video0): no capture is driven, so it runs without frames.</summary>
    public class LocalVideoDevice : CameraBase
    {
        public string Device { get; }

        public LocalVideoDevice(string device)
        {
            Device = device;
        }

        public override void Start()
        {
            SetState(File.Exists(Device) ? CameraState.Running : CameraState.Unplugged);
        }

        public override void Stop()
        {
            SetState(CameraState.Closed);
        }
    }
}

namespace Ozeki.Camera
{
    /// <summary>Direction of a PTZ camera's patrol (no PTZ camera is driven here).</summary>
    public enum PatrolDirection { Horizontal, Vertical }
}
