/*
 * Ethernet summary tile. Its small line chart is bound to the first network interface's data set,
 * and its data field shows that interface's send and receive speeds. When a network adapter
 * changes, it reloads the interfaces, rebinds the chart and regenerates the per-interface panels
 * in Content. Dispose removes that listener.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_Ethernet_Icon : OzGPC_PerformanceEntry_LineChart
    {
        private OzGPC_SystemData data;
        private OzSystemInformationManager_EthernetDevice _primaryInterface;

        public OzGPC_Ethernet_Icon() : base()
        {
            // When the watcher instance is null, adapter changes are not tracked.
            if (OzPnPDeviceWatcher_Wrapper.Instance != null)
            {
                OzPnPDeviceWatcher_Wrapper.Instance.OnNetworkAdapterChanged += OzPnPDeviceWatcher_OnNetworkAdapterChanged;
            }

            this.Class += " SystemIcon";
            this.LineChart.CSS.Background.Image = "url(\'GridBehindGraph_icon.svg\')";
            this.LineChart.CSSUpdate();

            var UpperColor = new LineChartColor();
            UpperColor.Gradient = new OzChartGradientColor(OzColor.Transparent, OzColor.Red);

            this.LineChart.Data.Color.Add(UpperColor);
            SetLittleChartSet(false);

            this.data = new OzGPC_SystemData("Network");
            this.data.SystemInfo.Class = "SystemInfoLittleChart";

            HorizontalList.Add(this.data);

            this.Content = new OzGPC_Ethernet_Performance();
        }

        private void SetLittleChartSet(bool refresh)
        {
            // Only the first interface feeds the small chart. With no interfaces,
            // _primaryInterface keeps its previous value and the chart is left as it is.
            List<OzSystemInformationManager_EthernetDevice> interfaces = OzSystemInformationManager_Ethernet.GetInterfaces();

            if (interfaces != null && interfaces.Count > 0)
            {
                _primaryInterface = interfaces[0];

                LineChart.Data.SetData(_primaryInterface.ChartDataSet);

                if (refresh) LineChart.Refresh();
            }
        }

        private void OzPnPDeviceWatcher_OnNetworkAdapterChanged(object sender, OzPnPArgs e)
        {
            // Interfaces are reloaded and the Ethernet information is re-initialized before the
            // chart and panels are rebuilt, so both read the new adapter list.
            OzNetworkInterfaceManager.Instance.ReloadInterfaces();
            OzSystemInformationManager_Ethernet.Init();

            SetLittleChartSet(true);

            (Content as OzGPC_Ethernet_Performance).GenerateItems();
        }

        public override void Update(bool refresh)
        {
            if (_primaryInterface != null)
            {
                // For UpSpeed 40 and DownSpeed 300, the text reads "S: 40 Kbps, R: 300 Kbps".
                data.SetInfo("S: " + _primaryInterface.UpSpeed +
                    " Kbps, R: " + _primaryInterface.DownSpeed + " Kbps", "0", refresh);

                if (refresh) ChartUpdate();

                (Content as OzGPC_Performance).Update(UpdateEnable, refresh);
            }
            else
            {
                data.SetInfo("Primary interface is not available.", refresh);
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

                // The handler is removed so the watcher no longer holds this tile or calls into it
                // after disposal.
                if (OzPnPDeviceWatcher_Wrapper.Instance != null)
                {
                    OzPnPDeviceWatcher_Wrapper.Instance.OnNetworkAdapterChanged -= OzPnPDeviceWatcher_OnNetworkAdapterChanged;
                }

                if (data != null)
                {
                    data.Dispose();
                    data = null;
                }

                base.Dispose();
            }
        }

    }
}
