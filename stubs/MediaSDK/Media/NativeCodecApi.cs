// Stand-in for the absent media SDK: the entry to the native media library. That library is not at
// hand, so this stand-in answers in its place: the PCM resampler (sample rate and channel count of
// 16-bit PCM, linear interpolation) is done here in managed code.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Ozeki.Media;

namespace Ozeki.Common
{
    public abstract class OzNativeCodecApi
    {
        public static OzNativeCodecApi Instance { get; } = new ManagedNativeCodecApi();

        public abstract IntPtr CreateNativeResampler();
        public abstract StatusCode InitNativeResampler(IntPtr instance, int src_sample_rate, int src_channels, int dst_sampler_rate, int dst_channels);
        public abstract StatusCode NativeResample(IntPtr instance, byte[] input_data, int input_data_size, out IntPtr output_data, out int output_data_length);
        public abstract void ReleaseNativeResampler(IntPtr instance);
    }

    internal class ManagedNativeCodecApi : OzNativeCodecApi
    {
        private class Resampler
        {
            public int SrcRate, SrcChannels, DstRate, DstChannels;
            public IntPtr Output = IntPtr.Zero;
            public int OutputCapacity;
        }

        private readonly Dictionary<IntPtr, Resampler> _resamplers = new Dictionary<IntPtr, Resampler>();
        private long _nextHandle;

        public override IntPtr CreateNativeResampler()
        {
            lock (_resamplers)
            {
                var handle = new IntPtr(++_nextHandle);
                _resamplers[handle] = new Resampler();
                return handle;
            }
        }

        public override StatusCode InitNativeResampler(IntPtr instance, int src_sample_rate, int src_channels, int dst_sampler_rate, int dst_channels)
        {
            lock (_resamplers)
            {
                if (!_resamplers.TryGetValue(instance, out var r))
                    return StatusCode.NULL_PTR;
                if (src_sample_rate <= 0 || dst_sampler_rate <= 0 || src_channels <= 0 || dst_channels <= 0)
                    return StatusCode.FAILED;
                r.SrcRate = src_sample_rate;
                r.SrcChannels = src_channels;
                r.DstRate = dst_sampler_rate;
                r.DstChannels = dst_channels;
                return StatusCode.OzStatusNoError;
            }
        }

        public override StatusCode NativeResample(IntPtr instance, byte[] input_data, int input_data_size, out IntPtr output_data, out int output_data_length)
        {
            output_data = IntPtr.Zero;
            output_data_length = 0;
            lock (_resamplers)
            {
                if (!_resamplers.TryGetValue(instance, out var r) || r.SrcRate == 0)
                    return StatusCode.NULL_PTR;
                short[] output = Resample(Converters.ToShortArray(input_data.AsSpan(0, input_data_size).ToArray()), r);
                int bytes = output.Length * 2;
                if (r.OutputCapacity < bytes)
                {
                    if (r.Output != IntPtr.Zero)
                        Marshal.FreeHGlobal(r.Output);
                    r.Output = Marshal.AllocHGlobal(Math.Max(bytes, 1));
                    r.OutputCapacity = bytes;
                }
                Marshal.Copy(output, 0, r.Output, output.Length);
                output_data = r.Output;
                output_data_length = bytes;
                return StatusCode.OzStatusNoError;
            }
        }

        public override void ReleaseNativeResampler(IntPtr instance)
        {
            lock (_resamplers)
            {
                if (_resamplers.Remove(instance, out var r) && r.Output != IntPtr.Zero)
                    Marshal.FreeHGlobal(r.Output);
            }
        }

        private static short[] Resample(short[] input, Resampler r)
        {
            int srcFrames = input.Length / r.SrcChannels;
            int dstFrames = (int)((long)srcFrames * r.DstRate / r.SrcRate);
            var output = new short[dstFrames * r.DstChannels];
            for (int f = 0; f < dstFrames; f++)
            {
                double position = (double)f * r.SrcRate / r.DstRate;
                int i0 = Math.Min((int)position, srcFrames - 1);
                int i1 = Math.Min(i0 + 1, srcFrames - 1);
                double frac = position - i0;
                for (int c = 0; c < r.DstChannels; c++)
                {
                    double value;
                    if (r.DstChannels == r.SrcChannels)
                        value = Sample(input, r.SrcChannels, i0, i1, frac, c);
                    else if (r.DstChannels < r.SrcChannels)
                    {
                        value = 0;
                        for (int s = 0; s < r.SrcChannels; s++)
                            value += Sample(input, r.SrcChannels, i0, i1, frac, s);
                        value /= r.SrcChannels;
                    }
                    else
                        value = Sample(input, r.SrcChannels, i0, i1, frac, Math.Min(c, r.SrcChannels - 1));
                    output[f * r.DstChannels + c] = (short)Math.Clamp(Math.Round(value), short.MinValue, short.MaxValue);
                }
            }
            return output;
        }

        private static double Sample(short[] input, int channels, int i0, int i1, double frac, int channel)
        {
            return input[i0 * channels + channel] * (1 - frac) + input[i1 * channels + channel] * frac;
        }
    }

    public static class OSHelper
    {
        public static bool IsLinux => CommonOS.Os == OsType.Linux;
    }
}

namespace Ozeki.Media
{
    /// <summary>Used where no converter could be made: the data passes as it is.</summary>
    public class NoConverter : IAudioDataConverter
    {
        public NoConverter(WaveFormat inputFormat, WaveFormat outputFormat)
        {
            InputFormat = inputFormat;
            OutputFormat = outputFormat;
        }

        public WaveFormat InputFormat { get; private set; }
        public WaveFormat OutputFormat { get; private set; }
        public bool Disposed { get; private set; }
        public byte[] Convert(byte[] data) => data;
        public void Dispose() { Disposed = true; }
    }

    /// <summary>Serializes the calls of a converter.</summary>
    public class SyncAudioDataConverter : IAudioDataConverter
    {
        private readonly IAudioDataConverter _converter;
        private readonly object _sync = new object();

        public SyncAudioDataConverter(IAudioDataConverter converter)
        {
            _converter = converter;
        }

        public WaveFormat InputFormat => _converter.InputFormat;
        public WaveFormat OutputFormat => _converter.OutputFormat;
        public bool Disposed => _converter.Disposed;

        public byte[] Convert(byte[] data)
        {
            lock (_sync)
                return _converter.Convert(data);
        }

        public void Dispose()
        {
            lock (_sync)
                _converter.Dispose();
        }
    }

    /// <summary>Windows media objects: not here, so no DMO converter is made.</summary>
    public static class DmoAudioDataConverter
    {
        /// <summary>
        /// This stub returns null on every platform, Windows included, whereas Windows itself
        /// provides DirectX Media Object audio converters.
        /// </summary>
        public static IAudioDataConverter CreateConverter(WaveFormat inputFormat, WaveFormat outputFormat) => null;
    }

    public static class WasapiHelper
    {
        /// <summary>
        /// Always false in this stub, whatever the operating system, while WASAPI is part of
        /// Windows from Vista on.
        /// </summary>
        public static bool IsSupported() => false;
    }
}

namespace Ozeki.Common.Media
{
    public static class Converters
    {
        /// <summary>8-bit PCM between signed and unsigned: the top bit of every sample flips.</summary>
        public static byte[] ConvertSignedUnsigned(byte[] data)
        {
            var output = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
                output[i] = (byte)(data[i] ^ 0x80);
            return output;
        }
    }
}
