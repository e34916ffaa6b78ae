/*
 * Disk summary tile for one drive. It combines a pie chart on the device's data set, a total/free
 * text field, and a detailed HDD panel as Content. Device.Flag works as a change marker: Update
 * redraws only when the flag is set, and clears it afterwards.
 */
using System;

namespace Ozeki
{
    public class OzGPC_HDD_Icon : OzGPC_Performance_Entry_PieChart
    {
        public event EventHandler<EventArgs> OnError;
        private void CallOnError()
        {
            // The lambda passed to Raise logs an error's message at Error level under
            // LogSourceGPC.
            OnError.Raise(this, EventArgs.Empty, (err) =>
            {
                OzLogger.Log(LogSourceGPC, LogLevel.Error, err.Message);
            });
        }


        private OzGPC_SystemData data;

        private OzSystemInformationManager_HddDevice Device;

        public OzGPC_HDD_Icon(OzSystemInformationManager_HddDevice device) : base()
        {
            Device = device;

            this.AddClass("SystemIcon");

            data = new OzGPC_SystemData(Device.HddData);
            data.SetInfo("Total: " + Device.TotalData + ", Free: " + Device.FreeData, "0", false);
            data.SystemInfo.Class = "SystemInfoLittleChart";

            this.HorizontalList.Add(data);
            this.LittleChart.Data.Data = Device.ChartDataSet;

            this.Content = new OzGPC_HDD_Performance(Device);

            // Setting the flag and calling Update(false) fills the text and content once without
            // pushing anything to the client.
            Device.Flag = true;
            Update(false);
        }

        public override void Update(bool refresh)
        {
            // Until Flag is set again, further calls do nothing.
            if (Device.Flag)
            {
                if (refresh) this.ChartUpdates();
                this.data.SetInfo("Total: " + Device.TotalData + ", Free: " + Device.FreeData, "0", refresh);

                ((OzGPC_Performance)this.Content).Update(this.UpdateEnable, refresh);

                Device.Flag = false;
            }
        }

        public override void Dispose()
        {
            if (this.IsDisposed)
                return;

            lock (SYNC)
            {
                if (this.IsDisposed)
                    return;

                if (this.data != null)
                {
                    this.data.Dispose();
                    this.data = null;
                }

                if (this.Content != null)
                {
                    this.Content.Dispose();
                    this.Content = null;
                }

                base.Dispose();
            }
        }
    }
}
