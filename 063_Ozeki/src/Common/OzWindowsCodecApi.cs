/*
 * Windows implementation of the native codec API, where each override hands its arguments
 * unchanged to the matching NativeAPI function and returns that result. Members come in families
 * (multiplexer, audio and video encoders and decoders, resampler) sharing one IntPtr handle: a
 * Create call returns it, and that family's Init, work and Release calls take it first. Only the
 * parameterized video encoder Init adds logic of its own.
 */
using Ozeki.Media;
using System;
using System.Runtime.InteropServices;

namespace Ozeki.Common
{
    internal class OzWindowsCodecApi : OzNativeCodecApi
    {
        internal OzWindowsCodecApi()
        {

        }

        public override void SetLogLevel(OzNativeLogLevel level)
        {
            NativeAPI.SetLogLevel(level);
        }

        /// <summary>
        /// Native code receives this delegate; if it keeps it for later calls, the caller must keep
        /// a reference alive so garbage collection cannot remove it.
        /// </summary>
        public override void SetManagedLogger(CommonNativeDelegates.ManagedLoggerDelegate logger)
        {
            NativeAPI.SetManagedLogger(logger);
        }

        /// <summary>
        /// The returned handle is the instance argument of every multiplexer call below; nothing
        /// here tracks or validates it.
        /// </summary>
        public override IntPtr CreateMediaMultiplexer()
        {
            return NativeAPI.CreateMediaMultiplexer();
        }

        public override StatusCode InitMMFormat(IntPtr instance, string formatStr)
        {
            return NativeAPI.InitMMFormat(instance, formatStr);
        }

        public override StatusCode InitMMAudioStream(IntPtr instance, int sample_rate, int channels, int bitrate, OzNativeCodec codec)
        {
            return NativeAPI.InitMMAudioStream(instance, sample_rate, channels, bitrate, codec);
        }

        /// <summary>
        /// framerate is a double for the multiplexer but an int for InitNativeVideoEncoder.
        /// </summary>
        public override StatusCode InitMMVideoStream(IntPtr instance, int width, int height, double framerate, int bitrate, OzNativeCodec codec)
        {
            return NativeAPI.InitMMVideoStream(instance, width, height, framerate, bitrate, codec);
        }

        public override StatusCode OpenFileForMM(IntPtr instance, string file)
        {
            return NativeAPI.OpenFileForMM(instance, file);
        }

        /// <summary>
        /// As with SetManagedLogger, the write delegate must stay referenced while native code may
        /// still call it.
        /// </summary>
        public override StatusCode OpenVirtualOutForMM(IntPtr instance, CommonNativeDelegates.FFMPEGWriteDelegate write_delegate)
        {
            return NativeAPI.OpenVirtualOutForMM(instance, write_delegate);
        }

        /// <summary>
        /// data and length arrive separately; length must stay within data.Length because nothing
        /// here checks it, and the audio write works the same way.
        /// </summary>
        public override StatusCode MMWriteEncodedVideo(IntPtr instance, byte[] data, int length, long timestamp)
        {
            return NativeAPI.MMWriteEncodedVideo(instance, data, length, timestamp);
        }

        public override StatusCode MMWriteEncodedAudio(IntPtr instance, byte[] data, int length, long timestamp)
        {
            return NativeAPI.MMWriteEncodedAudio(instance, data, length, timestamp);
        }

        public override StatusCode CloseMMAndWriteTrailer(IntPtr instance)
        {
            return NativeAPI.CloseMMAndWriteTrailer(instance);
        }

        public override void ReleaseMediaMultiplexer(IntPtr instance)
        {
            NativeAPI.ReleaseMediaMultiplexer(instance);
        }

        #region Native Codec
        /// <summary>
        /// Gives an encoder handle for codecID that the following Init, Encode and Release calls
        /// take.
        /// </summary>
        public override IntPtr CreateNativeAudioEncoder(OzNativeCodec codecID)
        {
            return NativeAPI.CreateNativeAudioEncoder(codecID);
        }

        /// <summary>
        /// Order is destination bitrate, source and destination channels, source and destination
        /// sample rates; swapping two ints compiles unnoticed.
        /// </summary>
        public override StatusCode InitNativeAudioEncoder(IntPtr instance, int dst_bitrate, int src_channels, int dst_channels, int src_sample_rate, int dst_sample_rate)
        {
            return NativeAPI.InitNativeAudioEncoder(instance, dst_bitrate, src_channels, dst_channels, src_sample_rate, dst_sample_rate);
        }

        /// <summary>
        /// Output is a native pointer plus byte count; callers copy it into managed memory, as
        /// OzNativeResampler.Convert does.
        /// </summary>
        public override StatusCode NativeAudioEncode(IntPtr instance, byte[] input_samples, int input_data_size, out IntPtr output, out int output_length, out long timestamp)
        {
            return NativeAPI.NativeAudioEncode(instance, input_samples, input_data_size, out output, out output_length, out timestamp);
        }

        public override void ReleaseNativeAudioEncoder(IntPtr instance)
        {
            NativeAPI.ReleaseNativeAudioEncoder(instance);
        }

