/*
 * Captures microphone audio through the native audio layer and hands it out in 20 ms blocks. The
 * native callback runs on a native thread and appends 16-bit samples to a circular buffer. A 20 ms
 * MediaTimer reads fixed-size blocks from that buffer and raises DataAvailable. Start creates the
 * native microphone and the buffer on first use, Stop halts the timer and native capture, and
 * Dispose waits for a callback in progress before it destroys the native instance. The _disposed
 * flag is read and set with Interlocked, so once disposal begins the callback and the timer return
 * without doing work.
 */
using Ozeki.Common;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Ozeki.Media
{
    public class PortAudioIn : IWaveIn
    {
        private IntPtr _instance;
        private CircularBufferStream _stream;
        private Common.MediaTimer _timer;
        private int _deviceId;
        /// <summary>
        /// The callback resets this while it writes to the buffer and sets it again afterward, and
        /// Dispose waits on it. It starts set so that Dispose doesn't block when no callback has
        /// run.
        /// </summary>
        private ManualResetEventSlim _callback_canDispose;
        /// <summary>
        /// Kept in a field so the delegate handed to native code stays referenced and isn't
        /// collected while the native side can still call it.
        /// </summary>
        private LinuxNativeApi.WaveInAvailableDelegate callback;
        /// <summary>
        /// Holds 0 while the object is live and 1 once Dispose has begun, and is a long so
        /// Interlocked can read and exchange it.
        /// </summary>
        private long _disposed = 0;
        private int byteSize;

        public WaveFormat WaveFormat { get; private set; }

        public PortAudioIn(AudioDeviceInfo info, WaveFormat waveFormat)
        {
            _callback_canDispose = new ManualResetEventSlim();
            _callback_canDispose.Set();
            this.DeviceInfo = info;
            int.TryParse(info.DeviceID, out _deviceId);
            this.WaveFormat = waveFormat;
            // The number of bytes in 20 ms of the capture format, which each timer tick reads as
            // one block.
            this.byteSize = WaveFormatEx.AsVoIPMediaFormat(WaveFormat, 20).GetByteSize();
            callback = Callback;
            this._timer = new MediaTimer(20);
            this._timer.Tick += _timer_Tick;
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            if (Interlocked.Read(ref _disposed) == 1)
                return;
            var data = new byte[this.byteSize];
            // Read's return value is not used, so the event always carries a block of byteSize
            // bytes, and any bytes not filled by the read stay zero.
            this._stream.Read(data, 0, data.Length);
            this.OnDataAvailable(new WaveInDataEventArgs(data, data.Length));
        }

        ~PortAudioIn()
        {
            Dispose(false);
            GC.SuppressFinalize(this);
        }

        private void Init()
        {
            if (this.Initialized)
                return;
            // A non-zero status leaves Initialized false, so the next Start tries again.
            int rts = PortAudioInterop.CreateMicrophone(out _instance, callback, this.WaveFormat.SampleRate, this.WaveFormat.Channels, this._deviceId);
            if (rts != 0)
                return;
            // Holds two seconds of audio: a 16000-byte-per-second format gives a 32000-byte
            // buffer.
            this._stream = new CircularBufferStream(WaveFormat.AverageBytesPerSec * 2);
            this.Initialized = true;
        }

        public void Start()
        {
            if (!this.Initialized)
            {
                Init();
            }
            // Init did not create a native microphone, so there is nothing to start.
            if (this._instance == IntPtr.Zero)
            {
                return;
            }
            int rts = PortAudioInterop.StartMicrophone(this._instance);
            if (rts == 0)
            {
                this.State = CaptureState.Running;
            }
            // The timer starts even when StartMicrophone returned a non-zero status, and in that
            // case State is left unchanged.
            this._timer.Start();
        }
        public void Stop()
        {
            // The timer is stopped first and in every case, so ticks end even when the native side
            // was never created or is already stopped.
            _timer.Stop();
            if (this._instance == IntPtr.Zero || this.State == CaptureState.Stopped)
            {
                return;
            }
            int rts = PortAudioInterop.StopMicrophone(this._instance);
            if (rts == 0)
            {
                this.State = CaptureState.Stopped;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // The exchange lets disposal run only once, and any later call, including the
            // finalizer, returns at once.
            if (Interlocked.Exchange(ref _disposed, 1) == 1)
                return;
            // With no native instance there is nothing to release, and in this case the timer
            // handler stays attached.
            if (this._instance == IntPtr.Zero)
            {
                return;
            }
            // Blocks until a callback that has started writing finishes, so the native instance is
            // not destroyed underneath it.
            if (!_callback_canDispose.IsSet)
                _callback_canDispose.Wait();
            this.Stop();
            _timer.Tick -= _timer_Tick;

            PortAudioInterop.DestroyMicrophone(this._instance);
            this._instance = IntPtr.Zero;
        }

        /// <summary>
        /// Runs on a native thread. It copies framesPerBuffer frames of 16-bit samples, one sample
        /// per channel in each frame, into the circular buffer.
        /// </summary>
        private void Callback(IntPtr buffer, int framesPerBuffer, IntPtr userData)
        {
            if (Interlocked.Read(ref _disposed) == 1)
                return;
            // A frame count of zero or less returns before the event is reset.
            if (framesPerBuffer <= 0) return;
            _callback_canDispose.Reset();
            // Holds one short per channel per frame, so 480 frames in stereo give 960 shorts.
            var data = new short[framesPerBuffer * this.WaveFormat.Channels];
            Marshal.Copy(buffer, data, 0, data.Length);
            byte[] bytes = Converters.ToByteArray(data);
            _stream.Write(bytes, 0, bytes.Length);
            _callback_canDispose.Set();
        }

        private void OnDataAvailable(WaveInDataEventArgs e)
        {
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call can't leave it null.
            var handler = this.DataAvailable;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public CaptureState State { get; private set; }

        public event EventHandler<WaveInDataEventArgs> DataAvailable;

        public event EventHandler<GenericEventArgs<float>> LevelChanged;

        public AudioDeviceInfo DeviceInfo { get; private set; }

        public bool Initialized { get; private set; }

        public float Volume { get; set; }

        public float Level { get; private set; }

        public bool Muted { get; set; }

        public event EventHandler Stopped;

        public bool ChangeFormat(WaveFormat waveFormat)
        {
            return false;
        }
    }
}
