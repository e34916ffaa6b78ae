/*
 * Wraps a native MPEG-4 writer library so managed code can create a writer, configure its audio
 * and/or video streams, feed it H.264 and PCM data, and release it. The static constructor runs
 * Init, which on Windows unpacks the native files for the current process bitness and loads them,
 * keeping the main module handle in hModule. Each public wrapper resolves its native export on
 * first use through GetDelegate and caches the delegate in a static field. The IntPtr filled in by
 * CreateMPEGWriter is the handle every other wrapper passes back to the native side. On
 * non-Windows systems no export is resolved, and every wrapper returns StatusCode.FAILED.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Ozeki.Common;

namespace Ozeki.Common
{
    public class MPEG4NativeAPI
    {
        /// <summary>
        /// Each delegate type matches one native export and uses the cdecl calling convention. The
        /// IntPtr parameter carries the writer handle produced by CreateMPEGWriter.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        private delegate StatusCode CreateWriterDelegate(string path, out IntPtr instance);
        
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        private delegate StatusCode InitWriterAudioDelegate(IntPtr instance, ref AudioStreamInfo audioStreamInforef);
    
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        private delegate StatusCode InitWriterAudioVideoDelegate(IntPtr instance, ref AudioStreamInfo audioStreamInforef, ref VideoStreamInfo videoStreamInfo);
        
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        private delegate StatusCode InitWriterVideoDelegate(IntPtr instance, ref VideoStreamInfo videoStreamInforef);
        
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        private delegate StatusCode ReleaseWriterDelegate(IntPtr instance);
        
        /// <summary>
        /// The array and its length are passed separately because the native function receives a
        /// bare pointer and cannot learn the array's size.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        private delegate StatusCode WriteAudioDataDeletage(IntPtr instance, byte[] data, int length, Double pts);
        
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        private delegate StatusCode WriteVideoDataDeletage(IntPtr instance, byte[] data, int length, Double pts);
   
        /// <summary>
        /// Returns the module handle, or IntPtr.Zero if the library cannot be loaded.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        private static extern IntPtr LoadLibrary(string lpFileName);
        
        [DllImport("kernel32")]
        [SuppressUnmanagedCodeSecurity]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        /// <summary>
        /// Null until the matching wrapper first runs; after that, the resolved delegate is reused
        /// for every later call.
        /// </summary>
        private static CreateWriterDelegate createMPEGWriter;
        
        private static InitWriterAudioDelegate initWriterAudio;
        private static InitWriterVideoDelegate initWriterVideo;
        private static InitWriterAudioVideoDelegate initWriterAudioVideo;
        
        private static WriteVideoDataDeletage writeVideoData;
        private static WriteAudioDataDeletage writeAudioData;
        
        private static ReleaseWriterDelegate releaseWriter;

        /// <summary>
        /// Runs before any static member is used, so Init has already tried to load the library
        /// before the first wrapper call.
        /// </summary>
        static MPEG4NativeAPI()
        {
            Init();
        }

        public static StatusCode CreateMPEGWriter(string path, out IntPtr instance)
        {
            try
            {
                // On non-Windows systems GetDelegate returns null, so the call on the next line
                // throws NullReferenceException, which the catch below turns into FAILED.
                if(createMPEGWriter == null) 
                    createMPEGWriter = GetDelegate<CreateWriterDelegate>("CreateMPEGWriter");
                return createMPEGWriter(path, out instance);
            }
            catch (NullReferenceException)
            {
                // An out parameter must be assigned on every path, so the failure path sets it to
                // IntPtr.Zero.
                instance = IntPtr.Zero;
                return StatusCode.FAILED;
            }
        }

        public static StatusCode InitMPEGWriter(IntPtr instance, AudioStreamInfo audioStreamInfo)
        {
            try
            {
                // The three InitMPEGWriter overloads map to three different exports, so the choice
                // of overload decides which streams the native writer is set up for.
                if (initWriterAudio == null) 
                    initWriterAudio = 
                        GetDelegate<InitWriterAudioDelegate>("InitMPEGWriterAudio");
                return initWriterAudio(instance, ref audioStreamInfo);
            } catch (NullReferenceException)
            {
                return StatusCode.FAILED;
            }
        }

        public static StatusCode InitMPEGWriter(IntPtr instance, VideoStreamInfo videoStreamInfo)
        {
            try
            {
                if (initWriterVideo == null) 
                    initWriterVideo =
                        GetDelegate<InitWriterVideoDelegate>("InitMPEGWriterVideo");
                return initWriterVideo(instance, ref videoStreamInfo);
            } catch (NullReferenceException)
            {
                return StatusCode.FAILED;
            }
        }
        
        public static StatusCode InitMPEGWriter(IntPtr instance, AudioStreamInfo audioStreamInfo, VideoStreamInfo videoStreamInfo)
        {
            try
            {
                if (initWriterAudioVideo == null)
                    initWriterAudioVideo =
                        GetDelegate<InitWriterAudioVideoDelegate>("InitMPEGWriterAudioVideo");
                return initWriterAudioVideo(instance, ref audioStreamInfo, ref videoStreamInfo);
            } catch (NullReferenceException)
            {
                return StatusCode.FAILED;
            }
        }

        public static StatusCode WriteH264VideoData(IntPtr instance, byte[] data, Double pts)
        {
            try
            {
                if (writeVideoData == null) 
                    writeVideoData =
                        GetDelegate<WriteVideoDataDeletage>("WriteH264VideoData");
                // The timestamp is divided by 1000 before the call, so 40000 becomes 40.0. A null
                // data array throws NullReferenceException at data.Length and also ends as FAILED.
                return writeVideoData(instance, data, data.Length, pts / 1000.0);
            } catch (NullReferenceException)
            {
                return StatusCode.FAILED;
            }
        }
        
        public static StatusCode WritePCMAudioData(IntPtr instance, byte[] data, Double pts)
        {
            try
            {
                if (writeAudioData == null)
                    writeAudioData =
                        GetDelegate<WriteAudioDataDeletage>("WritePCMAudioData");
                // Unlike the video path, the audio timestamp is passed through unscaled.
                return writeAudioData(instance, data, data.Length, pts);
            } catch (NullReferenceException)
            {
                return StatusCode.FAILED;
            }
        }

        public static StatusCode ReleaseMPEG4Writer(IntPtr instance)
        {
            try
            {
                // The handle is not cleared here, so the caller must stop using it after this
                // call.
                if (releaseWriter == null)
                    releaseWriter =
                        GetDelegate<ReleaseWriterDelegate>("ReleaseMPEGWriter");
                return releaseWriter(instance);
            } catch (NullReferenceException)
            {
                return StatusCode.FAILED;
            }
        }

        /// <summary>
        /// Lock object that serialises the library loading in Init.
        /// </summary>
        private static object sync = new object();

        /// <summary>
        /// Stays IntPtr.Zero until Init loads the main native library; GetDelegate looks up every
        /// export in this module.
        /// </summary>
        private static IntPtr hModule = IntPtr.Zero;

        private static T GetDelegate<T>(string funcName) where T : class
        {
            // Returning null instead of throwing lets the wrappers report FAILED through their
            // NullReferenceException handler.
            if (CommonOS.Os != OsType.Win) return null;   
            IntPtr functionPtr = GetProcAddress(hModule, funcName);
            if (functionPtr == IntPtr.Zero)
            {
                functionPtr = GetProcAddress(hModule, funcName);
                if (functionPtr == IntPtr.Zero) {
                    // VoIPException is not a NullReferenceException, so a missing export escapes
                    // the wrappers and reaches the caller.
                    throw new VoIPException(VoIPError.UNKNOWN_ERROR, string.Format("Could not load native function. Function name: {0}", funcName), null);
                }
            }
            // The as cast yields null if the produced delegate is not of type T.
            return Marshal.GetDelegateForFunctionPointer(functionPtr, typeof(T)) as T;
        }

        private static void Init()
        {
            if (CommonOS.Os != OsType.Win) return;

            // The first check avoids taking the lock once loading is done. The second check,
            // inside the lock, stops a thread that was waiting from loading the library a second
            // time.
            if (hModule != IntPtr.Zero) return;
            lock (sync)
            {
                if (hModule != IntPtr.Zero) return;
                // A pointer size of 4 bytes means a 32-bit process, which needs the x86 build of
                // the libraries.
                if (IntPtr.Size == 4)
                {
                    ResourceManager.UnpackX86Resources();
                    string path = ResourceManager.GetX86ResourcePath();
                    // The helper library is loaded first, so it is already in the process when the
                    // main library loads. Its handle is not kept.
                    LoadLibrary(System.IO.Path.Combine(path, "vcomp100.dll"));
                    hModule = LoadLibrary(System.IO.Path.Combine(path, "MPEG4NativeLib.dll"));
                }
                else
                {
                    ResourceManager.UnpackX64Resources();
                    string path = ResourceManager.GetX64ResourcePath();
                    // The 64-bit branch does the same as the 32-bit branch, using the x64 resource
                    // folder and file names.
                    LoadLibrary(System.IO.Path.Combine(path, "vcomp100(x64).dll"));
                    hModule = LoadLibrary(System.IO.Path.Combine(path, "MPEG4NativeLib(x64).dll"));
                }
            }
        }
    }
}
