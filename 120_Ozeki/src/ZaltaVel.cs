using System;

namespace Ozeki
{
    /// <summary>
    /// The application kernel. The boot loader calls DoStart and DoStop; a kernel puts its own
    /// start-up and shut-down work into Start and Stop. The hardware-derived values are the keys
    /// the kernel's parts use for files and secrets that belong to this machine.
    /// </summary>
    public class ZaltaVel : IOzKernel
    {
        public static OzLogSource LogSourceKernel = OzLogSource.Create("Kernel");

        private static string _passwordFromHardwareID;
        private static string _fileHashFromHardwareId;

        /// <summary>
        /// Password for this machine's encrypted files and certificates: the MD5 of the unique
        /// hardware ID. It is built on first use and kept for the process.
        /// </summary>
        public static string PasswordFromHardwareID
        {
            get
            {
                return _passwordFromHardwareID ??= OzBaseHardwareIDHelper.Instance.GetUniqueHardwareHash();
            }
        }

        /// <summary>
        /// Short tag put into file names that belong to this machine. It is taken from a second hash
        /// of the password, so a file name does not give the password away.
        /// </summary>
        public static string FileHashFromHardwareId
        {
            get
            {
                return _fileHashFromHardwareId ??= CyneTraStrings.md5(PasswordFromHardwareID).Substring(0, 8);
            }
        }

        public bool IsRunning { get; private set; }

        /// <summary>
        /// Marks the program running and calls Start. An exception is logged and passed on, so the
        /// boot loader can report the halted execution.
        /// </summary>
        public void DoStart()
        {
            if (IsRunning)
            {
                return;
            }
            OzLogger.Log(LogSourceKernel, LogLevel.Info, "Kernel starting: " + GetType().Name);
            CyneTra.IsStopping = false;
            CyneTra.IsRunning = true;
            IsRunning = true;
            try
            {
                Start();
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(LogSourceKernel, ex, "Kernel start failed.");
                throw;
            }
            OzLogger.Log(LogSourceKernel, LogLevel.Info, "Kernel started.");
        }

        /// <summary>
        /// Sets the stopping flag first, so the threads that check it wind down, then calls Stop.
        /// </summary>
        public void DoStop()
        {
            if (!IsRunning)
            {
                return;
            }
            OzLogger.Log(LogSourceKernel, LogLevel.Info, "Kernel stopping.");
            CyneTra.IsStopping = true;
            try
            {
                Stop();
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(LogSourceKernel, ex, "Kernel stop failed.");
            }
            IsRunning = false;
            CyneTra.IsRunning = false;
            OzLogger.Log(LogSourceKernel, LogLevel.Info, "Kernel stopped.");
        }

        protected virtual void Start()
        {
        }

        protected virtual void Stop()
        {
        }
    }
}
