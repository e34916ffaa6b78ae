/*
 * Wraps each native audio, microphone, speaker and resampler call. Each wrapper starts from a
 * failure value: -1 for statuses and counts, zero for pointers and lengths. It returns that value
 * unchanged unless the native call inside NativeExceptions.Try completes and overwrites it. Init
 * and Close share a reference counter around the one-time native initialize and terminate, so the
 * API stays up until Close has been called as often as Init. Out pointers are captured in a local
 * inside the lambda and copied out afterward, because a lambda can't assign an out parameter.
 */
using System;
using System.Threading;

namespace Ozeki.Media
{
    public class PortAudioInterop
    {

        /// <summary>
        /// True once the native API has been initialized and not yet terminated.
        /// </summary>
        static bool initialized = false;
        /// <summary>
        /// Counts Init calls not yet matched by a Close, and rises even when initialization fails
        /// or has already happened.
        /// </summary>
        static int initCounter = 0;

        public static bool Init()
        {
            Interlocked.Increment(ref initCounter);
            if (initialized)
                return true;
            // Initialize returns 0 on success, and any other status leaves the API uninitialized
            // and returns false after the counter has already been raised.
            if (Initialize() == 0)
            {
                initialized = true;
                return true;
            }
            return false;
        }
        
        public static bool Close()
        {   
            // Before any successful Init, Close returns true without touching the counter.
            if (!initialized)
                return true;

            Interlocked.Decrement(ref initCounter);
            // Other users remain: after two Init calls, the first Close leaves 1 and returns
            // false, and the second reaches 0 and terminates.
            if (initCounter > 0)
                return false;
            // Clamps a counter that was driven below zero back to 0 before terminating.
            if (initCounter < 0)
                initCounter = 0;
            // A failed Terminate keeps initialized true, so a later Close decrements again, clamps
            // to 0 and retries the terminate.
            if (Terminate() == 0)
            {
                initialized = false;
                return true;
            }
            return false;
        }

        public static int Initialize()
        {
            var sts = -1;
            Common.NativeExceptions.Try(() =>
            {
                sts = Common.LinuxNativeApi.InitAudioApi();
            });
            return sts;
        }

        public static int Terminate()
        {
            var sts = -1;
            Common.NativeExceptions.Try(() =>
            {
                sts = Common.LinuxNativeApi.TerminateAudioApi();
            });
            return sts;
        }

        public static int CreateMicrophone(out IntPtr instance, Common.LinuxNativeApi.WaveInAvailableDelegate callback, int sampleRate, int numChannels, int deviceId)
        {
            var sts = -1;
            // A local copy for the lambda to fill, so instance stays zero if the native call
            // doesn't complete.
            IntPtr tmp = 0;
            Common.NativeExceptions.Try(() =>
            {
                sts = Common.LinuxNativeApi.CreateMicrophone(out tmp, callback, sampleRate, numChannels, deviceId);
            });
            instance = tmp;
            return sts;
        }

        public static int GetDefaultMicrophone(out IntPtr name)
        {
            var sts = -1;
            IntPtr tmp = 0;
            Common.NativeExceptions.Try(() =>
            {
                sts = Common.LinuxNativeApi.GetDefaultMicrophone(out tmp);
            });
            name = tmp;
            return sts;
        }

        public static int StartMicrophone(IntPtr instance)
        {
            var sts = -1;
            Common.NativeExceptions.Try(() =>
            {
                sts = Common.LinuxNativeApi.StartMicrophone(instance);
            });
            return sts;
        }

        public static int StopMicrophone(IntPtr instance)
        {
            var sts = -1;
            Common.NativeExceptions.Try(() =>
            {
                sts = Common.LinuxNativeApi.StopMicrophone(instance);
            });
            return sts;
        }

        public static int DestroyMicrophone(IntPtr instance)
        {
            var sts = -1;
            Common.NativeExceptions.Try(() =>
            {
                sts = Common.LinuxNativeApi.DestroyMicrophone(instance);
            });
            return sts;
        }

        public static int CreateSpeaker(out IntPtr instance, int sampleRate, int numChannels, int deviceId)
        {
            var sts = -1;
            IntPtr tmp = 0;
            Common.NativeExceptions.Try(() =>
            {
                sts = Common.LinuxNativeApi.CreateSpeaker(out tmp, sampleRate, numChannels, deviceId);
            });
            instance = tmp;
            return sts;
        }

        public static int GetDefaultSpeaker(out IntPtr name)
        {
            var sts = -1;
            IntPtr tmp = 0;
            Common.NativeExceptions.Try(() =>
            {
                sts = Common.LinuxNativeApi.GetDefaultSpeaker(out tmp);
            });
            name = tmp;
            return sts;
        }

        public static int StartSpeaker(IntPtr instance)
        {
            var sts = -1;
            Common.NativeExceptions.Try(() =>
            {
                sts = Common.LinuxNativeApi.StartSpeaker(instance);
            });
            return sts;
        }

        public static int StopSpeaker(IntPtr instance)
        {
            var sts = -1;
            Common.NativeExceptions.Try(() =>
            {
                sts = Common.LinuxNativeApi.StopSpeaker(instance);
            });
            return sts;
        }

        public static int WriteSpeaker(IntPtr instance, IntPtr data, int dataLength)
        {
            var sts = -1;
            Common.NativeExceptions.Try(() =>
            {
                sts = Common.LinuxNativeApi.WriteSpeaker(instance, data, dataLength);
            });
            return sts;
        }

        public static int DestroySpeaker(IntPtr instance)
        {
            int sts = -1;
            Common.NativeExceptions.Try(() =>
            {
                sts = Common.LinuxNativeApi.DestroySpeaker(instance);
            });
            return sts;
        }

        public static int ResamplerCreate(out IntPtr instance, uint desiredBufferSize, uint numChannels, uint inputRate, uint outputRate, int quality)
        {
            int sts = -1;
            IntPtr tmp = 0;
            Common.NativeExceptions.Try(() =>
            {
                sts = Common.LinuxNativeApi.ResamplerCreate(out tmp, desiredBufferSize, numChannels, inputRate, outputRate, quality);
            });
            instance = tmp;
            return sts;
        }

        public static uint ResamplerProcess(IntPtr instance, uint channelID, short[] input, uint inLength, out IntPtr output, uint outLength)
        {
            uint len = 0;
            IntPtr tmpOut = 0;
            Common.NativeExceptions.Try(() =>
            {
                len = Common.LinuxNativeApi.ResamplerProcess(instance, channelID, input, inLength, out tmpOut, outLength);
            });
            output = tmpOut;
            return len;
        }

        public static void ResamplerDestroy(IntPtr instance)
        {
            Common.NativeExceptions.Try(() =>
            {
                Common.LinuxNativeApi.ResamplerDestroy(instance);
            });
        }

        public static IntPtr GetMicrophoneDevice(int deviceId)
        {
            IntPtr ptr = IntPtr.Zero;
            Common.NativeExceptions.Try(() =>
            {
                ptr = Common.LinuxNativeApi.GetMicrophoneDevice(deviceId);
            });
            return ptr;
        }

        public static int GetDeviceCount()
        {
            // Stays -1 on failure, which the factories' loops treat as no devices.
            int count = -1;
            Common.NativeExceptions.Try(() =>
            {
                count = Common.LinuxNativeApi.GetDeviceCount();
            });
            return count;
        }
    }
}
