/*
 * Loads a native shared library at runtime and exposes its exported C functions to managed code as
 * static methods. The exports cover resampling, media multiplexing, native logging, FFMPEG-named
 * audio and video encoders and decoders, camera capture, JPEG conversion, MPEG4 writing, and
 * microphone and speaker I/O. The static constructor runs Init, which picks an unpacked resource
 * folder by CPU, but only under Mono on Linux, and dlopens the library into hModule. On first use,
 * each wrapper resolves its export by name through GetDelegate, caches the delegate in a static
 * field and reuses it afterwards. Wrappers up to ReleaseNativeAudioDecoder catch
 * NullReferenceException and return a failure value, while those from DeviceInitialize onward let
 * every exception reach the caller.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Ozeki;
using System.IO;

namespace Ozeki.Common
{
    /// <summary>
    /// Static holder for the library handle and one cached delegate per export. Every member is
    /// static, so the handle and the cache are shared by the whole process. Nothing in this class
    /// unloads the library or clears the cache.
    /// </summary>
    public static class LinuxNativeApi
    {
        // DLL handle.
        public static IntPtr hModule = IntPtr.Zero;

        // Path where the DLL is located.
        static string dllPath = null;
        // Name of the DLL that contains the exported functions.
        private const string dllName = "LinuxNativeLib.so";

        private static CommonNativeDelegates.ManagedLoggerDelegate _logger = null;
        /// <summary>
        /// Lock object taken only by Init, to serialise the check-and-load of hModule; the lazy
        /// delegate lookups in the wrappers do not take it.
        /// </summary>
        private static object sync = new object();

        /// <summary>
        /// Cached export delegates, each null until its wrapper's first call resolves it through
        /// GetDelegate. Assignment is not locked, so two threads making a first call together may
        /// both resolve the same symbol, and the later write replaces the earlier one with a
        /// delegate over the same address.
        /// </summary>
        private static CreateNativeResamplerDelegate createNativeResampler;
        private static InitNativeResamplerDelegate initNativeResampler;
        private static NativeResampleDelegate nativeResample;
        private static ReleaseNativeResamplerDelegate releaseNativeResampler;
        /// <summary>
        /// Delegates for the media multiplexer exports; each is independent, so a missing export
        /// only breaks the wrapper that needs it.
        /// </summary>
        private static CreateMediaMultiplexerDelegate createMediaMultiplexer;
        private static InitMMFormatDelegate initMMFormat;
        private static InitMMAudioStreamDelegate initMMAudioStream;
        private static InitMMVideoStreamDelegate initMMVideoStream;
        private static OpenFileForMMDelegate openFileForMM;
        private static OpenVirtualOutForMMDelegate openVirtualOutForMM;
        private static MMWriteEncodedVideoDelegate mMWriteEncodedVideo;
        private static MMWriteEncodedAudioDelegate mMWriteEncodedAudio;
        private static ReleaseMediaMultiplexerDelegate releaseMediaMultiplexer;
        private static CloseMMAndWriteTrailerDelegate closeMMAndWriteTrailer;
        private static SetLogLevelDelegate setLogLevel;
        private static SetManagedLoggerDelegate setManagedLogger;
        /// <summary>
        /// Encoder delegates; their wrappers resolve FFMPEG-prefixed export names rather than names
        /// matching the field.
        /// </summary>
        private static NativeAudioEncodeDelegate nativeAudioEncode;
        private static ReleaseNativeAudioEncoderDelegate releaseNativeAudioEncoder;
        private static InitNativeAudioEncoderDelegate initNativeAudioEncoder;
        private static CreateNativeAudioEncoderDelegate createNativeAudioEncoder;
        private static NativeVideoEncodeDelegate nativeVideoEncode;
        private static ReleaseNativeVideoEncoderDelegate releaseNativeVideoEncoder;
        private static InitNativeVideoEncoderDelegate initNativeVideoEncoder;
        private static CreateNativeVideoEncoderDelegate createNativeVideoEncoder;
        private static CreateNativeVideoDecoderDelegate createNativeVideoDecoder;
        private static InitNativeVideoDecoderDelegate initNativeVideoDecoder;
        private static ReleaseNativeVideoDecoderDelegate releaseNativeVideoDecoder;
        private static NativeVideoDecodeDelegate nativeVideoDecode;
        private static CreateNativeAudioDecoderDelegate createNativeAudioDecoder;
        private static InitNativeAudioDecoderDelegate initNativeAudioDecoder;
        private static NativeAudioDecodeDelegate nativeAudioDecode;
        private static ReleaseNativeAudioDecoderDelegate releaseNativeAudioDecoder;
        /// <summary>
        /// From here down, the wrappers that fill these fields have no exception handling of their
        /// own.
        /// </summary>
        private static DeviceInitializeDelegate deviceInitialize;
        private static UninitDeviceDelegate uninitDevice;
        private static CloseDeviceDelegate closeDevice;
        private static CaptureStopDelegate captureStop;
        private static DisposeDeviceDelegate disposeDevice;
        private static CollectCapabilitiesDelegate collectCapabilities;
        private static GetCapabilityDelegate getCapability;
        private static DisposeCapabilityVectorDelegate disposeCapabilityVector;
        private static DeviceInitializeWithResolutionDelegate deviceInitializeWithResolution;
        private static InitResolutionDelegate initResolution;
        private static DeviceInfoDelegate deviceInfo;
        private static StartCameraDelegate startCamera;
        private static GetFrameDelegate getFrame;
        private static StopCameraDelegate stopCamera;
        private static InitConverterBufferDelegate initConverterBuffer;
        private static ConvertRGBtoJPEGDelegate convertRGBtoJPEG;
        private static FreeConverterBufferDelegate freeConverterBuffer;
        private static CreateMPEG4MultiplexerDelegate createMPEG4Multiplexer;
        private static InitMPEG4MultiplexerDelegate initMPEG4Multiplexer;
        private static WriteVideoDataDelegate writeVideoData;
        private static ReleaseMPEG4MultiplexerDelegate releaseMPEG4Multiplexer;
        /// <summary>
        /// Filled by InitAudioApi from the export named Initialize.
        /// </summary>
        private static InitAudioApiDelegate inituAdioApi;
        private static TerminateAudioApiDelegate terminateAudioApi;
        private static CreateMicrophoneDelegate createMicrophone;
        private static GetDefaultMicrophoneDelegate getDefaultMicrophone;
        private static StartMicrophoneDelegate startMicrophone;
        private static StopMicrophoneDelegate stopMicrophone;
        private static DestroyMicrophoneDelegate destroyMicrophone;
        private static CreateSpeakerDelegate createSpeaker;
        private static GetDefaultSpeakerDelegate getDefaultSpeaker;
        private static StartSpeakerDelegate startSpeaker;
        private static StopSpeakerDelegate stopSpeaker;
        private static WriteSpeakerDelegate writeSpeaker;
        private static DestroySpeakerDelegate destroySpeaker;
        /// <summary>
        /// Delegates for the uint-based resampler exports, separate from the NativeResampler
        /// delegates above.
        /// </summary>
        private static ResamplerCreateDelegate resamplerCreate;
        private static ResamplerProcessDelegate resamplerProcess;
        private static ResamplerDestroyDelegate resamplerDestroy;
        private static GetMicrophoneDeviceDelegate getMicrophoneDevice;
        private static GetDeviceCountDelegate getDeviceCount;

        /// <summary>
        /// Runs once, before the first access to any static member, so touching any wrapper loads
        /// the library first. If Init throws here, the runtime wraps the exception in
        /// TypeInitializationException and rethrows that on every later access, so the class stays
        /// unusable for the rest of the process.
        /// </summary>
        static LinuxNativeApi()
        {
            Init();
        }

        /// <summary>
        /// Loads the shared library at most once; after a success every later call returns at the
        /// first check. The handle is tested outside the lock as a cheap fast path and again inside
        /// it, so two threads passing the first test together do not both call dlopen. A path is
        /// only found under Mono on Linux; any other OS, runtime or CPU leaves dllPath null and
        /// ends in a VoIPException.
        /// </summary>
        public static void Init()
        {
            // Fast path: a non-zero handle means an earlier call already loaded the library.
            if (hModule != IntPtr.Zero)
            {
                return;
            }
            
            lock (sync)
            {
                // Re-check under the lock, because another thread may have finished loading while
                // this one waited for it.
                if (hModule != IntPtr.Zero)
                {
                    return;
                }

                if (CommonOS.Os == OsType.Linux)
                {
                    // Only the Mono runtime is handled; on other runtimes dllPath stays null and
                    // the check below throws.
                    if (CommonOS.IsRunningOnMono() == true)
                    {
                        // Each CPU case calls the matching Unpack method before reading that
                        // platform's resource path. dllPath is set only in these three cases.
                        switch (CommonOS.CPU)
                        {
                            case CPUPlatform.X86:
                                ResourceManager.UnpackX86Resources();
                                dllPath = ResourceManager.GetX86ResourcePath();
                                Console.WriteLine("Loading native api for x86");
                                break;
                            case CPUPlatform.X64:
                                ResourceManager.UnpackX64Resources();
                                dllPath = ResourceManager.GetX64ResourcePath();
                                Console.WriteLine("Loading native api for X64");
                                break;
                            case CPUPlatform.Arm:
                                Console.WriteLine("Loading native api for Arm");
                                ResourceManager.UnpackArmResources();
                                dllPath = ResourceManager.GetArmResourcePath();
                                Console.WriteLine("Loading native api for Arm");
                                break;
                            // Any other CPU value leaves dllPath null, which leads to the
                            // exception below.
                            default:
                                break;
                        }
                    }
                }

                // Catches every route that set no path: not Linux, not Mono, or an unhandled CPU.
                // StatusCode.FAILED is cast to int for the exception code.
                if (String.IsNullOrEmpty(dllPath))
                {
                    throw new VoIPException((int)Ozeki.StatusCode.FAILED, "Can't determine the shared library path!",
                                            null);
                }

                // Appends the fixed library name to the chosen folder, so a folder F gives
                // F/LinuxNativeLib.so as the file passed to dlopen.
                string fullDllPath = Path.Combine(dllPath, dllName);
                // The handle is written to hModule at once, zero or not; only a non-zero value
                // makes the early checks above return on later calls.
                hModule = dlopen(fullDllPath, 1);

                // dlopen reports failure with a null handle. hModule then stays zero, and the
                // message includes the full path that was tried.
                if (hModule == IntPtr.Zero)
                {
                    throw new VoIPException((int)Ozeki.StatusCode.FAILED, "Can't load " + fullDllPath, null);
                }
            }
        }

        /// <summary>
        /// Imported directly from libdl.so through DllImport, since dlopen and dlsym are what load
        /// the library and locate every other export.
        /// </summary>
        [DllImport("libdl.so", EntryPoint = "dlopen", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr dlopen(string filename, int flags);

        /// <summary>
        /// Returns the address of a named export in the library behind handle, or zero when it is
        /// absent; GetDelegate tests for that zero.
        /// </summary>
        [DllImport("libdl.so", EntryPoint = "dlsym", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr dlsym(IntPtr handle, string funcName);

        /// <summary>
        /// Returns the native resampler handle, or IntPtr.Zero when a NullReferenceException is
        /// raised. The catch covers only that type, so a VoIPException from GetDelegate for a
        /// missing export still reaches the caller.
        /// </summary>
        internal static IntPtr CreateNativeResampler()
        {
            try
            {
                // The export is looked up on the first call only, and the cached delegate serves
                // every later call.
                if (createNativeResampler == null)
                {
                    createNativeResampler = GetDelegate<CreateNativeResamplerDelegate>("CreateNativeResampler");
                }
                return createNativeResampler();
            }
            catch (NullReferenceException)
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Forwards source and target sample rates and channel counts unchanged. Nothing is
        /// range-checked here, so a zero rate, for example, goes to native code, and the caller
        /// learns the outcome only from the StatusCode.
        /// </summary>
        internal static StatusCode InitNativeResampler(IntPtr instance, int src_sample_rate, int src_channels,
                                                       int dst_sampler_rate, int dst_channels)
        {
            try
            {
                if (initNativeResampler == null)
                {
                    initNativeResampler = GetDelegate<InitNativeResamplerDelegate>("InitNativeResampler");
                }
                return initNativeResampler(instance, src_sample_rate, src_channels, dst_sampler_rate, dst_channels);
            }
            catch (NullReferenceException)
            {
                return StatusCode.FAILED;
            }
        }

        /// <summary>
        /// input_data_size tells native code how many bytes of input_data to read; it is not
        /// compared with the array length here. The byte array is pinned only for the duration of
        /// the call. The result comes back as a native pointer and a byte length; this wrapper
        /// neither copies nor frees it.
        /// </summary>
        internal static StatusCode NativeResample(IntPtr instance, byte[] input_data, int input_data_size,
                                                  out IntPtr output_data, out int output_data_length)
        {
            try
            {
                if (nativeResample == null)
                {
                    nativeResample = GetDelegate<NativeResampleDelegate>("NativeResample");
                }
                return nativeResample(instance, input_data, input_data_size, out output_data, out output_data_length);
            }
            catch (NullReferenceException)
            {
                // Out parameters must be assigned on every path, so the failure branch hands back
                // a null pointer and zero length for the caller to test.
                output_data = IntPtr.Zero;
                output_data_length = 0;
                return StatusCode.FAILED;
            }
        }

        /// <summary>
        /// Frees the native resampler behind instance. A caught NullReferenceException is
        /// swallowed, so the caller gets no sign that the release did not run.
        /// </summary>
        internal static void ReleaseNativeResampler(IntPtr instance)
        {
            try
            {
                if (releaseNativeResampler == null)
                {
                    releaseNativeResampler = GetDelegate<ReleaseNativeResamplerDelegate>("ReleaseNativeResampler");
                }
                releaseNativeResampler(instance);

            }
            catch (NullReferenceException)
            {
            }
        }



        /// <summary>
        /// Returns a new native multiplexer handle, or IntPtr.Zero on the caught exception. None of
        /// the multiplexer wrappers below checks for a zero handle before forwarding it to native
        /// code.
        /// </summary>
        internal static IntPtr CreateMediaMultiplexer()
        {
            try
            {
                if (createMediaMultiplexer == null)
                {
                    createMediaMultiplexer = GetDelegate<CreateMediaMultiplexerDelegate>("CreateMediaMultiplexer");
                }
                return createMediaMultiplexer();
            }
            catch (NullReferenceException)
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// The multiplexer wrappers report a caught NullReferenceException as
        /// NativeExceptionOccured, whereas the resampler group uses FAILED. formatStr is marshalled
        /// as a string for the native call.
        /// </summary>
        internal static StatusCode InitMMFormat(IntPtr instance, String formatStr)
        {
            try
            {
                if (initMMFormat == null)
                {
                    initMMFormat = GetDelegate<InitMMFormatDelegate>("InitMMFormat");
                }
                return initMMFormat(instance, formatStr);
            }
            catch (NullReferenceException)
            {
                return StatusCode.NativeExceptionOccured;
            }
        }

        /// <summary>
        /// codec is passed as the underlying integer of OzNativeCodec, so the enum's numbering has
        /// to agree with the values the native side expects.
        /// </summary>
        internal static StatusCode InitMMAudioStream(IntPtr instance, int sample_rate, int channels, int bitrate, OzNativeCodec codec)
        {
            try
            {
                if (initMMAudioStream == null)
                {
                    initMMAudioStream = GetDelegate<InitMMAudioStreamDelegate>("InitMMAudioStream");
                }
                return initMMAudioStream(instance, sample_rate, channels, bitrate, codec);
            }
            catch (NullReferenceException)
            {
                return StatusCode.NativeExceptionOccured;
            }
        }

        /// <summary>
        /// framerate is a double here, so a rate such as 29.97 passes through unrounded, unlike the
        /// int framerate taken by InitNativeVideoEncoder.
        /// </summary>
        internal static StatusCode InitMMVideoStream(IntPtr instance, int width, int height, double framerate, int bitrate, OzNativeCodec codec)
        {
            try
            {
                if (initMMVideoStream == null)
                {
                    initMMVideoStream = GetDelegate<InitMMVideoStreamDelegate>("InitMMVideoStream");
                }
                return initMMVideoStream(instance, width, height, framerate, bitrate, codec);
            }
            catch (NullReferenceException)
            {
                return StatusCode.NativeExceptionOccured;
            }
        }

        /// <summary>
        /// Passes the output file name to native code as a string; whether the path is usable is
        /// decided natively and reported in the StatusCode.
        /// </summary>
        internal static StatusCode OpenFileForMM(IntPtr instance, String file)
        {
            try
            {
                if (openFileForMM == null)
                {
                    openFileForMM = GetDelegate<OpenFileForMMDelegate>("OpenFileForMM");
                }
                return openFileForMM(instance, file);
            }
            catch (NullReferenceException)
            {
                return StatusCode.NativeExceptionOccured;
            }
        }

        /// <summary>
        /// Hands a managed write callback to native code. The function pointer built from it stays
        /// valid only while the delegate object is reachable, and this wrapper keeps no reference.
        /// The caller must therefore hold the delegate for as long as the multiplexer may call it.
        /// </summary>
        internal static StatusCode OpenVirtualOutForMM(IntPtr instance, CommonNativeDelegates.FFMPEGWriteDelegate write_delegate)
        {
            try
            {
                if (openVirtualOutForMM == null)
                {
                    openVirtualOutForMM = GetDelegate<OpenVirtualOutForMMDelegate>("OpenVirtualOutForMM");
                }
                return openVirtualOutForMM(instance, write_delegate);
            }
            catch (NullReferenceException)
            {
                return StatusCode.NativeExceptionOccured;
            }
        }

        /// <summary>
        /// length is the number of bytes of data to write, not checked against the array. timestamp
        /// is a signed 64-bit value passed as given.
        /// </summary>
        internal static StatusCode MMWriteEncodedVideo(IntPtr instance, byte[] data, int length, long timestamp)
        {
            try
            {
                if (mMWriteEncodedVideo == null)
                {
                    mMWriteEncodedVideo = GetDelegate<MMWriteEncodedVideoDelegate>("MMWriteEncodedVideo");
                }
                return mMWriteEncodedVideo(instance, data, length, timestamp);
            }
            catch (NullReferenceException)
            {
                return StatusCode.NativeExceptionOccured;
            }
        }

        /// <summary>
        /// Same shape as MMWriteEncodedVideo but with its own export and cache field, so a missing
        /// audio export does not affect video writes.
        /// </summary>
        internal static StatusCode MMWriteEncodedAudio(IntPtr instance, byte[] data, int length, long timestamp)
        {
            try
            {
                if (mMWriteEncodedAudio == null)
                {
                    mMWriteEncodedAudio = GetDelegate<MMWriteEncodedAudioDelegate>("MMWriteEncodedAudio");
                }
                return mMWriteEncodedAudio(instance, data, length, timestamp);
            }
            catch (NullReferenceException)
            {
                return StatusCode.NativeExceptionOccured;
            }
        }

        /// <summary>
        /// Releases the native multiplexer. A caught NullReferenceException is swallowed without
        /// any return value to report it.
        /// </summary>
        internal static void ReleaseMediaMultiplexer(IntPtr instance)
        {
            try
            {
                if (releaseMediaMultiplexer == null)
                {
                    releaseMediaMultiplexer = GetDelegate<ReleaseMediaMultiplexerDelegate>("ReleaseMediaMultiplexer");
                }
                releaseMediaMultiplexer(instance);
            }
            catch (NullReferenceException)
            {
            }
        }

        /// <summary>
        /// Unlike the other multiplexer wrappers, this one reports a caught NullReferenceException
        /// as NULL_PTR.
        /// </summary>
        internal static StatusCode CloseMMAndWriteTrailer(IntPtr instance)
        {
            try
            {
                if (closeMMAndWriteTrailer == null)
                {
                    closeMMAndWriteTrailer = GetDelegate<CloseMMAndWriteTrailerDelegate>("CloseMMAndWriteTrailer");
                }
                return closeMMAndWriteTrailer(instance);
            }
            catch (NullReferenceException)
            {
                return StatusCode.NULL_PTR;
            }
        }


        /// <summary>
        /// The level is passed as the underlying integer of OzNativeLogLevel, and a caught
        /// NullReferenceException is swallowed.
        /// </summary>
        internal static void SetLogLevel(OzNativeLogLevel level)
        {
            try
            {
                if (setLogLevel == null)
                {
                    setLogLevel = GetDelegate<SetLogLevelDelegate>("SetLogLevel");
                }
                setLogLevel(level);
            }
            catch (NullReferenceException)
            {
            }
        }

        /// <summary>
        /// Registers a managed logging callback with the native library. As with any delegate
        /// marshalled to native code, the caller must keep it referenced while native code may
        /// still call it, because this wrapper stores nothing.
        /// </summary>
        internal static void SetManagedLogger(CommonNativeDelegates.ManagedLoggerDelegate logger)
        {
            try
            {
                if (setManagedLogger == null)
                {
                    setManagedLogger = GetDelegate<SetManagedLoggerDelegate>("SetManagedLogger");
                }
                setManagedLogger(logger);
            }
            catch (NullReferenceException)
            {
            }
        }

        /// <summary>
        /// The export is named FFMPEGAudioEncode rather than the wrapper's name; every encoder and
        /// decoder wrapper maps to an FFMPEG-prefixed export in the same way. Renaming the native
        /// function therefore means changing the string here. On success, output points to native
        /// memory holding output_length bytes, and timestamp comes from the native call.
        /// </summary>
        public static StatusCode NativeAudioEncode(IntPtr instance, byte[] input_samples, int input_data_size,
                                                   out IntPtr output, out int output_length, out Int64 timestamp)
        {
            try
            {
                if (nativeAudioEncode == null)
                {
                    nativeAudioEncode = GetDelegate<NativeAudioEncodeDelegate>("FFMPEGAudioEncode");
                }

                return nativeAudioEncode(instance, input_samples, input_data_size, out output, out output_length, out timestamp);
            }
            catch (NullReferenceException)
            {
                // Failure values for the out parameters: null pointer, zero length and a zero
                // timestamp, returned with NULL_PTR.
                output = IntPtr.Zero;
                output_length = 0;
                timestamp = 0;
                return StatusCode.NULL_PTR;
            }
        }

        /// <summary>
        /// Resolves ReleaseFFMPEGAudioEncoder. Any NullReferenceException is swallowed, so a failed
        /// release is silent.
        /// </summary>
        public static void ReleaseNativeAudioEncoder(IntPtr instance)
        {
            try
            {
                if (releaseNativeAudioEncoder == null)
                {
                    releaseNativeAudioEncoder = GetDelegate<ReleaseNativeAudioEncoderDelegate>("ReleaseFFMPEGAudioEncoder");
                }
                releaseNativeAudioEncoder(instance);
            }
            catch (NullReferenceException)
            {
            }
        }

        /// <summary>
        /// Arguments go in the order bitrate, source channels, target channels, source rate, target
        /// rate, unlike InitNativeResampler's rate-then-channels order. Arguments are positional,
        /// so this order must match the native export exactly.
        /// </summary>
        public static StatusCode InitNativeAudioEncoder(IntPtr instance,
                                                        int dst_bitrate, int src_channels, int dst_channels,
                                                        int src_sample_rate, int dst_sample_rate)
        {
            try
            {
                if (initNativeAudioEncoder == null)
                {
                    initNativeAudioEncoder = GetDelegate<InitNativeAudioEncoderDelegate>("InitFFMPEGAudioEncoder");
                }
                return initNativeAudioEncoder(instance, dst_bitrate, src_channels, dst_channels, src_sample_rate, dst_sample_rate);
            }
            catch (NullReferenceException)
            {
                return StatusCode.NULL_PTR;
            }
        }

        /// <summary>
        /// Internal, while the rest of the audio encoder wrappers are public. Returns IntPtr.Zero
        /// on the caught exception, and that zero is not checked by the encode or init wrappers.
        /// </summary>
        internal static IntPtr CreateNativeAudioEncoder(OzNativeCodec codecID)
        {
            try
            {
                if (createNativeAudioEncoder == null)
                {
                    createNativeAudioEncoder = GetDelegate<CreateNativeAudioEncoderDelegate>("CreateFFMPEGAudioEncoder");
                }

                return createNativeAudioEncoder(codecID);
            }
            catch (NullReferenceException)
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Same contract as NativeAudioEncode, using the FFMPEGVideoEncode export: output points to
        /// output_length native bytes, and the catch zeroes all three out values.
        /// </summary>
        public static StatusCode NativeVideoEncode(IntPtr instance, byte[] input_samples, int input_data_size,
                                                   out IntPtr output, out int output_length, out Int64 timestamp)
        {
            try
            {
                if (nativeVideoEncode == null)
                {
                    nativeVideoEncode = GetDelegate<NativeVideoEncodeDelegate>("FFMPEGVideoEncode");
                }

                return nativeVideoEncode(instance, input_samples, input_data_size, out output, out output_length, out timestamp);
            }
            catch (NullReferenceException)
            {
                output = IntPtr.Zero;
                output_length = 0;
                timestamp = 0;
                return StatusCode.NULL_PTR;
            }
        }

        public static void ReleaseNativeVideoEncoder(IntPtr instance)
        {
            try
            {
                if (releaseNativeVideoEncoder == null)
                {
                    releaseNativeVideoEncoder = GetDelegate<ReleaseNativeVideoEncoderDelegate>("ReleaseFFMPEGVideoEncoder");
                }
                releaseNativeVideoEncoder(instance);
            }
            catch (NullReferenceException)
            {
            }
        }

        /// <summary>
        /// param is an opaque pointer forwarded untouched. framerate, profile and level are plain
        /// ints with no validation here.
        /// </summary>
        public static StatusCode InitNativeVideoEncoder(IntPtr instance, int width, int heigth, int framerate, int bitrate, int profile, int level, IntPtr param)
        {
            try
            {
                if (initNativeVideoEncoder == null)
                {
                    initNativeVideoEncoder = GetDelegate<InitNativeVideoEncoderDelegate>("InitFFMPEGVideoEncoder");
                }
                return initNativeVideoEncoder(instance, width, heigth, framerate, bitrate, profile, level, param);
            }
            catch (NullReferenceException)
            {
                return StatusCode.NULL_PTR;
            }
        }

        /// <summary>
        /// Resolves CreateFFMPEGVideoEncoder and returns IntPtr.Zero on the caught exception.
        /// </summary>
        internal static IntPtr CreateNativeVideoEncoder(OzNativeCodec codecID)
        {
            try
            {
                if (createNativeVideoEncoder == null)
                {
                    createNativeVideoEncoder = GetDelegate<CreateNativeVideoEncoderDelegate>("CreateFFMPEGVideoEncoder");
                }

                return createNativeVideoEncoder(codecID);
            }
            catch (NullReferenceException)
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Resolves CreateFFMPEGVideoDecoder and returns IntPtr.Zero on the caught exception.
        /// </summary>
        internal static IntPtr CreateNativeVideoDecoder(OzNativeCodec codecID)
        {
            try
            {
                if (createNativeVideoDecoder == null)
                {
                    createNativeVideoDecoder = GetDelegate<CreateNativeVideoDecoderDelegate>("CreateFFMPEGVideoDecoder");
                }

                return createNativeVideoDecoder(codecID);
            }
            catch (NullReferenceException)
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// width, height and framerate are ref, so the caller's values go in and whatever native
        /// code writes comes back. On the caught-exception path they keep the values the caller
        /// passed.
        /// </summary>
        public static StatusCode InitNativeVideoDecoder(IntPtr instance, byte[] initData, int initDataLength,
                                                        ref int width, ref int height, ref int framerate)
        {
            try
            {
                if (initNativeVideoDecoder == null)
                {
                    initNativeVideoDecoder = GetDelegate<InitNativeVideoDecoderDelegate>("InitFFMPEGVideoDecoder");
                }

                return initNativeVideoDecoder(instance, initData, initDataLength, ref width, ref height, ref framerate);
            }
            catch (NullReferenceException)
            {
                return StatusCode.NULL_PTR;
            }
        }

        public static void ReleaseNativeVideoDecoder(IntPtr instance)
        {
            try
            {
                if (releaseNativeVideoDecoder == null)
                {
                    releaseNativeVideoDecoder = GetDelegate<ReleaseNativeVideoDecoderDelegate>("ReleaseFFMPEGVideoDecoder");
                }
                releaseNativeVideoDecoder(instance);
            }
            catch (NullReferenceException)
            {
            }
        }

        /// <summary>
        /// Mixes out and ref: output, output_length and timestamp are set on every path. width and
        /// height keep the caller's values if the call ends in the caught exception, so 640 and 480
        /// passed in come back as 640 and 480.
        /// </summary>
        public static StatusCode NativeVideoDecode(IntPtr instance, byte[] in_data, int in_data_size,
                                                   out IntPtr output, out int output_length,
                                                   ref int width, ref int height, out Int64 timestamp)
        {
            try
            {
                if (nativeVideoDecode == null)
                {
                    nativeVideoDecode = GetDelegate<NativeVideoDecodeDelegate>("FFMPEGVideoDecode");
                }

                return nativeVideoDecode(instance, in_data, in_data_size, out output, out output_length,
                                         ref width, ref height, out timestamp);
            }
            catch (NullReferenceException)
            {
                output = IntPtr.Zero;
                output_length = 0;
                timestamp = 0;
                return StatusCode.NULL_PTR;
            }
        }

        /// <summary>
        /// Resolves CreateFFMPEGAudioDecoder and returns IntPtr.Zero on the caught exception.
        /// </summary>
        internal static IntPtr CreateNativeAudioDecoder(OzNativeCodec codecID)
        {
            try
            {
                if (createNativeAudioDecoder == null)
                {
                    createNativeAudioDecoder = GetDelegate<CreateNativeAudioDecoderDelegate>("CreateFFMPEGAudioDecoder");
                }

                return createNativeAudioDecoder(codecID);
            }
            catch (NullReferenceException)
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// samplerate, channels and bitrate are ref like the video decoder's size fields, and are
        /// left as passed on the caught-exception path. initData is read for initDataLength bytes.
        /// </summary>
        public static StatusCode InitNativeAudioDecoder(IntPtr instance, byte[] initData, int initDataLength,
                                                        ref int samplerate, ref int channels, ref int bitrate)
        {
            try
            {
                if (initNativeAudioDecoder == null)
                {
                    initNativeAudioDecoder = GetDelegate<InitNativeAudioDecoderDelegate>("InitFFMPEGAudioDecoder");
                }

                return initNativeAudioDecoder(instance, initData, initDataLength, ref samplerate, ref channels, ref bitrate);
            }
            catch (NullReferenceException)
            {
                return StatusCode.NULL_PTR;
            }
        }

        /// <summary>
        /// Decoded output is a native pointer and byte length; on the caught exception the pointer,
        /// length and timestamp are all zeroed and NULL_PTR is returned.
        /// </summary>
        public static StatusCode NativeAudioDecode(IntPtr instance, byte[] in_data, int in_data_size,
                                                   out IntPtr output, out int output_length, out Int64 timestamp)
        {
            try
            {
                if (nativeAudioDecode == null)
                {
                    nativeAudioDecode = GetDelegate<NativeAudioDecodeDelegate>("FFMPEGAudioDecode");
                }

                return nativeAudioDecode(instance, in_data, in_data_size, out output, out output_length, out timestamp);
            }
            catch (NullReferenceException)
            {
                output = IntPtr.Zero;
                output_length = 0;
                timestamp = 0;
                return StatusCode.NULL_PTR;
            }
        }

        /// <summary>
        /// Resolves ReleaseFFMPEGAudioDecoder and swallows a NullReferenceException, like the other
        /// release wrappers.
        /// </summary>
        public static void ReleaseNativeAudioDecoder(IntPtr instance)
        {
            try
            {
                if (releaseNativeAudioDecoder == null)
                {
                    releaseNativeAudioDecoder = GetDelegate<ReleaseNativeAudioDecoderDelegate>("ReleaseFFMPEGAudioDecoder");
                }
                releaseNativeAudioDecoder(instance);
            }
            catch (NullReferenceException)
            {
            }
        }

        /// <summary>
        /// From here on the wrappers have no try/catch, so a missing export raises VoIPException
        /// and any other exception propagates too. The native int result is returned unchanged, and
        /// width and height come back typed as IntPtr.
        /// </summary>
        public static int DeviceInitialize(out IntPtr instance, string name, out IntPtr width, out IntPtr height)
        {
            if (deviceInitialize == null)
            {
                deviceInitialize = GetDelegate<DeviceInitializeDelegate>("DeviceInitialize");
            }
            return deviceInitialize(out instance, name, out width, out height);
        }

        /// <summary>
        /// Forwards the handle it is given and returns the native int unchanged.
        /// </summary>
        public static int UninitDevice(IntPtr instance)
        {
            if (uninitDevice == null)
            {
                uninitDevice = GetDelegate<UninitDeviceDelegate>("UninitDevice");
            }
            return uninitDevice(instance);
        }

        /// <summary>
        /// Forwards the handle it is given and returns the native int unchanged.
        /// </summary>
        public static int CloseDevice(IntPtr instance)
        {
            if (closeDevice == null)
            {
                closeDevice = GetDelegate<CloseDeviceDelegate>("CloseDevice");
            }
            return closeDevice(instance);
        }

        /// <summary>
        /// Forwards the handle it is given and returns the native int unchanged.
        /// </summary>
        public static int CaptureStop(IntPtr instance)
        {
            if (captureStop == null)
            {
                captureStop = GetDelegate<CaptureStopDelegate>("CaptureStop");
            }
            return captureStop(instance);
        }

        /// <summary>
        /// Forwards the handle it is given and returns the native int unchanged.
        /// </summary>
        public static int DisposeDevice(IntPtr instance)
        {
            if (disposeDevice == null)
            {
                disposeDevice = GetDelegate<DisposeDeviceDelegate>("DisposeDevice");
            }
            return disposeDevice(instance);
        }

        /// <summary>
        /// capnum is ref, so a value goes in and the native side may write a count back.
        /// capabilityList is an opaque native pointer that this class never reads.
        /// </summary>
        public static int CollectCapabilities(string deviceName, out IntPtr capabilityList, ref Int32 capnum)
        {
            if (collectCapabilities == null)
            {
                collectCapabilities = GetDelegate<CollectCapabilitiesDelegate>("CollectCapabilities");
            }
            return collectCapabilities(deviceName, out capabilityList, ref capnum);
        }

        /// <summary>
        /// Returns a capability struct by value, marshalled according to that type's layout. index
        /// is not range-checked here.
        /// </summary>
        public static capability GetCapability(IntPtr instance, int index)
        {
            if (getCapability == null)
            {
                getCapability = GetDelegate<GetCapabilityDelegate>("GetCapability");
            }
            return getCapability(instance, index);
        }

        /// <summary>
        /// The only device wrapper with no return value, so nothing signals success or failure
        /// apart from an exception.
        /// </summary>
        public static void DisposeCapabilityVector(IntPtr instance)
        {
            if (disposeCapabilityVector == null)
            {
                disposeCapabilityVector = GetDelegate<DisposeCapabilityVectorDelegate>("DisposeCapabilityVector");
            }
            disposeCapabilityVector(instance);
        }

        /// <summary>
        /// w and h are the requested size, marshalled explicitly as 4-byte integers. width and
        /// height are separate out values, returned apart from the request.
        /// </summary>
        public static int DeviceInitializeWithResolution(out IntPtr instance, string name, [MarshalAs(UnmanagedType.I4)] Int32 w, [MarshalAs(UnmanagedType.I4)] Int32 h, out IntPtr width, out IntPtr height)
        {
            if (deviceInitializeWithResolution == null)
            {
                deviceInitializeWithResolution = GetDelegate<DeviceInitializeWithResolutionDelegate>("DeviceInitializeWithResolution");
            }            
            return deviceInitializeWithResolution(out instance, name, w, h, out width, out height);
        }

        /// <summary>
        /// Same size pattern as DeviceInitializeWithResolution, but applied to an existing handle
        /// instead of creating one.
        /// </summary>
        public static int InitResolution(IntPtr instance, [MarshalAs(UnmanagedType.I4)] Int32 w, [MarshalAs(UnmanagedType.I4)] Int32 h, out IntPtr width, out IntPtr height)
        {
            if (initResolution == null)
            {
                initResolution = GetDelegate<InitResolutionDelegate>("InitResolution");
            }
            return initResolution(instance, w, h, out width, out height);
        }

        /// <summary>
        /// Queries a device by name with no handle. The results come back as IntPtr out values.
        /// </summary>
        public static int DeviceInfo(string name, out IntPtr width, out IntPtr height)
        {
            if (deviceInfo == null)
            {
                deviceInfo = GetDelegate<DeviceInfoDelegate>("DeviceInfo");
            }
            return deviceInfo(name, out width, out height);
        }

        /// <summary>
        /// Forwards the handle and returns the native int unchanged.
        /// </summary>
        public static int StartCamera(IntPtr instance)
        {
            if (startCamera == null)
            {
                startCamera = GetDelegate<StartCameraDelegate>("StartCamera");
            }
            return startCamera(instance);
        }

        /// <summary>
        /// stream is a native pointer to the frame; this wrapper does not copy it.
        /// </summary>
        public static int GetFrame(IntPtr instance, out IntPtr stream)
        {
            if (getFrame == null)
            {
                getFrame = GetDelegate<GetFrameDelegate>("GetFrame");
            }
            return getFrame(instance, out stream);
        }

        /// <summary>
        /// Forwards the handle and returns the native int unchanged.
        /// </summary>
        public static int StopCamera(IntPtr instance)
        {
            if (stopCamera == null)
            {
                stopCamera = GetDelegate<StopCameraDelegate>("StopCamera");
            }
            return stopCamera(instance);
        }

        /// <summary>
        /// buffer is returned as a native pointer, sized by the native side from width and height.
        /// </summary>
        public static int InitConverterBuffer(out IntPtr buffer, int width, int height)
        {
            if (initConverterBuffer == null)
            {
                initConverterBuffer = GetDelegate<InitConverterBufferDelegate>("InitConverterBuffer");
            }
            return initConverterBuffer(out buffer, width, height);
        }

        /// <summary>
        /// JPEG_QUALITY is forwarded without clamping. The JPEG data pointer and its length both
        /// come back as IntPtr.
        /// </summary>
        public static int ConvertRGBtoJPEG(IntPtr stream, int width, int height, out IntPtr buffer, out IntPtr length, int JPEG_QUALITY)
        {
            if (convertRGBtoJPEG == null)
            {
                convertRGBtoJPEG = GetDelegate<ConvertRGBtoJPEGDelegate>("ConvertRGBtoJPEG");
            }
                            
            return convertRGBtoJPEG(stream, width, height, out buffer, out length, JPEG_QUALITY);
        }

        /// <summary>
        /// Hands the buffer pointer back to native code and returns the native int.
        /// </summary>
        public static int FreeConverterBuffer(IntPtr buffer)
        {
            if (freeConverterBuffer == null)
            {
                freeConverterBuffer = GetDelegate<FreeConverterBufferDelegate>("FreeConverterBuffer");
            }            
            return freeConverterBuffer(buffer);
        }

        /// <summary>
        /// Unlike CreateMediaMultiplexer, there is no catch here, so a failed lookup throws instead
        /// of returning IntPtr.Zero.
        /// </summary>
        public static IntPtr CreateMPEG4Multiplexer()
        {
            if (createMPEG4Multiplexer == null)
            {
                createMPEG4Multiplexer = GetDelegate<CreateMPEG4MultiplexerDelegate>("CreateMPEG4Multiplexer");
            }
            return createMPEG4Multiplexer();
        }

        /// <summary>
        /// Takes the file name, frame size, double framerate and bitrate in one call, returning the
        /// native int.
        /// </summary>
        public static int InitMPEG4Multiplexer(IntPtr instance, String filename, int width, int height, double framerate, int bitrate)
        {
            if (initMPEG4Multiplexer == null)
            {
                initMPEG4Multiplexer = GetDelegate<InitMPEG4MultiplexerDelegate>("InitMPEG4Multiplexer");
            }
            return initMPEG4Multiplexer(instance, filename, width, height, framerate, bitrate);
        }

        /// <summary>
        /// timestamp is unsigned 64-bit, unlike the signed long used by MMWriteEncodedVideo.
        /// </summary>
        public static int WriteVideoData(IntPtr muxer_instance, byte[] data, int length, UInt64 timestamp)
        {
            if (writeVideoData == null)
            {
                writeVideoData = GetDelegate<WriteVideoDataDelegate>("WriteVideoData");
            }
            return writeVideoData(muxer_instance, data, length, timestamp);
        }

        /// <summary>
        /// Returns nothing, so only an exception reports a failure here.
        /// </summary>
        public static void ReleaseMPEG4Multiplexer(IntPtr instance)
        {
            if (releaseMPEG4Multiplexer == null)
            {
                releaseMPEG4Multiplexer = GetDelegate<ReleaseMPEG4MultiplexerDelegate>("ReleaseMPEG4Multiplexer");
            }
            releaseMPEG4Multiplexer(instance);
        }

        /// <summary>
        /// Resolves the export named Initialize, not InitAudioApi, and caches it in the
        /// inituAdioApi field.
        /// </summary>
        public static int InitAudioApi()
        {
            if (inituAdioApi == null)
            {
                inituAdioApi = GetDelegate<InitAudioApiDelegate>("Initialize");
            }
            return inituAdioApi();
        }

        /// <summary>
        /// Resolves the export named Terminate.
        /// </summary>
        public static int TerminateAudioApi()
        {
            if (terminateAudioApi == null)
            {
                terminateAudioApi = GetDelegate<TerminateAudioApiDelegate>("Terminate");
            }
            return terminateAudioApi();
        }

        /// <summary>
        /// callback is marshalled to a Cdecl function pointer, as declared on
        /// WaveInAvailableDelegate below. This class does not store it, so the caller must keep the
        /// delegate referenced for as long as the microphone exists.
        /// </summary>
        public static int CreateMicrophone(out IntPtr instance, WaveInAvailableDelegate callback, int sampleRate, int numChannels, int deviceId)
        {
            if (createMicrophone == null)
            {
                createMicrophone = GetDelegate<CreateMicrophoneDelegate>("CreateMicrophone");
            }
            return createMicrophone(out instance, callback, sampleRate, numChannels, deviceId);
        }

        /// <summary>
        /// name comes back as a raw pointer; turning it into a string is left to the caller.
        /// </summary>
        public static int GetDefaultMicrophone(out IntPtr name)
        {
            if (getDefaultMicrophone == null)
            {
                getDefaultMicrophone = GetDelegate<GetDefaultMicrophoneDelegate>("GetDefaultMicrophone");
            }
            return getDefaultMicrophone(out name);
        }

        /// <summary>
        /// Forwards the handle and returns the native int unchanged.
        /// </summary>
        public static int StartMicrophone(IntPtr instance)
        {
            if (startMicrophone == null)
            {
                startMicrophone = GetDelegate<StartMicrophoneDelegate>("StartMicrophone");
            }
            return startMicrophone(instance);
        }

        /// <summary>
        /// Forwards the handle and returns the native int unchanged.
        /// </summary>
        public static int StopMicrophone(IntPtr instance)
        {
            if (stopMicrophone == null)
            {
                stopMicrophone = GetDelegate<StopMicrophoneDelegate>("StopMicrophone");
            }
            return stopMicrophone(instance);
        }

        /// <summary>
        /// Forwards the handle and returns the native int unchanged.
        /// </summary>
        public static int DestroyMicrophone(IntPtr instance)
        {
            if (destroyMicrophone == null)
            {
                destroyMicrophone = GetDelegate<DestroyMicrophoneDelegate>("DestroyMicrophone");
            }
            return destroyMicrophone(instance);
        }

        /// <summary>
        /// Same parameters as CreateMicrophone without a callback; the handle comes back through
        /// instance.
        /// </summary>
        public static int CreateSpeaker(out IntPtr instance, int sampleRate, int numChannels, int deviceId)
        {
            if (createSpeaker == null)
            {
                createSpeaker = GetDelegate<CreateSpeakerDelegate>("CreateSpeaker");
            }
            return createSpeaker(out instance, sampleRate, numChannels, deviceId);
        }

        /// <summary>
        /// name comes back as a raw pointer, as in GetDefaultMicrophone.
        /// </summary>
        public static int GetDefaultSpeaker(out IntPtr name)
        {
            if (getDefaultSpeaker == null)
            {
                getDefaultSpeaker = GetDelegate<GetDefaultSpeakerDelegate>("GetDefaultSpeaker");
            }
            return getDefaultSpeaker(out name);
        }

        /// <summary>
        /// Forwards the handle and returns the native int unchanged.
        /// </summary>
        public static int StartSpeaker(IntPtr instance)
        {
            if (startSpeaker == null)
            {
                startSpeaker = GetDelegate<StartSpeakerDelegate>("StartSpeaker");
            }
            return startSpeaker(instance);
        }

        /// <summary>
        /// Forwards the handle and returns the native int unchanged.
        /// </summary>
        public static int StopSpeaker(IntPtr instance)
        {
            if (stopSpeaker == null)
            {
                stopSpeaker = GetDelegate<StopSpeakerDelegate>("StopSpeaker");
            }
            return stopSpeaker(instance);
        }

        /// <summary>
        /// data is already a native pointer, not a managed array, so the caller supplies memory
        /// that stays valid for the call. dataLength is forwarded unchecked.
        /// </summary>
        public static int WriteSpeaker(IntPtr instance, IntPtr data, int dataLength)
        {
            if (writeSpeaker == null)
            {
                writeSpeaker = GetDelegate<WriteSpeakerDelegate>("WriteSpeaker");
            }
            return writeSpeaker(instance, data, dataLength);
        }

        /// <summary>
        /// Forwards the handle and returns the native int unchanged.
        /// </summary>
        public static int DestroySpeaker(IntPtr instance)
        {
            if (destroySpeaker == null)
            {
                destroySpeaker = GetDelegate<DestroySpeakerDelegate>("DestroySpeaker");
            }
            return destroySpeaker(instance);
        }

        /// <summary>
        /// Takes unsigned sizes and rates plus a signed quality value. It returns an int status and
        /// passes the handle out through instance.
        /// </summary>
        public static int ResamplerCreate(out IntPtr instance, uint desiredBufferSize, uint numChannels, uint inputRate, uint outputRate, int quality)
        {
            if (resamplerCreate == null)
            {
                resamplerCreate = GetDelegate<ResamplerCreateDelegate>("ResamplerCreate");
            }
            return resamplerCreate(out instance, desiredBufferSize, numChannels, inputRate, outputRate, quality);
        }

        /// <summary>
        /// Processes one channel, chosen by channelID, of 16-bit samples. inLength and outLength
        /// are passed through, and the uint result is returned as is.
        /// </summary>
        public static uint ResamplerProcess(IntPtr instance, uint channelID, short[] input, uint inLength,
                                            out IntPtr output, uint outLength)
        {
            if (resamplerProcess == null)
            {
                resamplerProcess = GetDelegate<ResamplerProcessDelegate>("ResamplerProcess");
            }
            return resamplerProcess(instance, channelID, input, inLength, out output, outLength);
        }

        /// <summary>
        /// Returns nothing, so only an exception from lookup reports a failure.
        /// </summary>
        public static void ResamplerDestroy(IntPtr instance)
        {
            if (resamplerDestroy == null)
            {
                resamplerDestroy = GetDelegate<ResamplerDestroyDelegate>("ResamplerDestroy");
            }
            resamplerDestroy(instance);
        }

        /// <summary>
        /// Returns a raw pointer for the device index; the index is not range-checked here.
        /// </summary>
        public static IntPtr GetMicrophoneDevice(int deviceId)
        {
            if (getMicrophoneDevice == null)
            {
                getMicrophoneDevice = GetDelegate<GetMicrophoneDeviceDelegate>("GetMicrophoneDevice");
            }
            return getMicrophoneDevice(deviceId);
        }

        /// <summary>
        /// Returns the native count unchanged.
        /// </summary>
        public static int GetDeviceCount()
        {
            if (getDeviceCount == null)
            {
                getDeviceCount = GetDelegate<GetDeviceCountDelegate>("GetDeviceCount");
            }
            return getDeviceCount();
        }

        /// <summary>
        /// Turns an export name into a typed delegate. dlsym runs against hModule, which the static
        /// constructor has set before any wrapper can execute. A second lookup is tried before
        /// giving up; a zero result both times throws VoIPException with code 10007 and the
        /// function name.
        /// </summary>
        private static T GetDelegate<T>(string funcName) where T : class
        {
            // Find the function to return.
            IntPtr pfnFunc = dlsym(hModule, funcName);
            if (pfnFunc == IntPtr.Zero)
            {
                pfnFunc = dlsym(hModule, funcName);
                if (pfnFunc == IntPtr.Zero)
                {
                    throw new VoIPException(10007, "Could not load native function. Function name: " +
                                                   funcName, null);
                }
            }

            // The delegate is built directly over the raw address, so T's parameter list, return
            // type and Cdecl convention must match the export exactly; a mismatch is not detected
            // here.
            return Marshal.GetDelegateForFunctionPointer(pfnFunc, typeof(T)) as T;
        }

        #region private delegates

        /// <summary>
        /// Every delegate below is marked Cdecl to match the exported C functions, and
        /// SuppressUnmanagedCodeSecurity skips the code-access security stack walk on runtimes that
        /// perform one.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate IntPtr CreateNativeResamplerDelegate();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate StatusCode InitNativeResamplerDelegate(IntPtr instance, int src_sample_rate, int src_channels,
                                                                int dst_sampler_rate, int dst_channels);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate StatusCode NativeResampleDelegate(IntPtr instance, byte[] input_data, int input_data_size,
                                                           out IntPtr output_data, out int output_data_length);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate void ReleaseNativeResamplerDelegate(IntPtr instance);

        // Media multiplexer
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate IntPtr CreateMediaMultiplexerDelegate();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate StatusCode InitMMFormatDelegate(IntPtr instance, String formatStr);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate StatusCode InitMMAudioStreamDelegate(IntPtr instance, int sample_rate, int channels, int bitrate, OzNativeCodec codec);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate StatusCode InitMMVideoStreamDelegate(IntPtr instance, int width, int height, double framerate, int bitrate, OzNativeCodec codec);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate StatusCode OpenFileForMMDelegate(IntPtr instance, String file);
        /// <summary>
        /// The callback type comes from CommonNativeDelegates; native code receives a function
        /// pointer built from the delegate instance.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate StatusCode OpenVirtualOutForMMDelegate(IntPtr instance, CommonNativeDelegates.FFMPEGWriteDelegate write_delegate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate StatusCode MMWriteEncodedVideoDelegate(IntPtr instance, byte[] data, int length, long timestamp);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate StatusCode MMWriteEncodedAudioDelegate(IntPtr instance, byte[] data, int length, long timestamp);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate void ReleaseMediaMultiplexerDelegate(IntPtr instance);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate StatusCode CloseMMAndWriteTrailerDelegate(IntPtr instance);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate void SetLogLevelDelegate(OzNativeLogLevel level);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate void SetManagedLoggerDelegate(CommonNativeDelegates.ManagedLoggerDelegate logger);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate StatusCode NativeAudioEncodeDelegate(IntPtr instance, byte[] input_samples, int input_data_size,
                                                        out IntPtr output, out int output_length, out long timestamp);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate void ReleaseNativeAudioEncoderDelegate(IntPtr instance);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate StatusCode InitNativeAudioEncoderDelegate(IntPtr instance,
                                                                   int dst_bitrate, int src_channels, int dst_channels,
                                                                   int src_sample_rate, int dst_sample_rate);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate IntPtr CreateNativeAudioEncoderDelegate(OzNativeCodec codecID);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate StatusCode NativeVideoEncodeDelegate(IntPtr instance, byte[] input_samples, int input_data_size,
                                                        out IntPtr output, out int output_length, out long timestamp);
        
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate void ReleaseNativeVideoEncoderDelegate(IntPtr instance);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate StatusCode InitNativeVideoEncoderDelegate(IntPtr instance, int width, int heigth, int framerate, int bitrate, int profile, int level, IntPtr param);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate IntPtr CreateNativeVideoEncoderDelegate(OzNativeCodec codecID);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate IntPtr CreateNativeVideoDecoderDelegate(OzNativeCodec codecID);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate StatusCode InitNativeVideoDecoderDelegate(IntPtr instance, byte[] initData, int initDataLength,
                                                                   ref int width, ref int height, ref int framerate);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate void ReleaseNativeVideoDecoderDelegate(IntPtr instance);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate StatusCode NativeVideoDecodeDelegate(IntPtr instance, byte[] in_data, int in_data_size,
                                                                   out IntPtr output, out int output_length,
                                                                   ref int width, ref int height, out long timestamp);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate IntPtr CreateNativeAudioDecoderDelegate(OzNativeCodec codecID);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate StatusCode InitNativeAudioDecoderDelegate(IntPtr instance, byte[] initData, int initDataLength,
                                                                   ref int samplerate, ref int channels, ref int bitrate);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate StatusCode NativeAudioDecodeDelegate(IntPtr instance, byte[] in_data, int in_data_size,
                                                                   out IntPtr output, out int output_length, out long timestamp);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate void ReleaseNativeAudioDecoderDelegate(IntPtr instance);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int DeviceInitializeDelegate(out IntPtr instance, String name, out IntPtr width, out IntPtr height);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int UninitDeviceDelegate(IntPtr instance);        
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int CloseDeviceDelegate(IntPtr instance);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int CaptureStopDelegate(IntPtr instance);        
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int DisposeDeviceDelegate(IntPtr instance);        
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int CollectCapabilitiesDelegate(string deviceName, out IntPtr capabilityList, ref int capnum);
        /// <summary>
        /// Returns the struct by value, so the managed capability layout must match the native one
        /// field for field.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate capability GetCapabilityDelegate(IntPtr instance, Int32 index);        
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate void DisposeCapabilityVectorDelegate(IntPtr instance);
        /// <summary>
        /// MarshalAs I4 fixes w and h as 4-byte integers, the same size Int32 already marshals to.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int DeviceInitializeWithResolutionDelegate(out IntPtr instance, String name, [MarshalAs(UnmanagedType.I4)] Int32 w, [MarshalAs(UnmanagedType.I4)] Int32 h, out IntPtr width, out IntPtr height);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int InitResolutionDelegate(IntPtr instance, [MarshalAs(UnmanagedType.I4)] Int32 w, [MarshalAs(UnmanagedType.I4)] Int32 h, out IntPtr width, out IntPtr height);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int DeviceInfoDelegate(string name, out IntPtr width, out IntPtr height);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int StartCameraDelegate(IntPtr instance);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int GetFrameDelegate(IntPtr instance, out IntPtr stream);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int StopCameraDelegate(IntPtr instance);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int InitConverterBufferDelegate(out IntPtr buffer, int width, int height);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int ConvertRGBtoJPEGDelegate(IntPtr stream, int width, int height, out IntPtr buffer, out IntPtr length, int JPEG_QUALITY);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int FreeConverterBufferDelegate(IntPtr buffer);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate IntPtr CreateMPEG4MultiplexerDelegate();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int InitMPEG4MultiplexerDelegate(IntPtr instance, String filename, int width, int height, double framerate, int bitrate);
        /// <summary>
        /// UInt64 timestamp, the only unsigned 64-bit timestamp among these delegates.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int WriteVideoDataDelegate(IntPtr muxer_instance, byte[] data, int length, UInt64 timestamp);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate void ReleaseMPEG4MultiplexerDelegate(IntPtr instance);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int InitAudioApiDelegate();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int TerminateAudioApiDelegate();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int CreateMicrophoneDelegate(out IntPtr instance, WaveInAvailableDelegate callback, int sampleRate, int numChannels, int deviceId);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int GetDefaultMicrophoneDelegate(out IntPtr name);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int StartMicrophoneDelegate(IntPtr instance);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int StopMicrophoneDelegate(IntPtr instance);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int DestroyMicrophoneDelegate(IntPtr instance);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int CreateSpeakerDelegate(out IntPtr instance, int sampleRate, int numChannels, int deviceId);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int GetDefaultSpeakerDelegate(out IntPtr name);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int StartSpeakerDelegate(IntPtr instance);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int StopSpeakerDelegate(IntPtr instance);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int WriteSpeakerDelegate(IntPtr instance, IntPtr data, int dataLength);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int DestroySpeakerDelegate(IntPtr instance);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int ResamplerCreateDelegate(out IntPtr instance, uint desiredBufferSize, uint numChannels, uint inputRate, uint outputRate, int quality);
        /// <summary>
        /// short[] is passed to native code as a pointer to the array's 16-bit elements for the
        /// duration of the call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate uint ResamplerProcessDelegate(IntPtr instance, uint channelID, short[] input, uint inLength, out IntPtr output, uint outLength);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate void ResamplerDestroyDelegate(IntPtr instance);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate IntPtr GetMicrophoneDeviceDelegate(int deviceId);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        private delegate int GetDeviceCountDelegate();

        /// <summary>
        /// The one public delegate, built by callers to receive microphone data. Native code calls
        /// it with an input buffer pointer, a frame count and a user data pointer. Its Cdecl
        /// attribute makes the marshalled pointer match a C callback.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        public delegate void WaveInAvailableDelegate(IntPtr inputBuffer, int framesPerBuffer, IntPtr userData);

        #endregion private delegates
    }
}
