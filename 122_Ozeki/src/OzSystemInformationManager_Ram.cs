/*
 * Samples system and current-process memory figures on the shared OzSystemInformationManager timer
 * and keeps them as display strings plus two rolling chart series. Init must run first: it creates
 * the chart lists, captures the current process, builds the per-slot summary once and subscribes
 * CallOnUpdate to the timer. Each tick then calls SetRamData, which overwrites every string
 * property and appends one point to each chart list. Stop unsubscribes the handler but leaves the
 * last values and charts in place.
 */
using Ozeki;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Ozeki
{
    /// <summary>
    /// Holds its state in static members, so all callers share one set of readings and chart lists.
    /// </summary>
    public static class OzSystemInformationManager_Ram
    {
        private static Process Process { get; set; }

        public static List<OzChartDataSet> TotalChartDataSet { get; set; }
        public static List<OzChartDataSet> AppChartDataSet { get; set; }

        public static string MemoryData { get; private set; }
        public static string InUseData { get; private set; }
        public static string Available { get; private set; }
        public static string SlotsData { get; private set; }
        public static string SlotsTooltip { get; private set; }

        public static string CommittedData { get; private set; }
        public static string NonPagedSystemMemorySize { get; private set; }
        public static string PagedSystemMemorySize { get; private set; }
        public static string PagedSystemMemorySize64 { get; private set; }
        public static string PeakPagedMemorySize64 { get; private set; }
        public static string PeakWorkingSet64 { get; private set; }
        public static string PrivateMemorySize64 { get; private set; }
        public static string VirtualMemorySize64 { get; private set; }
        public static string WorkingSet64 { get; private set; }
        public static string PeakVirtualMemorySize64 { get; private set; }
        public static string ProcessName { get; private set; }
        public static string RamCapacityLabel { get; private set; }

        public static double TotalVisibleMemory { get; private set; }
        public static ushort SlotsCount { get; private set; }

        /// <summary>
        /// Must run before the shared timer fires, because SetRamData reads Process and adds to
        /// both chart lists without null checks.
        /// </summary>
        public static void Init()
        {
            TotalChartDataSet = new List<OzChartDataSet>();
            AppChartDataSet = new List<OzChartDataSet>();

            Process = Process.GetCurrentProcess();

            ProcessName = Process.ProcessName;
            RamCapacityLabel = OzMemoryInformationProvider.Instance.RamCapacity;
            TotalVisibleMemory = OzMemoryInformationProvider.Instance.TotalVisibleMemorySize;

            CreateSlotsData();

            OzSystemInformationManager.Timer.Elapsed += CallOnUpdate;
        }

        public static void Stop()
        {
            if (OzSystemInformationManager.Timer != null)
                OzSystemInformationManager.Timer.Elapsed -= CallOnUpdate;
        }

        /// <summary>
        /// Builds the slot text once from the memory provider's parallel lists, indexed by slot
        /// position. A slot with no entry, or a null type, zero speed or zero capacity, shows as
        /// empty. For example, SlotsCount 2 with speeds [2400, 0] gives SlotsData "1 of 2".
        /// </summary>
        private static void CreateSlotsData()
        {
            var memoryTypes = OzMemoryInformationProvider.Instance.MemoryTypes;
            var capacities = OzMemoryInformationProvider.Instance.Capacity;

            SlotsCount = OzMemoryInformationProvider.Instance.MemoryDevices;
            var speeds = OzMemoryInformationProvider.Instance.Speed;

            SlotsData = speeds.Count(x => x != 0).ToString() + " of " + SlotsCount.ToString();
            SlotsTooltip = string.Empty;
            for (int i = 0; i < SlotsCount; i++)
            {
                var type = default(object);
                if (i < memoryTypes.Count)
                    type = memoryTypes[i];

                uint speed = 0;
                if (i < speeds.Count)
                    speed = speeds[i];

                ulong capacity = 0;
                if (i < capacities.Count)
                    capacity = capacities[i];

                if (type != null && speed != 0 && capacity != 0)
                {
                    SlotsTooltip += $"Slot {i + 1}: {OzMemoryInformationProvider.Convert(capacity, ConversionRatio.Mega) / 1024:0.0} GB, {speed} MHz";
                }
                else
                {
                    SlotsTooltip += $"Slot {i + 1}: empty";
                }

                // Puts the separator only between slots, so the tooltip does not end with one.
                if (i < SlotsCount - 1)
                {
                    SlotsTooltip += $" <br/> ";
                }
            }
        }

        /// <summary>
        /// Set while an update runs, so a tick that arrives meanwhile returns without sampling.
        /// </summary>
        private static bool flag = false;
        private static void CallOnUpdate(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (flag)
                return;
            flag = true;
            try
            {
                SetRamData();
            }
            finally
            {
                flag = false;
            }
        }

        private static void SetRamData()
        {
            var TotalVisibleMemoryGB = Math.Round(OzMemoryInformationProvider.Convert(OzMemoryInformationProvider.Instance.TotalVisibleMemorySize, ConversionRatio.Mega), 2);
            var FreePhysicalMemory = OzMemoryInformationProvider.Convert(OzMemoryInformationProvider.Instance.FreePhysicalMemory(), ConversionRatio.Mega);
            // Gives the used share of physical memory as a percentage. For example, a total of 16
            // with 4 free gives 75.
            var UsedRemRounded = Math.Round(Math.Round(TotalVisibleMemoryGB - FreePhysicalMemory, 2) / TotalVisibleMemoryGB * 100, 2);
            MemoryData = $"{UsedRemRounded}%";

            // Refreshes the cached process values so the reads below reflect this tick and not
            // Init.
            Process.Refresh();

            // WorkingSet64 / 1024 is long division and truncates before the result is divided by
            // the double TotalVisibleMemory.
            var WorkingSet64Percentage = Math.Round(Process.WorkingSet64 / 1024 / TotalVisibleMemory * 100, 2);
            NonPagedSystemMemorySize = Convert(Process.NonpagedSystemMemorySize64);
            PagedSystemMemorySize = Convert(Process.PagedMemorySize64);
            PagedSystemMemorySize64 = Convert(Process.PagedSystemMemorySize64);
            PeakPagedMemorySize64 = Convert(Process.PeakPagedMemorySize64);
            PeakVirtualMemorySize64 = Convert(Process.PeakVirtualMemorySize64);
            PeakWorkingSet64 = Convert(Process.PeakWorkingSet64);
            PrivateMemorySize64 = Convert(Process.PrivateMemorySize64);
            VirtualMemorySize64 = Convert(Process.VirtualMemorySize64);
            WorkingSet64 = Convert(Process.WorkingSet64) + " ( " + WorkingSet64Percentage + " %)";

            var totalVisibleMemorySizeInGiB = OzMemoryInformationProvider.Convert(OzMemoryInformationProvider.Instance.TotalVisibleMemorySize, ConversionRatio.Mega);
            // Derives the used amount from the rounded percentage, so InUseData and Available add
            // up to the total within rounding. For example, a total of 16 at 75 percent gives 12
            // in use and 4 available.
            var usedMemory = Math.Round((totalVisibleMemorySizeInGiB / 100) * UsedRemRounded, 4);
            InUseData = usedMemory + " GB";
            Available = Math.Round(totalVisibleMemorySizeInGiB - usedMemory, 4) + " GB";

            var FreeVirtualMemory = Math.Round(OzMemoryInformationProvider.Convert(OzMemoryInformationProvider.Instance.FreeVirtualMemory(), ConversionRatio.Mega), 4);
            var TotalVirtualMemory = Math.Round(OzMemoryInformationProvider.Convert(OzMemoryInformationProvider.Instance.TotalVirtualMemorySize, ConversionRatio.Mega), 4);
            // Committed is total virtual memory minus free virtual memory.
            var committed = Math.Round(TotalVirtualMemory - FreeVirtualMemory, 4);
            CommittedData = committed + "/" + TotalVirtualMemory + " GB";

            AddToDataSet(TotalChartDataSet, new OzChartDataSet(string.Empty, UsedRemRounded));
            AddToDataSet(AppChartDataSet, new OzChartDataSet(string.Empty, WorkingSet64Percentage));
        }

        public static string Convert(long value)
        {
            return CyneTraStrings.ReadableFileSize(value);
        }

        /// <summary>
        /// Drops at most one oldest point per call, and only when Count already exceeds
        /// ChartMaxCount, so each list settles at ChartMaxCount + 1 entries. For example, with a
        /// maximum of 60, a list of 61 loses one entry and gains one.
        /// </summary>
        private static void AddToDataSet(List<OzChartDataSet> dataset, OzChartDataSet data)
        {
            if (data != null)
            {
                // Count is read outside the lock, and the removal and the add each take the lock
                // separately.
                if (dataset.Count > OzSystemInformationManager.ChartMaxCount)
                    lock (dataset)
                        dataset.RemoveAt(0);

                lock (dataset)
                    dataset.Add(data);
            }
        }
    }
}
