/*
 * Fills the hardware table from the CPU and memory information providers. It adds a CPU section
 * with name, cores, ID, serial number and address width. A memory section follows with slot
 * counts, one line per populated slot and the total. The table is added to the list only after
 * every row is in it.
 */
using Ozeki.Ext.Diagnostics;

namespace Ozeki
{
    public class OzGPC_Environment_Hardware : OzGPC_Environment_HSBase
    {
        public OzGPC_Environment_Hardware() : base()
        {
            _table.AddRow(GetHeaderRow("CPU"));

            TryAddRow("Name", OzCPUInformationProvider.Instance.Name);

            // A number never formats to an empty string, so the Cores and Address Width rows
            // always appear.
            TryAddRow("Cores", OzCPUInformationProvider.Instance.NumberOfCores.ToString());

            TryAddRow("ID", OzCPUInformationProvider.Instance.ProcessorID);

            TryAddRow("Serial Number", OzCPUInformationProvider.Instance.SerialNumber);

            TryAddRow("Address Width", OzCPUInformationProvider.Instance.AddressWidth.ToString());

            _table.AddRow(GetHeaderRow("Memory"));

            AddMemoryInfo();

            this.Add(_table);
        }

        private void AddMemoryInfo()
        {
            ushort MemoryDevices = OzMemoryInformationProvider.Instance.MemoryDevices;
            var Speed = OzMemoryInformationProvider.Instance.Speed;
            var Capacity = OzMemoryInformationProvider.Instance.Capacity;

            TryAddRow("Name", OzMemoryInformationProvider.Instance.Name);

            TryAddRow("Slots", MemoryDevices.ToString());

            // Speed.Count is read only after the null check, so a null Speed skips this row.
            if (Speed != null)
            {
                int usedSlots = Speed.Count;
                TryAddRow("Used slot", usedSlots.ToString());
            }

            var Types = OzMemoryInformationProvider.Instance.MemoryTypes;

            // Slots run from 0 to MemoryDevices-1, and each list is read only when it is long
            // enough. A slot missing from Types, Speed or Capacity keeps its null or zero default
            // and fails the check below, so it gets no row.
            for (int i = 0; i < MemoryDevices; i++)
            {
                object memoryType = null;
                if (i < Types.Count)
                {
                    memoryType = Types[i];
                }

                uint memorySpeed = 0;
                if (Speed != null && i < Speed.Count)
                {
                    memorySpeed = Speed[i];
                }

                ulong memoryCapacity = 0;
                if (i < Capacity.Count)
                {
                    memoryCapacity = Capacity[i];
                }

                if (memoryType != null && memorySpeed != 0 && memoryCapacity != 0)
                {

                    // The converted capacity is divided by 1024 and shown with one decimal. For i
                    // = 0, a converted value of 8192 and a speed of 2400 give the row "Slot 1"
                    // reading "8.0 GB, 2400 MHz " plus the type name.
                    var info2 = (OzMemoryInformationProvider.Convert(memoryCapacity, ConversionRatio.Mega) / 1024d).ToString("0.0") + " GB, ";
                    info2 += memorySpeed + " MHz " + OzA_NiceTypeName.Get(Types[i]);

                    TryAddRow("Slot " + (i + 1).ToString(), info2);
                }
            }

            TryAddRow("Total", OzMemoryInformationProvider.Instance.RamCapacity);
        }
    }
}
