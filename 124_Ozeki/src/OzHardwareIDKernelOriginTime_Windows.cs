using System.IO;

namespace Ozeki
{
    /// <summary>
    /// Windows-specific implementation of the kernel origin time hardware ID.
    /// Verify how long the Windows kernel exists using the kernelbase.dll creation time in the System32 directory.
    /// </summary>
    public class OzHardwareIDKernelOriginTime_Windows : OzHardwareIDKernelOriginTimeBase
    {
        /// <summary>
        /// Our last time base point is when OS (kernel dll) was installed, by verifying the System directory.
        /// </summary>
        /// <returns>The string representation of the kernel creation time.</returns>
        public override string GetHardwareIDString()
        {
            // A missing windir variable yields a relative "\System32" path and a failing lookup.
            string path = System.Environment.GetEnvironmentVariable("windir") + @"\System32";

            // Throws when the file is absent; no handling here, so the exception reaches the
            // caller.
            string KernelBase = System.IO.Directory.GetFiles(path, "kernelbase.dll")[0];

            // Formatted with the current culture, so the same time gives different strings under
            // different locales.
            return File.GetCreationTime(KernelBase).ToString();
        }
    }
}
