/*
 * Loads the native GGUF inference libraries into the process and sends their log output to a
 * dedicated log file, all on the first call to InitCuda. That call sets up the LLama log source,
 * then loadDlls_GGUF runs the ozekirelease loader: it copies the newest shipped binaries next to
 * the executable, probes the CUDA runtime to choose between CUDA12 and AVX2, and loads each DLL in
 * dependency order. Finally the llama native logger is pointed at OzLLamaLogCallback. A volatile
 * flag and a per-instance lock make the whole sequence run once, on the singleton returned by
 * Instance.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Ozeki.AI;
using Ozeki.Common;

namespace Ozeki
{
    [OzA_NiceTypeName("AIGGUF")]
    public class OzFeatureAIGGUF : OzFeature
    {
        public OzThreadModule CUDAThread;
        #region impl
        /// <inheritdoc/>
        protected override void DoRegisterTypes()
        {
            // Adds OzAIModel_GGUF to the types that the OzAIModel type selector can create.
            OzTypeSelector_Reg<OzAIModel>.RegisterType(typeof(OzAIModel_GGUF));
        }

        /// <inheritdoc/>
        protected override OzFeature[] DoGetDependencies()
        {
            // These features must be present before this one.
            return new OzFeature[] { OzFeatureCommunication.Instance, OzFeatureBackground.Instance, OzFeatureAI.Instance };
        }

        /// <inheritdoc/>
        protected override void DoInitialize()
        {

        }
        #endregion /impl

        /// <summary>
        /// Set only inside the lock in InitCuda. Being volatile lets the unlocked fast-path check
        /// see the value without taking the lock.
        /// </summary>
        private volatile bool _isInitializd = false;
        /// <summary>
        /// Assigned in the constructor, so it is never null by the time InitCuda locks on it.
        /// </summary>
        private object _cudoLockObj;

        /// <summary>
        /// Double-checked locking: the first check skips the lock once setup has run, and the
        /// second stops a thread that waited on the lock from running setup again.
        /// </summary>
        public void InitCuda()
        {
            if (_isInitializd)
            {
                return;
            }
            lock (_cudoLockObj)
            {
                if (_isInitializd)
                {
                    return;
                }
                // Must come before initCudaNow, because every log call that follows writes to
                // LogSourceLLama, which is created here.
                setupLogging();
                initCudaNow();
                // The flag is set after setup runs, so a load failure is logged once and never
                // retried in this process.
                _isInitializd = true;
            }
        }

        private const bool DEBUGLLAMA = false;

        /// <summary>
        /// A failed load is logged but not thrown, so InitCuda still completes. AttachToLog runs
        /// whether or not the libraries loaded.
        /// </summary>
        private void initCudaNow()
        {
            string errorMessage;
            if (!loadDlls_GGUF(out errorMessage))
            {
                OzLogger.Log(LogSourceLLama, LogLevel.Error, "GGUF libraries could not be loaded. " + errorMessage);
            }
            else
            {
                OzLogger.Log(LogSourceLLama, LogLevel.Info, "GGUF libraries loaded successfully.");
            }
            AttachToLog();
        }

        /// <summary>
        /// Determins if CUDA is available on an Nvidia GPU
        /// </summary>
        /// <param name="cudaDeviceCount">The number of CUDA devices the driver reckognizes</param>
        /// <param name="errorMessage">A human readable description of the problem.</param>
        /// <returns>True if CUDA is available. False otherwise.</returns>
        public static bool IsCudaAvailable(out int cudaDeviceCount, out string errorMessage)
        {
            // Kept outside the try block so the finally clause can dispose the wrapper if it was
            // created.
            IOzNativeCuda? nc = null;
            cudaDeviceCount = 0;
            try
            {
                IntPtr cudaLibrary;
                string cudadllname;
                // Picks the CUDA runtime name for the platform and lets NativeLibrary.TryLoad
                // resolve it through the normal search paths.
                cudadllname = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "cudart64_12" : "libcudart";

                if (!NativeLibrary.TryLoad(cudadllname, out cudaLibrary))
                {
                    errorMessage = "Could not find an NVidia GPU.";
                    return false;
                }

                nc = new NativeLibraryCuda(cudaLibrary);

                // Writes straight into the caller's out argument. When this is called from the
                // loaders, that argument is the static CudaDeviceCount field.
                nc.CudaGetDeviceCount(out cudaDeviceCount);
                // For example, a count of 2 returns true with an empty message, and a count of 0
                // returns false.
                if (cudaDeviceCount > 0)
                {
                    errorMessage = "";
                    return true;
                }
                else
                {
                    errorMessage = "No NVidia GPUs are present";
                    return false;
                }
            }
            finally
            {
                // Runs on every exit path, including an exception thrown by the native call. That
                // exception is still passed on to the caller.
                if (nc != null)
                {
                    nc.Dispose();
                }
            }
            
        }

        /// <summary>
        /// Filled in as a side effect of IsCudaAvailable during DLL loading. It stays 0 until then,
        /// or when the CUDA runtime cannot be loaded.
        /// </summary>
        public static int CudaDeviceCount;

        /// <summary>
        /// Load the native binaries
        /// </summary>
        private bool loadDlls_GGUF(out string errorMessage)
        {
            // Turns any exception from the copy or load steps, such as an IO error during
            // File.Copy, into a false return with a message.
            try
            {
                return loadDlls_GGUF_Safe_2025_02_02(out errorMessage);
            }
            catch (Exception e)
            {
                errorMessage = "Could not load AI dlls." + e.Message;
                return false;
            }
        }

        private bool loadDlls_GGUF_2024_11_15(out string errorMessage)
        {
            try
            {
                return loadDlls_GGUF_Safe( out errorMessage);
            }
            catch (Exception e)
            {
                errorMessage = "Could not load AI dlls." + e.Message;
                return false;
            }
        }

        /// <summary>
        /// Loads from a per-architecture subfolder (avx2 or cuda12) that getDllPathForCPUType_GGUF
        /// chooses.
        /// </summary>
        private bool loadDlls_GGUF_Safe(out string errorMessage)
        {
            string localDepsPath;
            if (!moveLibrariesToPreferredDirs(out localDepsPath, out errorMessage))
            {
                return false;
            }

            var cpuType = OzConfigManagerAI.Instance.SelectByType<OzConf_AIHWSettings>().AICPUType;
            // If CUDA is missing, AVX2 is forced whatever the configuration says. If CUDA is
            // present, only Auto is upgraded to CUDA12, and an explicit setting is kept.
            if (!IsCudaAvailable(out CudaDeviceCount, out errorMessage))
            {
                cpuType = OzEnum_AICPUType.AVX2;
            }
            else
            {
                if (cpuType == OzEnum_AICPUType.Auto)
                {
                    cpuType = OzEnum_AICPUType.CUDA12;
                }
            }

            OzLogger.Log(LogSourceLLama, LogLevel.Info, "Loading DLLS for "+cpuType.ToString());
            string localPath;
            if (!getDllPathForCPUType_GGUF(localDepsPath, cpuType, out localPath, out errorMessage))
            {
                return false;
            }
            OzLogger.Log(LogSourceLLama, LogLevel.Info, "DLL folder: " + localPath);
            IntPtr ggmlP, llamacppP, llavaSharedP, whisperP;

            #region dlls loading

            // ggml is loaded before llama, llava_shared and whisper. The handles are kept only in
            // locals.
            if (!OzNative_DllLoader.TryLoadLibrary(Path.Combine(localPath, "ggml.dll"), out ggmlP, out errorMessage))
            {
                return false;
            }

            if (!OzNative_DllLoader.TryLoadLibrary(Path.Combine(localPath, "llama.dll"), out llamacppP, out errorMessage))
            {
                return false;
            }


            if (!OzNative_DllLoader.TryLoadLibrary(Path.Combine(localPath, "llava_shared.dll"), out llavaSharedP, out errorMessage))
            {
                return false;
            }


            if (!OzNative_DllLoader.TryLoadLibrary(Path.Combine(localPath, "whisper.dll"), out whisperP, out errorMessage))
            {
                return false;
            }

            #endregion /dlls loading

            return true;
        }

        /// <summary>
        /// Moves dlls to more permanent storage
        /// </summary>
        private bool moveLibrariesToPreferredDirs(out string pathprefix, out string errorMessage)
        {
            // The target is always runtimes/win-x64 under the executable directory, whatever the
            // host OS.
            pathprefix = Path.Combine(ZenbeNex.ExeDir, "runtimes", "win-x64");

            if (!moveLibrariesToPreferredDirsForArch(pathprefix, "avx2", out errorMessage))
            {
                return false;
            }
            if (!moveLibrariesToPreferredDirsForArch(pathprefix, "cuda12", out errorMessage))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies a file only when the target does not exist, so a file already in place is never
        /// replaced.
        /// </summary>
        private bool moveLibrariesToPreferredDirsForArch(string pathprefix, string archdir, out string errorMessage)
        {
            string localPath = Path.Combine(pathprefix, archdir);

            if (!ZenbeNex.CreateDirIfNe(localPath, out errorMessage))
            {
                return false;
            }

            var dir = Path.Combine(getDllPathPrefix(), archdir);
            var files = ZenbeNex.ListFiles(dir, "*");
            foreach (var path in files)
            {
                var filename = Path.GetFileName(path);
                var targetPath = Path.Combine(localPath, filename);
                if (!File.Exists(targetPath))
                {
                    File.Copy(path, targetPath);
                }
            }

            return true;
        }

        /// <summary>
        /// Get the prefix of dll paths
        /// </summary>
        private string getDllPathPrefix()
        {
            // The result is ExtAI.GGUF under the Ozeki common directory, then the directory that
            // CyneTraStrings.GetLatestVersionDir returns for it, then its deps subfolder.
            var path = Path.Combine(ZenbeNex.OzekiCommonDir, "Ext.AI.GGUF");
            string versionDir;
            versionDir = CyneTraStrings.GetLatestVersionDir(path);
            var depsPath = Path.Combine(versionDir, "deps");

            return depsPath;
        }
        /// <summary>
        ///  Get the subdirectory within the dll pathprexix, depending on machine info.
        /// Will check for them.
        /// </summary>
        private bool getDllPathForCPUType_GGUF(string pathPrefix, OzEnum_AICPUType cpuType, out string path, out string errorMessage)
        {
            // CUDA12 falls back to avx2 when the cuda12 folder is missing. Any other type goes
            // straight to avx2. If neither folder exists, the method fails.
            errorMessage = null;
            if (cpuType == OzEnum_AICPUType.CUDA12)
            {
                path = Path.Combine(pathPrefix, "cuda12");
                if (Directory.Exists(path))
                    return true;
            }
            path = Path.Combine(pathPrefix, "avx2");
            if (Directory.Exists(path))
                return true;

            errorMessage = "Could not find dll path " + pathPrefix;
            return false;
        }

        #region ozekirelease

        /// <summary>
        /// Loads every DLL from the single flat folder that the copy step fills, not from
        /// per-architecture subfolders.
        /// </summary>
        private bool loadDlls_GGUF_Safe_2025_02_02(out string errorMessage)
        {
            string localDepsPath;
            if (!moveLibrariesToPreferredDirs_2025_02_02(out localDepsPath, out errorMessage))
            {
                return false;
            }

            var cpuType = OzConfigManagerAI.Instance.SelectByType<OzConf_AIHWSettings>().AICPUType;
            // Same choice as the per-folder loader. For example, config Auto with one GPU gives
            // CUDA12, config AVX2 with a GPU stays AVX2, and any config without a GPU gives AVX2.
            if (!IsCudaAvailable(out CudaDeviceCount, out errorMessage))
            {
                cpuType = OzEnum_AICPUType.AVX2;
            }
            else
            {
                if (cpuType == OzEnum_AICPUType.Auto)
                {
                    cpuType = OzEnum_AICPUType.CUDA12;
                }
            }

            OzLogger.Log(LogSourceLLama, LogLevel.Info, "Loading DLLS for " + cpuType.ToString());

            OzLogger.Log(LogSourceLLama, LogLevel.Info, "DLL folder: " + localDepsPath);
            IntPtr GGML_Base_Dll, GGML_Cpu_Dll, GGML_Cuda_Dll, GGML_Dll, LlamaDll, WhisperDll, StableDiffusionDll;

            #region dlls loading

            // Order matters: ggml-base, then the CPU and CUDA backends, then ggml, then the
            // libraries built on it. ggml-cuda is required only when CUDA12 was chosen; otherwise
            // a failed load of it is skipped so the CPU backend can still be used.
            if (!OzNative_DllLoader.TryLoadLibrary(Path.Combine(localDepsPath, "ggml-base.dll"), out GGML_Base_Dll, out errorMessage))
            {
                return false;
            }

            if (!OzNative_DllLoader.TryLoadLibrary(Path.Combine(localDepsPath, "ggml-cpu.dll"), out GGML_Cpu_Dll, out errorMessage))
            {
                return false;
            }
            if (!OzNative_DllLoader.TryLoadLibrary(Path.Combine(localDepsPath, "ggml-cuda.dll"), out GGML_Cuda_Dll, out errorMessage) && cpuType == OzEnum_AICPUType.CUDA12)
            {
                return false;
            }


            if (!OzNative_DllLoader.TryLoadLibrary(Path.Combine(localDepsPath, "ggml.dll"), out GGML_Dll, out errorMessage))
            {
                return false;
            }

            if (!OzNative_DllLoader.TryLoadLibrary(Path.Combine(localDepsPath, "llama.dll"), out LlamaDll, out errorMessage))
            {
                return false;
            }

            if (!OzNative_DllLoader.TryLoadLibrary(Path.Combine(localDepsPath, "whisper.dll"), out WhisperDll, out errorMessage))
            {
                return false;
            }

            if (!OzNative_DllLoader.TryLoadLibrary(Path.Combine(localDepsPath, "stable-diffusion.dll"), out StableDiffusionDll, out errorMessage))
            {
                return false;
            }

            #endregion /dlls loading

            return true;
        }

        /// <summary>
        /// Copies every file from the newest version folder flat into ExeDir/runtimes/win-x64,
        /// creating that folder first if needed.
        /// </summary>
        private bool moveLibrariesToPreferredDirs_2025_02_02(out string pathprefix, out string errorMessage)
        {
            pathprefix = Path.Combine(ZenbeNex.ExeDir, "runtimes", "win-x64");
            var localPath = pathprefix;
            if (!ZenbeNex.CreateDirIfNe(localPath, out errorMessage))
            {
                return false;
            }

            var dir = getDllPathPrefix_2025_02_02();
            
            // Path.Combine with one element returns that element, so this lists the version
            // directory itself.
            var files = ZenbeNex.ListFiles(Path.Combine(new string[] {dir}), "*");
            foreach (var path in files)
            {
                var filename = Path.GetFileName(path);
                var targetPath = Path.Combine(localPath, filename);
                // A file is copied again when its last-write times differ in either direction.
                // Overwrite is enabled so an older or newer shipped file replaces the local one.
                if (!File.Exists(targetPath) || File.GetLastWriteTimeUtc(path) != File.GetLastWriteTimeUtc(targetPath))
                {
                    File.Copy(path, targetPath, true);
                }
            }

            return true;
        }

        /// <summary>
        /// Get the prefix of dll paths
        /// </summary>
        private string getDllPathPrefix_2025_02_02()
        {
            string ozekiCommon;
            ozekiCommon = ZenbeNex.OzekiCommonDir;
            string dirpath = Path.Combine(ozekiCommon, "Ext.AI.GGUF");
            return Path.Combine(new string[] { CyneTraStrings.GetLatestVersionDir(dirpath) });
        }
        #endregion /ozekirelease

        private void AttachToLog()
        {
            // Hands the native llama logger a delegate bound to this instance, so its messages
            // reach LogSourceLLama.
            LLama.Native.NativeLogConfig.llama_log_set(OzLLamaLogCallback);
        }

        private void OzLLamaLogCallback(LLama.Native.LLamaLogLevel level, string message)
        {
            // Empty messages and lone dots are dropped and do not advance the counter.
            if (String.IsNullOrEmpty(message) || message == ".")
            {
                return;
            }
            // Defaults to Info, so any native level not listed below is logged as Info.
            LogLevel loglevel = LogLevel.Info;
            switch (level)
            {
                case LLama.Native.LLamaLogLevel.Error:
                    loglevel = LogLevel.Error;
                    break;
                case LLama.Native.LLamaLogLevel.Warning:
                    loglevel = LogLevel.Warning;
                    break;
                case LLama.Native.LLamaLogLevel.Info:
                    loglevel = LogLevel.Info;
                    break;
                case LLama.Native.LLamaLogLevel.Debug:
                    loglevel = LogLevel.Debug;
                    break;
            }
            // Each message gets a running number that starts at 0. For example, the third kept
            // message is written as "2. " followed by the text.
            OzLogger.Log(LogSourceLLama,loglevel, _logCount++ + ". " +  message);
        }

        private int _logCount = 0;

        /// <summary>
        /// Creates the LLama source, writes its output to Logs/LLama.txt through a file consumer,
        /// and keeps it out of the system log. It then writes a boot marker so each start can be
        /// told apart in the file.
        /// </summary>
        private void setupLogging()
        {
            LogSourceLLama = OzLogSource.Create("LLama");
            // The relative path depends on the process working directory.
            var cfg = new OzLogConsumerFileConfig(Path.Combine("Logs", "LLama.txt"));
            LogConsumerLLama = new OzLogConsumerFile(cfg);
            OzSystemLogger.RegisterLogConsumer(LogSourceLLama, LogConsumerLLama);
            OzSystemLogger.ExcludeFromSyslog(LogSourceLLama);
            OzLogger.Log(LogSourceLLama, LogLevel.Info, "-------------------- Boot --------------------");
        }

        /// <summary>
        /// Null until setupLogging runs. All logging in this class goes through it.
        /// </summary>
        public OzLogSource LogSourceLLama;
        OzLogConsumerFile LogConsumerLLama;

        /// <summary>
        /// singleton.
        /// </summary>
        public static OzFeatureAIGGUF Instance
        {
            // Double-checked creation under _sync, so concurrent first callers end up sharing one
            // instance.
            get
            {
                if (_instance != null)
                    return _instance;

                lock (_sync)
                {
                    if (_instance != null)
                        return _instance;

                    _instance = new OzFeatureAIGGUF();
                }
                return _instance;
            }
        }

        private static readonly object _sync = new Object();
        private static OzFeatureAIGGUF _instance;


        /// <summary>
        /// constructor
        /// </summary>
        protected OzFeatureAIGGUF()
        {
            // Created here so that every instance has its own lock for InitCuda.
            _cudoLockObj = new object();
        }
    }
}
