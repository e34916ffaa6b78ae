/*
 * Builds a detail panel for one disk device. It has a header with the device data in bold 24px
 * text and the name label right-aligned, then a responsive list holding a pie chart of the
 * device's chart data set and a column of info rows. Only the in-use, free and folder-size rows
 * are kept in fields, because Update rewrites just those from the device. All parts sit inside one
 * inner container, hdd_performance, added as the single child. Dispose releases the kept parts
 * under the SYNC lock.
 */
using System;

namespace Ozeki
{
    public class OzGPC_HDD_Performance:OzGPC_Performance
    {
        private OzGPC_PieChart circleChart;
        private OzSystemInformationManager_HddDevice Device;
        private OzGPC_SystemData freeData;
        private OzGPC_SystemData usedData;
        private OzGPC_SystemData folderSize;

        /// <summary>
        /// Inner container holding both the header row and the chart list; it is the only child
        /// this panel adds to itself.
        /// </summary>
        private OzGPC_Performance hdd_performance;

        /// <summary>
        /// Read once from Device.IsOurPartition in the constructor, so later partition changes are
        /// ignored; when false, folderSize stays null and Update skips it.
        /// </summary>
        private bool partitionFlag;

        public OzGPC_HDD_Performance(OzSystemInformationManager_HddDevice device)
        {
            Device = device;
            partitionFlag = Device.IsOurPartition;

            hdd_performance = new OzGPC_Performance();

            ItemDistance = "5px";

            OzGPC_Label devDatalabel = new OzGPC_Label(Device.HddData);
            devDatalabel.CSS.Text.FontWeight = OzFontWeight.Bold;
            devDatalabel.CSS.Text.FontSize = "24px";
            devDatalabel.CSSUpdate();

            OzGPC_List devDataList = new OzGPC_List();
            devDataList.Orientation = OzListItemType.Horizontal;
            devDataList.ItemDistance = "0";
            // Header split: the device data label and the name label each get half of the row.
            devDataList.Add(devDatalabel, "50%", "auto");

            var nameLabel = new OzGPC_Label(Device.NameLabel);
            nameLabel.CSS.Text.FontSize = "18px";
            // Block display at full width lets the right alignment push the name to the right edge
            // of its half.
            nameLabel.CSS.Text.TextAlign = TextAlign.Right;
            nameLabel.CSS.Box.Width = "100%";
            nameLabel.CSS.Box.Display = BoxDisplay.Block;
            nameLabel.CSSUpdate();
            devDataList.Add(nameLabel, "50%", "auto");

            hdd_performance.Add(devDataList, "100%", "auto");

            // Update never reassigns Data; it only calls Refresh on the chart.
            circleChart = new OzGPC_PieChart(null);
            circleChart.Data.Data = Device.ChartDataSet;

            OzGPC_List chartList = new OzGPC_List();
            chartList.Orientation = OzListItemType.Vertical;

            chartList.IsResponsive = true;
            chartList.CSS.Box.Width = "100%";
            chartList.CSS.Box.VerticalAlign = BoxVerticalAlign.Middle;
            chartList.CSSUpdate();

            OzGPC_List infoList = new OzGPC_List();
            infoList.ItemDistance = "5px";

            OzGPC_SystemData totaldata = new OzGPC_SystemData("Total");
            // The second SetInfo argument is the flag Update passes as refresh; construction
            // always passes false.
            totaldata.SetInfo(Device.TotalData, false);
            // Total, format and type rows use a transparent colour, while in use, free and folder
            // size each get their own RGB colour.
            OzGPC_HDD_Info totalInfo = new OzGPC_HDD_Info(totaldata, "transparent");
            infoList.Add(totalInfo);

            // Kept in a field, unlike the total row, because Update rewrites it.
            usedData = new OzGPC_SystemData("In use");
            usedData.SetInfo(Device.UsedData, false);
            OzGPC_HDD_Info usedInfo = new OzGPC_HDD_Info(usedData, "rgb(220, 77, 87)");
            infoList.Add(usedInfo);

            freeData = new OzGPC_SystemData("Free");
            freeData.SetInfo(Device.FreeData, false);
            OzGPC_HDD_Info freeInfo = new OzGPC_HDD_Info(freeData, "rgb(22, 160, 133)");
            infoList.Add(freeInfo);

            // The Ozeki folder row appears only when the device is our partition, placed between
            // Free and Format.
            if (partitionFlag)
            {
                folderSize = new OzGPC_SystemData("Ozeki");
                folderSize.SetInfo(Device.FolderSize, false);
                OzGPC_HDD_Info folderInfo = new OzGPC_HDD_Info(folderSize, "rgb(65, 131, 215)");
                infoList.Add(folderInfo);
            }

            OzGPC_SystemData formatdata = new OzGPC_SystemData("Format");
            formatdata.SetInfo(Device.FormatData, false);
            OzGPC_HDD_Info formatInfo = new OzGPC_HDD_Info(formatdata, "transparent");
            infoList.Add(formatInfo);

            OzGPC_SystemData typedata = new OzGPC_SystemData("Type");
            typedata.SetInfo(Device.TypeData, false);
            OzGPC_HDD_Info typeInfo = new OzGPC_HDD_Info(typedata, "transparent");
            infoList.Add(typeInfo);

            // Nowrap keeps each label and value on one line.
            infoList.CSS.Text.WhiteSpace = TextWhiteSpace.Nowrap;
            infoList.CSSUpdate();

            chartList.Add(circleChart, "747px", "373px");
            chartList.Add(infoList, "100%", "100%");

            hdd_performance.Add(chartList, "100%", "auto");

            this.Add(hdd_performance);
        }

        /// <summary>
        /// Only used space, free space and folder size are refreshed; total, format and type keep
        /// their values from construction. Nothing happens unless update is true.
        /// </summary>
        public override void Update(bool update, bool refresh)
        {
            if (update)
            {
                // The chart is redrawn only on refresh, while the text rows are rewritten on every
                // update with the refresh flag passed through.
                if (refresh)
                {
                    circleChart.Refresh();
                }
                usedData.SetInfo(Device.UsedData, refresh);
                freeData.SetInfo(Device.FreeData, refresh);

                // Guard needed because folderSize is null whenever partitionFlag is false.
                if (partitionFlag)
                    folderSize.SetInfo(Device.FolderSize, refresh);
            }
        }

        public override void Dispose()
        {
            // Unlocked early exit for the common already-disposed case.
            if (IsDisposed)
                return;

            lock (SYNC)
            {
                // Checked again inside the lock because another thread may have finished disposing
                // between the first check and acquiring SYNC.
                if (IsDisposed)
                    return;

                // Each field is nulled after disposal so its null check skips it if this block is
                // reached again.
                if (circleChart != null)
                {
                    circleChart.Dispose();
                    circleChart = null;
                }
                if (folderSize != null)
                {
                    folderSize.Dispose();
                    folderSize = null;
                }
                if (hdd_performance != null)
                {
                    hdd_performance.Dispose();
                    hdd_performance = null;
                }
                if (usedData != null)
                {
                    usedData.Dispose();
                    usedData = null;
                }
                if (freeData != null)
                {
                    freeData.Dispose();
                    freeData = null;
                }

                // Base disposal runs last, still inside the lock, after this class's own parts are
                // released.
                base.Dispose();
            }
        }
    }
}