        public override IntPtr CreateNativeVideoEncoder(OzNativeCodec codecID)
        {
            return NativeAPI.CreateNativeVideoEncoder(codecID);
        }

        /// <summary>
        /// Supplies IntPtr.Zero for the parameter block pointer that the overload below fills.
        /// </summary>
        public override StatusCode InitNativeVideoEncoder(IntPtr instance, int width, int heigth, int framerate, int bitrate, int profile, int level)
        {
            return NativeAPI.InitNativeVideoEncoder(instance, width, heigth, framerate, bitrate, profile, level, IntPtr.Zero);
        }

        /// <summary>
        /// Marshals param into AllocHGlobal memory of Marshal.SizeOf bytes, passes the address and
        /// frees it right after the call returns, so native code may only read it during the call.
        /// </summary>
        public override StatusCode InitNativeVideoEncoder(IntPtr instance, int width, int heigth, int framerate, int bitrate, int profile, int level, OzNativeCodecParameters param)
        {
            IntPtr nativeStruct = Marshal.AllocHGlobal(Marshal.SizeOf(param));
            // fDeleteOld is false since the block is newly allocated and holds no earlier
            // structure.
            Marshal.StructureToPtr(param, nativeStruct, false);

            var res = NativeAPI.InitNativeVideoEncoder(instance, width, heigth, framerate, bitrate, profile, level, nativeStruct);

            Marshal.FreeHGlobal(nativeStruct);
            return res;
        }

        public override StatusCode NativeVideoEncode(IntPtr instance, byte[] input_samples, int input_data_size, out IntPtr output, out int output_length, out long timestamp)
        {
            return NativeAPI.NativeVideoEncode(instance, input_samples, input_data_size, out output, out output_length, out timestamp);
        }

        public override void ReleaseNativeVideoEncoder(IntPtr instance)
        {
            NativeAPI.ReleaseNativeVideoEncoder(instance);
        }

        public override IntPtr CreateNativeVideoDecoder(OzNativeCodec codecID)
        {
            return NativeAPI.CreateNativeVideoDecoder(codecID);
        }

        /// <summary>
        /// width, height and framerate go in as starting values and come back with whatever the
        /// native decoder writes.
        /// </summary>
        public override StatusCode InitNativeVideoDecoder(IntPtr instance, byte[] initData, int initDataLength, ref int width, ref int height, ref int framerate)
        {
            return NativeAPI.InitNativeVideoDecoder(instance, initData, initDataLength, ref width, ref height, ref framerate);
        }

        /// <summary>
        /// Being ref on every decode, width and height carry back any size the decoder reports for
        /// that frame.
        /// </summary>
        public override StatusCode NativeVideoDecode(IntPtr instance, byte[] in_data, int in_data_size, out IntPtr output, out int output_length, ref int width, ref int height, out long timestamp)
        {
            return NativeAPI.NativeVideoDecode(instance, in_data, in_data_size, out output, out output_length, ref width, ref height, out timestamp);
        }

        public override void ReleaseNativeVideoDecoder(IntPtr instance)
        {
            NativeAPI.ReleaseNativeVideoDecoder(instance);
        }

        public override IntPtr CreateNativeAudioDecoder(OzNativeCodec codecID)
        {
            return NativeAPI.CreateNativeAudioDecoder(codecID);
        }

        public override StatusCode InitNativeAudioDecoder(IntPtr instance, byte[] initData, int initDataLength, ref int samplerate, ref int channels, ref int bitrate)
        {
            return NativeAPI.InitNativeAudioDecoder(instance, initData, initDataLength, ref samplerate, ref channels, ref bitrate);
        }

        public override StatusCode NativeAudioDecode(IntPtr instance, byte[] in_data, int in_data_size, out IntPtr output, out int output_length, out long timestamp)
        {
            return NativeAPI.NativeAudioDecode(instance, in_data, in_data_size, out output, out output_length, out timestamp);
        }

        public override void ReleaseNativeAudioDecoder(IntPtr instance)
        {
            NativeAPI.ReleaseNativeAudioDecoder(instance);
        }

        /// <summary>
        /// OzNativeResampler uses this family in order: create, reject IntPtr.Zero, init, resample
        /// each buffer, release on Dispose.
        /// </summary>
        public override IntPtr CreateNativeResampler()
        {
            return NativeAPI.CreateNativeResampler();
        }

        public override StatusCode InitNativeResampler(IntPtr instance, int src_sample_rate, int src_channels, int dst_sampler_rate, int dst_channels)
        {
            return NativeAPI.InitNativeResampler(instance, src_sample_rate, src_channels, dst_sampler_rate, dst_channels);
        }

        public override StatusCode NativeResample(IntPtr instance, byte[] input_data, int input_data_size, out IntPtr output_data, out int output_data_length)
        {
            return NativeAPI.NativeResample(instance, input_data, input_data_size, out output_data, out output_data_length);
        }

        public override void ReleaseNativeResampler(IntPtr instance)
        {
            NativeAPI.ReleaseNativeResampler(instance);
        }
        #endregion
    }
}
