using System;
using System.Collections.Generic;
using System.Management;

namespace Ozeki
{
    /// <summary>
    /// Windows-specific implementation of the CPU information provider.
    /// Retrieves CPU information by querying Windows Management Instrumentation (WMI) APIs.
    /// </summary>
    public class OzCPUInformationProvider_Windows : OzCPUInformationProvider_DotNet
    {
        /// <summary>
        /// WMI CPU information class name.
        /// </summary>
        private const string HWClass = "Win32_Processor";
        /// <summary>
        /// Constructing the instance already runs the WMI identifier query.
        /// </summary>
        public static void TakeOver()
        {
            SetInstance(new OzCPUInformationProvider_Windows());
        }
        
        /// <summary>
        /// Gets a collection of CPU core information including usage percentage and interrupt rates.
        /// </summary>
        /// <returns>
        /// A list of OzCPUCoreInfo objects containing:
        /// - Core name (processor core identifier)
        /// - Busy percentage (CPU utilization 0-100%)
        /// - Interrupt rate (interrupts per second)
        /// </returns>
        public override List<OzCPUCoreInfo> CpuCoreInfos()
        {
            //Platformspecific:
            //https://stackoverflow.com/questions/3481054/c-sharp-get-cpu-name-temp-and-usage
            List<OzCPUCoreInfo> l = new List<OzCPUCoreInfo>();

            // Formatted counters give one row per core plus a "_Total" row, all added to the list.
            ManagementObjectSearcher temperatureSearch = new ManagementObjectSearcher("select * from Win32_PerfFormattedData_PerfOS_Processor");
            foreach (ManagementObject obj in temperatureSearch.Get())
            {
                ulong busy;
                string name;
                uint interruptsPerSec;

                // Unboxing casts require the exact WMI types; a differing type throws out of this
                // method.
                busy = (ulong)(obj["PercentProcessorTime"]);
                name = (string)(obj["Name"]);
                interruptsPerSec = (uint)(obj["InterruptsPersec"]);

                l.Add(new OzCPUCoreInfo(name, busy, interruptsPerSec));
            }
            return l;

        }

        /// <summary>
        /// Initializes a new instance of OzCPUInformationProvider_Windows and initializes CPU identifiers.
        /// </summary>
        public OzCPUInformationProvider_Windows()
        {
            // Runs a WMI query in the constructor, so construction is slow and can throw.
            IdentifierInit();
        }

        /// <summary>
        /// Initializes CPU information by querying Windows Management Instrumentation (WMI) APIs.
        /// Retrieves processor ID, name, version, address width, manufacturer, clock speed, core count, and serial number.
        /// </summary>
        /// <remarks>
        /// Uses ManagementObjectSearcher to query Win32_Processor. Only the first processor instance is processed.
        /// Retrieves critical CPU metadata used in hardware identification.
        /// </remarks>
        protected override void IdentifierInit()
        {
            ManagementObjectSearcher processorSearch = new ManagementObjectSearcher("root\\CIMV2", "Select * From " + HWClass);
            // Only the first processor is read; on multi-socket machines other sockets are
            // ignored.
            foreach (ManagementObject mbo in processorSearch.Get())
            {
                ProcessorID = OzWindowsIdentifier.GetStringValue(mbo, "ProcessorId");

                Name = OzWindowsIdentifier.GetStringValue(mbo, "Name");

                Version = OzWindowsIdentifier.GetStringValue(mbo, "Version");

                AddressWidth = OzWindowsIdentifier.GetUInt16Value(mbo, "AddressWidth");

                Manufacturer = OzWindowsIdentifier.GetStringValue(mbo, "Manufacturer");

                MaxClockSpeed = OzWindowsIdentifier.GetUInt32Value(mbo, "MaxClockSpeed");

                NumberOfCores = OzWindowsIdentifier.GetUInt32Value(mbo, "NumberOfCores");

                NumberOfLogicalProcessors = OzWindowsIdentifier.GetUInt32Value(mbo, "NumberOfLogicalProcessors");

                SerialNumber = OzWindowsIdentifier.GetStringValue(mbo, "SerialNumber");
                break;
            }
        }

        /// <summary>
        /// Gets the current CPU clock speed in MHz.
        /// </summary>
        public override uint GetCurrentClockSpeed()
        {
            // Each call runs a fresh WMI query, so values reflect the moment of the call.
            return OzWindowsIdentifier.Identifier<uint>(HWClass, "CurrentClockSpeed");
        }
        
        /// <summary>
        /// Gets the external clock speed of the CPU in MHz.
        /// </summary>
        public override uint GetExtClock()
        {
            return OzWindowsIdentifier.Identifier<uint>(HWClass, "ExtClock");

        }

        /// <summary>
        /// Gets the current voltage of the CPU as reported by WMI.
        /// </summary>
        public override ushort GetCurrentVoltage()
        {
            return OzWindowsIdentifier.Identifier<ushort>(HWClass, "CurrentVoltage");
        }

        /// <summary>
        /// Gets the number of currently running processes on the system.
        /// </summary>
        /// <returns>
        /// The number of currently running processes as an unsigned integer.
        /// </returns>
        public override uint GetNumberOfProcesses()
        {
            return OzWindowsIdentifier.Identifier<uint>("Win32_OperatingSystem", "NumberOfProcesses");
        }
    }
}
