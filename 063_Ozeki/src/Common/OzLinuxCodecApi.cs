/*
 * Linux implementation of the native codec API, in which every override passes its arguments
 * unchanged to the matching LinuxNativeApi function and returns its result. The calls form
 * families (multiplexer, audio and video encoders and decoders, resampler), each built around an
 * IntPtr handle returned by a Create call and taken as the first argument by that family's Init,
 * work and Release calls. Only the parameterized video encoder Init does work of its own.
 */
using Ozeki.Media;
using System;
using System.Runtime.InteropServices;

namespace Ozeki.Common
{
    internal class OzLinuxCodecApi : OzNativeCodecApi
    {
        internal OzLinuxCodecApi()
        {

        }

        public override void SetLogLevel(OzNativeLogLevel level)
        {
            LinuxNativeApi.SetLogLevel(level);
        }

        /// <summary>
        /// The delegate goes to native code; if native code keeps it for later callbacks, the
        /// caller must hold a reference so the garbage collector cannot collect it.
        /// </summary>
        public override void SetManagedLogger(CommonNativeDelegates.ManagedLoggerDelegate logger)
        {
            LinuxNativeApi.SetManagedLogger(logger);
        }

        /// <summary>
        /// Returns the handle that each multiplexer method below takes as instance; this class
        /// neither stores nor checks it.
        /// </summary>
        public override IntPtr CreateMediaMultiplexer()
        {
            return LinuxNativeApi.CreateMediaMultiplexer();
        }

        public override StatusCode InitMMFormat(IntPtr instance, string formatStr)
        {
            return LinuxNativeApi.InitMMFormat(instance, formatStr);
        }

        public override StatusCode InitMMAudioStream(IntPtr instance, int sample_rate, int channels, int bitrate, OzNativeCodec codec)
        {
            return LinuxNativeApi.InitMMAudioStream(instance, sample_rate, channels, bitrate, codec);
        }

        /// <summary>
        /// The multiplexer takes framerate as a double, while InitNativeVideoEncoder takes an int.
        /// </summary>
        public override StatusCode InitMMVideoStream(IntPtr instance, int width, int height, double framerate, int bitrate, OzNativeCodec codec)
        {
            return LinuxNativeApi.InitMMVideoStream(instance, width, height, framerate, bitrate, codec);
        }

        public override StatusCode OpenFileForMM(IntPtr instance, string file)
        {
            return LinuxNativeApi.OpenFileForMM(instance, file);
        }

        /// <summary>
        /// Same delegate lifetime rule as SetManagedLogger: keep the write delegate referenced
        /// while native code may call it.
        /// </summary>
        public override StatusCode OpenVirtualOutForMM(IntPtr instance, CommonNativeDelegates.FFMPEGWriteDelegate write_delegate)
        {
            return LinuxNativeApi.OpenVirtualOutForMM(instance, write_delegate);
        }

        /// <summary>
        /// length is passed apart from data and must not exceed data.Length, since nothing here
        /// compares them; the audio write follows the same rule.
        /// </summary>
        public override StatusCode MMWriteEncodedVideo(IntPtr instance, byte[] data, int length, long timestamp)
        {
            return LinuxNativeApi.MMWriteEncodedVideo(instance, data, length, timestamp);
        }

        public override StatusCode MMWriteEncodedAudio(IntPtr instance, byte[] data, int length, long timestamp)
        {
            return LinuxNativeApi.MMWriteEncodedAudio(instance, data, length, timestamp);
        }

        public override StatusCode CloseMMAndWriteTrailer(IntPtr instance)
        {
            return LinuxNativeApi.CloseMMAndWriteTrailer(instance);
        }

        public override void ReleaseMediaMultiplexer(IntPtr instance)
        {
            LinuxNativeApi.ReleaseMediaMultiplexer(instance);
        }

        #region Native Codec
        /// <summary>
        /// Returns an encoder handle for codecID, used by the Init, Encode and Release calls that
        /// follow.
        /// </summary>
        public override IntPtr CreateNativeAudioEncoder(OzNativeCodec codecID)
        {
            return LinuxNativeApi.CreateNativeAudioEncoder(codecID);
        }

        /// <summary>
        /// Forwarded in this order: destination bitrate, source then destination channels, source
        /// then destination sample rate; a swapped pair still compiles.
        /// </summary>
        public override StatusCode InitNativeAudioEncoder(IntPtr instance, int dst_bitrate, int src_channels, int dst_channels, int src_sample_rate, int dst_sample_rate)
        {
            return LinuxNativeApi.InitNativeAudioEncoder(instance, dst_bitrate, src_channels, dst_channels, src_sample_rate, dst_sample_rate);
        }

        /// <summary>
        /// The result comes back as a native pointer and byte count; to keep it, a caller copies it
        /// as OzNativeResampler.Convert does with Marshal.Copy.
        /// </summary>
        public override StatusCode NativeAudioEncode(IntPtr instance, byte[] input_samples, int input_data_size, out IntPtr output, out int output_length, out long timestamp)
        {
            return LinuxNativeApi.NativeAudioEncode(instance, input_samples, input_data_size, out output, out output_length, out timestamp);
        }

        public override void ReleaseNativeAudioEncoder(IntPtr instance)
        {
            LinuxNativeApi.ReleaseNativeAudioEncoder(instance);
        }

