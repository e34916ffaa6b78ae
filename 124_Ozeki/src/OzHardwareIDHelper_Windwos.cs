using System;

namespace Ozeki
{
    /// <summary>
    /// Hardware identification helper implementation for Windows platforms.
    /// Initializes all hardware identity providers specific to Windows platform
    /// using the appropriate Windows-specific hardware ID implementations.
    /// </summary>
    public class OzHardwareIDHelper_Windwos : OzBaseHardwareIDHelper
    {
        public static void TakeOver()
        {
            // Replaces the registered hardware-ID helper; Init is invoked by the base class.
            SetInstance(new OzHardwareIDHelper_Windwos());
        }
        /// <summary>
        /// Initializes Windows-specific hardware identity providers.
        /// Initializes: CPU, HDD, Memory providers during early setup,
        /// then creates all hardware ID instances (network, motherboard, HDD, CPU, kernel time, memory, OS, video card, volume serial).
        /// </summary>
        protected override void Init()
        {
            // Initialize OS-specific early providers (CPU, HDD, Memory) that are needed by hardware IDs
            OzCPUInformationProvider_Windows.TakeOver();
            // These providers must be registered before the hardware IDs below are built, since
            // those IDs are fed by them.
            OzHDDInformationProvider_Windows.TakeOver();
            OzMemoryInformationProvider_Windows.TakeOver();
            
            // Initialize hardware IDs
            try
            {
                // One throwing constructor stops the rest, leaving later IDs unset; the error is
                // only logged.
                HardwareIDNetwork = new OzHardwareIDNetwork_Windows();
                HardwareIDMotherboard = new OzHardwareIDMotherboard_Windows();
                HardwareIDMassStorage = new OzHardwareIDHDD_Windows();
                // The CPU ID is the shared base type and reads from the CPU provider registered
                // above.
                HardwareIDCPU = new OzHardwareIDCPUBase();
                HardwareIDKernelOriginTime = new OzHardwareIDKernelOriginTime_Windows();
                HardwareIDMemory = new OzHardwareIDMemory_Windows();
                OS_ID = new OzHardwareIDOperatingSystem_Windows();
                HardwareIDVideoCard = new OzHardwareIDVideoCard_Windows();
                VolumeSerialNumber = new OzHardwareIDVolumeSerialNumber_Windows();
            }
            catch (Exception ex)
            {
                OzLoggerAdvanced.LogException(ex, "An error occured ");
            }
        }
    }
}
