using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// Base for per-platform disk data. Platforms watch for drives plugged in or removed and
    /// report them with CallonDriverChanged.
    /// </summary>
    public abstract class OzHDDInformationProvider
    {
        public static OzHDDInformationProvider Instance { get; private set; }

        protected static void SetInstance(OzHDDInformationProvider instance)
        {
            Instance = instance;
        }

        protected bool _started;

        public event EventHandler OnDriverChanged;

        protected OzHDDInformationProvider()
        {
            _started = true;
        }

        protected void CallonDriverChanged()
        {
            OnDriverChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The drives that are ready to be read.
        /// </summary>
        public List<DriveInfo> GetDriveInfos()
        {
            return DriveInfo.GetDrives().Where(d => d.IsReady).ToList();
        }

        public abstract string Name(int index);

        /// <summary>
        /// The ready drives for people, e.g. "C:\ 476.9 GB, D:\ 931.5 GB"; empty without a provider.
        /// </summary>
        public static string GetDescription()
        {
            if (Instance == null) return string.Empty;
            return string.Join(", ", Instance.GetDriveInfos().Select(d =>
                d.Name + " " + Instance.GetGigabytes(d.TotalSize, 1).ToString(System.Globalization.CultureInfo.InvariantCulture) + " GB"));
        }

        /// <summary>
        /// Bytes in gigabytes (1024³ bytes), rounded to the given decimals.
        /// </summary>
        public double GetGigabytes(long bytes, int decimals)
        {
            return Math.Round(bytes / 1024d / 1024d / 1024d, decimals);
        }

        /// <summary>
        /// The size in bytes of the files in the program's folder (the one the executable is in).
        /// </summary>
        public long GetExeParentFolderSize(SearchOption searchOption)
        {
            try
            {
                return new DirectoryInfo(AppContext.BaseDirectory).EnumerateFiles("*", searchOption).Sum(f => f.Length);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public virtual void Stop()
        {
            _started = false;
        }
    }
}
