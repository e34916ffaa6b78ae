/*
 * Registers the Linux hardware-ID helper. Its Init installs the Linux CPU, disk and memory
 * information providers, then builds the network, motherboard, CPU and mass-storage ID sources.
 * Mass storage uses the SD-card source on a Raspberry Pi or Android, and the HDD source elsewhere.
 */
using System;

namespace Ozeki
{
    public class OzHardwareIDHelper_Linux : OzBaseHardwareIDHelper
    {
        public static void TakeOver()
        {
            OzBaseHardwareIDHelper.SetInstance(new OzHardwareIDHelper_Linux());
        }

        protected override void Init()
        {
            OzCPUInformationProider_Linux.TakeOver();
            OzHDDInformationProvider_Linux.TakeOver();
            OzMemoryInformationProvider_Linux.TakeOver();
            // A constructor that throws skips the remaining assignments, and the exception is only
            // logged.
            try
            {
                HardwareIDNetwork = new OzHardwareIDNetwork_Linux();
                HardwareIDMotherboard = new OzHardwareIDMotherboard_Linux();
                HardwareIDCPU = new OzHardwareIDCPUBase();

                if (CyneTraWindows.IsRunningOnPi() || CyneTraWindows.IsRunningOnAndroid())
                {
                    HardwareIDMassStorage = new OzHardwareID_PIOrAndroid_SDCard();
                }
                else
                {
                    HardwareIDMassStorage = new OzHardwareID_Linux_HDD();
                }

                // Overwrites the base CPU source set earlier, so the base one remains only if
                // something in between throws.
                HardwareIDCPU = new OzHardwareID_Linux_CPU();
            }
            catch(Exception e)
            {
                OzLoggerAdvanced.LogException(e, "An error occured ");
            }
        }
    }
}
