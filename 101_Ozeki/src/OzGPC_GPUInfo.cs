/*
 * Builds a list panel describing the NVIDIA GPUs that ManagedCuda can see. On each IndexB request,
 * updateGPUInfo rebuilds the list. It adds the device count, then for each device index opens a
 * CUDA context and appends a section title and label lines for that device's properties. Cores per
 * multiprocessor and the architecture name are looked up from the major compute-capability
 * version. The total core count is that per-multiprocessor figure times the multiprocessor count.
 * Any exception during the rebuild appends a no-GPU label instead of ending the request.
 */
using System;
using Ozeki.Libs.Rest;
using ManagedCuda;
using ManagedCuda.BasicTypes;
using System.Reflection;

namespace Ozeki
{
    public class OzGPC_GPUInfo : OzGPC_List
    {
        private bool _loaded = false;
        public OzGPC_GPUInfo()
        {
            FillArea();
            AddPadding("10px");
        }
        /// <summary>
        /// The list is rebuilt on every request before the base handling runs, so free memory and
        /// other figures are read fresh each time.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            updateGPUInfo();
            base.IndexB(r);
        }

        private void updateGPUInfo()
        {
            // Clearing first keeps entries from an earlier request from staying alongside the new
            // ones.
            Clear(false);
            try
            {
                using CudaContext cudaContext = new();
                int deviceCount = CudaContext.GetDeviceCount();
                Add(new OzGPC_Label($"Number of available AI GPUs: {deviceCount}"));
                for (int i = 0; i < deviceCount; i++)
                {
                    addDeviceProperties(i);
                }
            }
            catch (Exception)
            {
                Add(new OzGPC_Label("No NVidia GPUs found in your system."));
            }
        }

        /// <summary>
        /// Opens a separate context for device index i, so the memory sizes come from that device;
        /// i must be below the device count.
        /// </summary>
        private void addDeviceProperties(int i)
        {
            using CudaContext cudaContext = new(i);
            CudaDeviceProperties properties = cudaContext.GetDeviceInfo();
            string realName = properties.DeviceName;
            SizeT totalMemory = cudaContext.GetTotalDeviceMemorySize();
            SizeT freeMemory = cudaContext.GetFreeDeviceMemorySize();
            int coresPerMultiprocessor = GetCudaCoresPerMultiprocessor(properties.ComputeCapability);
            // Example: compute capability 6.1 gives 64 cores per multiprocessor, and 28
            // multiprocessors make 1792 cores; an unmapped major version gives 0.
            int totalCudaCores = properties.MultiProcessorCount * coresPerMultiprocessor;
            string architectureName = GetCudaArchitectureName(properties.ComputeCapability);
            Add(new OzGPC_SectionTitle(realName));
            addLine($"  Device number: {i}");
            addLine($"  Compute Capability: {properties.ComputeCapability.Major}.{properties.ComputeCapability.Minor}");
            addLine("  Architecture: " + architectureName);
            // Dividing by 1048576 bytes per MB turns 8589934592 bytes into 8192 MB; integer
            // division drops any remainder.
            addLine($"  Total memory: {totalMemory / 1048576} MB");
            addLine($"  Free memory: {freeMemory / 1048576} MB");
            addLine($"  Multiprocessor Count: {properties.MultiProcessorCount}");
            addLine($"  CUDA cores per multiprocessor: {coresPerMultiprocessor}");
            addLine($"  CUDA cores (total nubmer): {totalCudaCores}");
            addLine($"  Max threads per multiprocessor: {properties.MaxThreadsPerMultiProcessor}");
            // CUDA reports clock rates in kHz, so dividing by 1000 turns 1733000 into 1733 MHz.
            addLine($"  Clock rate: {properties.ClockRate / 1000} MHz");
            addLine($"  Memory clock rate: {properties.MemoryClockRate / 1000} MHz");
            addLine($"  Memory bus width: {properties.GlobalMemoryBusWidth}");
            addLine($"  L2 cache size: {properties.L2CacheSize / 1024} KB");
            addLine($"  Max threads per block: {properties.MaxThreadsPerBlock}");
            addLine($"  Shared memory per block: {properties.SharedMemoryPerBlock / 1024} KB");
            addLine($"  Driver versin: {properties.DriverVersion}");
        }
        /// <summary>
        /// Only the major version selects the name, and any major without a case returns Unknown.
        /// </summary>
        private static string GetCudaArchitectureName(Version computeCapability)
        {
            int major = computeCapability.Major;
            int minor = computeCapability.Minor;

            switch (major)
            {
                case 1:
                    return "Tesla";
                case 2:
                    return "Fermi";
                case 3:
                    return "Kepler";
                case 5:
                    return "Maxwell";
                case 6:
                    return "Pascal";
                case 7:
                    return "Turing";
                case 8:
                    return "Ampere";
                case 9:
                    return "Blackwell";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// For majors 2 and 6 the minor version chooses between two counts, e.g. 2.0 gives 32 and
        /// 2.1 gives 48.
        /// </summary>
        private static int GetCudaCoresPerMultiprocessor(Version computeCapability)
        {
            int major = computeCapability.Major;
            int minor = computeCapability.Minor;

            switch (major)
            {
                case 1: return 8; // Tesla
                case 2: return (minor == 0) ? 32 : 48; // Fermi
                case 3: return 192; // Kepler
                case 5: return 128; // Maxwell
                case 6: return (minor == 0 || minor == 1) ? 64 : 128; // Pascal
                case 7: return 64; // Turing and Volta
                case 8: return 128; // Ampere and Ada Lovelace
                default: return 0; // Unknown architecture
            }
        }
        private void iterateThrougProps(object o)
        {
            foreach (PropertyInfo p in o.GetType().GetProperties())
            {
                addLine($"{p.Name}: {p.GetValue(o)}");
            }
        }
        /// <summary>
        /// Wraps one text line in a label and appends it to the list.
        /// </summary>
        private void addLine(string s)
        {
            Add(new OzGPC_Label(s));
        }
    }
}
