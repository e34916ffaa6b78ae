/*
 * Plays audio through a native speaker instance. Init creates the speaker and one unmanaged buffer
 * on the first Start. Write expands each block and copies it into that buffer for the native
 * write. Dispose frees the buffer, destroys the speaker and releases one PortAudioInterop
 * reference. Init, Write and Dispose take the sync lock, so a Write in progress finishes before
 * Dispose frees the buffer, and a later Write sees the zeroed instance and returns.
 */
using System;
using System.Runtime.InteropServices;

namespace Ozeki.Media
{
    public class PortAudioOut : IWaveOut
    {
        private IntPtr _instance;
        /// <summary>
        /// An unmanaged buffer allocated in Init and freed in Dispose, into which Write copies each
        /// doubled block.
        /// </summary>
        private IntPtr unmanagedPointer;
        private object sync;
        private int deviceId;

        public PortAudioOut(AudioDeviceInfo info, WaveFormat format)
        {
            this.DeviceInfo = info;
            this.WaveFormat = format;
            this.PlaybackState = PlaybackState.Stopped;
            int.TryParse(info.DeviceID, out deviceId);
            sync = new object();
        }

        private void Init()
        {
            lock (sync)
            {
                // Checked again inside the lock so two racing Start calls create only one speaker.
                if (Initialized)
                    return;

                int rts = PortAudioInterop.CreateSpeaker(out this._instance, WaveFormat.SampleRate, WaveFormat.Channels, deviceId);
                if (rts != 0)
                    return;
                // Leaves room for one 20 ms block after Write has doubled its size.
                int size = WaveFormatEx.AsVoIPMediaFormat(WaveFormat, 20).GetByteSize() * 2;
                unmanagedPointer = Marshal.AllocHGlobal(size);
                Initialized = true;
            }
        }

        public void Start()
        {
            if (!Initialized)
            {
                Init();
            }
            if(_instance == IntPtr.Zero)
            {
                return;
            }
            int rts = PortAudioInterop.StartSpeaker(this._instance);
            if (rts == 0)
            {
                this.PlaybackState = PlaybackState.Playing;
            }
        }

        public void Stop()
        {
            if (this._instance == IntPtr.Zero)
            {
                return;
            }
            int rts = PortAudioInterop.StopSpeaker(this._instance);
            if (rts == 0)
            {
                this.PlaybackState = PlaybackState.Stopped;
            }
        }

        public void Write(byte[] data)
        {
            // Blocks that arrive while playback is not in the Playing state are dropped.
            if (this.PlaybackState != PlaybackState.Playing)
                return;
            if (this._instance == IntPtr.Zero)
                return;

            if (!Initialized)
                return;
            lock (sync)
            {
                // Checked again under the lock because Dispose may have run since the first check.
                if (this._instance == IntPtr.Zero)
                    return;
                // Every 16-bit sample is written twice: [a, b] becomes [a, b, a, b].
                byte[] doubledData = new byte[data.Length * 2];


                // Steps two bytes at a time, so an odd trailing byte is left out and its slots
                // keep zero.
                for (int i = 0; i + 1 < data.Length; i += 2)
                {
                    doubledData[i * 2] = data[i];
                    doubledData[i * 2 + 1] = data[i + 1];
                    doubledData[i * 2 + 2] = data[i];
                    doubledData[i * 2 + 3] = data[i + 1];
                }

                Marshal.Copy(doubledData, 0, unmanagedPointer, doubledData.Length);
                // The count passed is data.Length / 2, the number of 16-bit samples in the input
                // before doubling, not the doubled byte length.
                PortAudioInterop.WriteSpeaker(_instance, unmanagedPointer, data.Length / 2);
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                // A speaker that was never created returns early here, so Close is not called for
                // it.
                if(this._instance == IntPtr.Zero)
                {
                    return;
                }
                Marshal.FreeHGlobal(unmanagedPointer);
                PortAudioInterop.DestroySpeaker(this._instance);
                this._instance = IntPtr.Zero;
                // Releases one reference on the shared native API, which terminates only when the
                // Init counter reaches zero.
                PortAudioInterop.Close();
            }
        }

        public PlaybackState PlaybackState { get; private set; }

        public WaveFormat WaveFormat { get; private set; }

        public event EventHandler<Common.GenericEventArgs<float>> LevelChanged;

        public void Reset()
        {
        }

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
