/*
 * Audio format converter backed by a native resampler handle that the constructor creates and
 * initializes from both formats' sample rates and channel counts. Convert maps one byte buffer to
 * a new output buffer and Dispose releases the handle; one lock serializes all three.
 */
using Ozeki.Media;
using System;

namespace Ozeki.Common
{
    public class OzNativeResampler : IAudioDataConverter
    {
        public AudioConverterType Type { get; private set; }
        public WaveFormat InputFormat  { get; private set; }
        public WaveFormat OutputFormat { get; private set; }
        public bool Disposed { get; private set; }

        /// <summary>
        /// Guards _instance, _inited and Disposed across the constructor, Convert and Dispose.
        /// </summary>
        private object _sync = new object();

        private IntPtr _instance;
        /// <summary>
        /// True only after InitNativeResampler returns OzStatusNoError; if creation gives
        /// IntPtr.Zero or init fails it stays false.
        /// </summary>
        private bool _inited;

        public OzNativeResampler(WaveFormat inputFormat, WaveFormat outputFormat)
        {
            lock (_sync)
            {
                InputFormat = inputFormat;
                OutputFormat = outputFormat;
                _instance = OzNativeCodecApi.Instance.CreateNativeResampler();
                if (_instance == IntPtr.Zero) { return; }
                var status = OzNativeCodecApi.Instance.InitNativeResampler(_instance, InputFormat.SampleRate, InputFormat.Channels, OutputFormat.SampleRate, OutputFormat.Channels);
                if (status == StatusCode.OzStatusNoError)
                {
                    _inited = true;
                }
            }
        }

        public byte[] Convert(byte[] data)
        {
            lock (_sync)
            {
                // Returns null rather than throwing when the handle never initialized or was
                // disposed.
                if (!_inited) { return null; }
                IntPtr output;
                int output_length;
                var status = OzNativeCodecApi.Instance.NativeResample(_instance, data, data.Length, out output, out output_length);
                // A failed resample also yields null, so callers must check for null on each call.
                if (status != StatusCode.OzStatusNoError) { return null; }
                var data_out = new byte[output_length];
                // Copies the native output into a managed array sized by output_length, so the
                // returned bytes do not depend on native memory.
                System.Runtime.InteropServices.Marshal.Copy(output, data_out, 0, output_length);
                return data_out;
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                // A repeated Dispose returns here, so the handle is released once only.
                if (Disposed) { return; }
                Disposed = true;
                // Cleared before release so a later Convert returns null instead of touching the
                // released handle.
                _inited = false;
                OzNativeCodecApi.Instance.ReleaseNativeResampler(_instance);
            }
        }
    }
}
