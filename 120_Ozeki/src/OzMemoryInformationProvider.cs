using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Base for per-platform memory data. Sizes are in kilobytes as the platforms report them.
    /// </summary>
    public abstract class OzMemoryInformationProvider
    {
        public static OzMemoryInformationProvider Instance { get; private set; }

        protected static void SetInstance(OzMemoryInformationProvider instance)
        {
            Instance = instance;
        }

        public string Name { get; protected set; }
        public List<ulong> Capacity { get; protected set; }
        public List<uint> Speed { get; protected set; }
        public ushort MemoryDevices { get; protected set; }
        public List<MemoryType> MemoryTypes { get; protected set; }
        public List<FormFactor> FormFactor { get; protected set; }
        public ulong TotalVisibleMemorySize { get; protected set; }
        public ulong TotalVirtualMemorySize { get; protected set; }

        /// <summary>
        /// The installed memory of this machine for people, e.g. "15.6 GB"; empty when no provider
        /// is installed.
        /// </summary>
        public static string GetDescription()
        {
            return Instance == null ? string.Empty : Instance.RamCapacity;
        }

        /// <summary>
        /// The installed capacity (see GetCapacity).
        /// </summary>
        public double InstalledCapacity { get { return GetCapacity(); } }

        /// <summary>
        /// The installed memory for people, e.g. "15.6 GB".
        /// </summary>
        public string RamCapacity { get { return InstalledCapacity.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + " GB"; } }

        public abstract ulong FreePhysicalMemory();
        public abstract ulong FreeVirtualMemory();
        protected abstract double GetCapacity();

        /// <summary>
        /// Divides by 1024 once for KiloByte, twice for Mega, three times for Giga.
        /// </summary>
        public static double Convert(ulong value, ConversionRatio ratio)
        {
            return value / Math.Pow(1024, (int)ratio + 1);
        }
    }
}
