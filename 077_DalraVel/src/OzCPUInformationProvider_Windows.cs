/*
 * Supplies Windows processor information from WMI. The constructor runs IdentifierInit, which
 * queries Win32_Processor and copies identity fields from the first returned processor. The live
 * getters pass a WMI class and property name to OzWindowsIdentifier.Identifier on every call.
 * CpuCoreInfos reads formatted performance data and returns one entry per processor instance the
 * query yields.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace DalraVel
{
    public class OzCPUInformationProvider_Windows : OzCPUInformationProvider_DotNet
    {
        private const string HWClass = "Win32_Processor";

        public override List<OzCPUCoreInfo> CpuCoreInfos()
        {
            List<OzCPUCoreInfo> coreInfos = new List<OzCPUCoreInfo>();
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_PerfFormattedData_PerfOS_Processor");

            UInt64 load;
            string name;
            UInt32 interrupt;

            foreach (ManagementObject share in searcher.Get())
            {
                // The direct casts require the WMI values to be exactly UInt64 and UInt32. A null
                // or differently typed value throws instead of being converted.
                load = (UInt64)share["PercentProcessorTime"];
                name = (string)share["Name"];
                interrupt = (UInt32)share["InterruptsPersec"];
                coreInfos.Add(new OzCPUCoreInfo(name, load, interrupt));
            }
            return coreInfos;
        }

        public OzCPUInformationProvider_Windows()
        {
            IdentifierInit();
        }

        protected override void IdentifierInit()
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\CIMV2", "Select * From Win32_Processor");
            foreach (ManagementObject info in searcher.Get())
            {
                ProcessorID = OzWindowsIdentifier.GetStringValue(info, "ProcessorId");
                Name = OzWindowsIdentifier.GetStringValue(info, "Name");
                Version = OzWindowsIdentifier.GetStringValue(info, "Version");
                AddressWidth = OzWindowsIdentifier.GetUInt16Value(info, "AddressWidth");
                Manufacturer = OzWindowsIdentifier.GetStringValue(info, "Manufacturer");
                MaxClockSpeed = OzWindowsIdentifier.GetUInt32Value(info, "MaxClockSpeed");
                NumberOfCores = OzWindowsIdentifier.GetUInt32Value(info, "NumberOfCores");
                NumberOfLogicalProcessors = OzWindowsIdentifier.GetUInt32Value(info, "NumberOfLogicalProcessors");
                SerialNumber = OzWindowsIdentifier.GetStringValue(info, "SerialNumber");
                // Stops after the first result, so on a machine with several processors only the
                // first one's values are kept.
                break;
            }
        }

        public override uint GetCurrentClockSpeed()
        {
            // Each read of CurrentClockSpeed, ExtClock or CurrentVoltage runs a fresh lookup
            // through OzWindowsIdentifier.
            return OzWindowsIdentifier.Identifier<uint>(HWClass, "CurrentClockSpeed");
        }

        public override uint GetExtClock()
        {
            return OzWindowsIdentifier.Identifier<uint>(HWClass, "ExtClock");
        }

        public override ushort GetCurrentVoltage()
        {
            return OzWindowsIdentifier.Identifier<ushort>(HWClass, "CurrentVoltage");
        }

        public override uint GetNumberOfProcesses()
        {
            // The process count comes from the operating-system class rather than the processor
            // class.
            return OzWindowsIdentifier.Identifier<uint>("Win32_OperatingSystem", "NumberOfProcesses");
        }
    }
}