        public override IntPtr CreateNativeVideoEncoder(OzNativeCodec codecID)
        {
            return LinuxNativeApi.CreateNativeVideoEncoder(codecID);
        }

        /// <summary>
        /// Sends IntPtr.Zero where the overload below sends a parameter block pointer.
        /// </summary>
        public override StatusCode InitNativeVideoEncoder(IntPtr instance, int width, int heigth, int framerate, int bitrate, int profile, int level)
        {
            return LinuxNativeApi.InitNativeVideoEncoder(instance, width, heigth, framerate, bitrate, profile, level, IntPtr.Zero);
        }

        /// <summary>
        /// Copies param into unmanaged memory sized by Marshal.SizeOf, passes that address and
        /// frees it once the native call returns, so native code may read it only during this call.
        /// </summary>
        public override StatusCode InitNativeVideoEncoder(IntPtr instance, int width, int heigth, int framerate, int bitrate, int profile, int level, OzNativeCodecParameters param)
        {
            IntPtr nativeStruct = Marshal.AllocHGlobal(Marshal.SizeOf(param));
            // fDeleteOld is false because the block is fresh and holds no earlier structure to
            // clean up.
            Marshal.StructureToPtr(param, nativeStruct, false);

            var res = LinuxNativeApi.InitNativeVideoEncoder(instance, width, heigth, framerate, bitrate, profile, level, nativeStruct);

            Marshal.FreeHGlobal(nativeStruct);
            return res;
        }

        public override StatusCode NativeVideoEncode(IntPtr instance, byte[] input_samples, int input_data_size, out IntPtr output, out int output_length, out long timestamp)
        {
            return LinuxNativeApi.NativeVideoEncode(instance, input_samples, input_data_size, out output, out output_length, out timestamp);
        }

        public override void ReleaseNativeVideoEncoder(IntPtr instance)
        {
            LinuxNativeApi.ReleaseNativeVideoEncoder(instance);
        }

        public override IntPtr CreateNativeVideoDecoder(OzNativeCodec codecID)
        {
            return LinuxNativeApi.CreateNativeVideoDecoder(codecID);
        }

        /// <summary>
        /// width, height and framerate are ref: the caller passes starting values and reads back
        /// whatever the native decoder writes.
        /// </summary>
        public override StatusCode InitNativeVideoDecoder(IntPtr instance, byte[] initData, int initDataLength, ref int width, ref int height, ref int framerate)
        {
            return LinuxNativeApi.InitNativeVideoDecoder(instance, initData, initDataLength, ref width, ref height, ref framerate);
        }

        /// <summary>
        /// width and height are ref on each decode call too, so any size the native side writes
        /// back reaches the caller.
        /// </summary>
        public override StatusCode NativeVideoDecode(IntPtr instance, byte[] in_data, int in_data_size, out IntPtr output, out int output_length, ref int width, ref int height, out long timestamp)
        {
            return LinuxNativeApi.NativeVideoDecode(instance, in_data, in_data_size, out output, out output_length, ref width, ref height, out timestamp);
        }

        public override void ReleaseNativeVideoDecoder(IntPtr instance)
        {
            LinuxNativeApi.ReleaseNativeVideoDecoder(instance);
        }

        public override IntPtr CreateNativeAudioDecoder(OzNativeCodec codecID)
        {
            return LinuxNativeApi.CreateNativeAudioDecoder(codecID);
        }

        public override StatusCode InitNativeAudioDecoder(IntPtr instance, byte[] initData, int initDataLength, ref int samplerate, ref int channels, ref int bitrate)
        {
            return LinuxNativeApi.InitNativeAudioDecoder(instance, initData, initDataLength, ref samplerate, ref channels, ref bitrate);
        }

        public override StatusCode NativeAudioDecode(IntPtr instance, byte[] in_data, int in_data_size, out IntPtr output, out int output_length, out long timestamp)
        {
            return LinuxNativeApi.NativeAudioDecode(instance, in_data, in_data_size, out output, out output_length, out timestamp);
        }

        public override void ReleaseNativeAudioDecoder(IntPtr instance)
        {
            LinuxNativeApi.ReleaseNativeAudioDecoder(instance);
        }

        /// <summary>
        /// OzNativeResampler drives this family: create, treat IntPtr.Zero as failure, init,
        /// resample per buffer and release in Dispose.
        /// </summary>
        public override IntPtr CreateNativeResampler()
        {
            return LinuxNativeApi.CreateNativeResampler();
        }

        public override StatusCode InitNativeResampler(IntPtr instance, int src_sample_rate, int src_channels, int dst_sampler_rate, int dst_channels)
        {
            return LinuxNativeApi.InitNativeResampler(instance, src_sample_rate, src_channels, dst_sampler_rate, dst_channels);
        }

        public override StatusCode NativeResample(IntPtr instance, byte[] input_data, int input_data_size, out IntPtr output_data, out int output_data_length)
        {
            return LinuxNativeApi.NativeResample(instance, input_data, input_data_size, out output_data, out output_data_length);
        }

        public override void ReleaseNativeResampler(IntPtr instance)
        {
            LinuxNativeApi.ReleaseNativeResampler(instance);
        }
        #endregion
    }
}
