/*
 * Builds the panel for one Ethernet interface. It has a title row with the interface name and
 * description, a Kbps line chart bound to the device's chart data set, a block of address and
 * speed fields, and two legend rows with colored swatches. Update refreshes the upload and
 * download labels from the device's current speeds and pushes the chart to the client when asked.
 * Dispose releases the two speed labels and the chart, the parts that Update writes to.
 */
namespace Ozeki
{
    public class OzGPC_Ethernet_Device_Performance : OzGPC_Performance
    {
        private OzGPC_Label upload;
        private OzGPC_Label download;

        private OzGPC_LineChart lineChart;
        private OzSystemInformationManager_EthernetDevice Device;

        public OzGPC_Ethernet_Device_Performance(OzSystemInformationManager_EthernetDevice device)
        {
            this.CSS.Box.Width = "100%";
            this.CSSUpdate();

            this.Device = device;

            this.ItemDistance = "5px";

            // The title uses the device's interface name label, and the description sits in its
            // own list beside it.
            var TitleLabel = new OzGPC_Label(Device.InterFacaNameLabel);
            TitleLabel.Class = "ChartTitle";
            var Description = new OzGPC_Label(Device.InterfaceDescriptionLabel);
            Description.Class = "SysName";

            var ipaddress = new OzGPC_SystemData("IP address");
            var dnsaddress = new OzGPC_SystemData("DNS address");
            var gatewayaddress = new OzGPC_SystemData("Gateway address");
            var netmask = new OzGPC_SystemData("Net mask");
            var maxspeed = new OzGPC_SystemData("Max speed");

            // Max speed is always filled. The four address fields are filled only for an
            // IsInterNetwork device and stay empty otherwise.
            maxspeed.SetInfo(Device.Maxspeed, false);

            if (Device.IsInterNetwork)
            {
                ipaddress.SetInfo(Device.IpAddress, false);
                dnsaddress.SetInfo(Device.DnsAddress, false);
                gatewayaddress.SetInfo(Device.Gateway, false);
                netmask.SetInfo(Device.Subnet, false);
            }

            var labelcontainer = new OzGPC_List() { ItemDistance = "5px" };
            labelcontainer.Add(Description);
            var horizontal = new OzGPC_List() { Orientation = OzListItemType.Horizontal, ItemDistance = "0" };
            horizontal.AddClass("ChartTitleList");
            horizontal.Add(TitleLabel);
            horizontal.Add(labelcontainer);

            this.Add(horizontal, "100%", "auto");

            var Color = new LineChartColor();
            Color.Gradient = new OzChartGradientColor(OzColor.Transparent, OzColor.Red);

            var UpperColor = Color;

            var ChartData = new LineChartData();
            // The scale starts at zero, MaxCount comes from the shared ChartMaxCount setting,
            // values are labelled in Kbps, and tooltips are off.
            ChartData.Options.ScaleStartValue = 0;
            ChartData.MaxCount = OzSystemInformationManager.ChartMaxCount;
            ChartData.Options.ScaleLabel = " Kbps";
            ChartData.Options.ShowTooltips = false;
            // The first series color's gradient is made to start transparent, and the red gradient
            // from Color is appended as the second color.
            ChartData.Color[0].Gradient.From = OzColor.Transparent;
            ChartData.Color.Add(UpperColor);

            lineChart = new OzGPC_LineChart(ChartData);
            lineChart.Data.SetData(this.Device.ChartDataSet);

            // The chart is a fixed 1000x300 pixels, placed in a full-width slot.
            lineChart.CSS.Box.Width = "1000px";
            lineChart.CSS.Box.Height = "300px";
            lineChart.CSSUpdate();

            this.Add(lineChart, "100%", "auto");

            var SystemDataList = new OzGPC_List();
            SystemDataList.Class = "SystemDataList";
            SystemDataList.CSS.Box.MarginBottom = "15px";
            SystemDataList.CSS.Box.Display = BoxDisplay.Table_Cell;
            SystemDataList.CSSUpdate();



            var legendHorizontal = new OzGPC_List { Orientation = OzListItemType.Horizontal, ItemDistance = "15px" };
            var uploadHorizontal = new OzGPC_List { Orientation = OzListItemType.Horizontal, ItemDistance = "15px" };
            var LabalList = new OzGPC_List() { ItemDistance = "5px" };
            var Upcircle = new OzGPC_Span();
            download = new OzGPC_Label("Download speed");
            var Downcircle = new OzGPC_Span();

            upload = new OzGPC_Label("Upload speed");

            // Swatches are paired by placement, not by name. Downcircle gets the (15,120,145)
            // color and sits before the upload label; Upcircle gets the (255,80,80) color and sits
            // before the download label.
            LabelSetStyles(ref upload, ref Downcircle, OzColor.FromArgb(15, 120, 145));
            LabelSetStyles(ref download, ref Upcircle, OzColor.FromArgb(255, 80, 80));

            legendHorizontal.Add(Upcircle);
            legendHorizontal.Add(download);
            uploadHorizontal.Add(Downcircle);
            uploadHorizontal.Add(upload);

            var SystemDataList1 = new OzGPC_List { Orientation = OzListItemType.Horizontal };
            var SystemDataList2 = new OzGPC_List { Orientation = OzListItemType.Horizontal };

            // Each field with no text is disposed and dropped, and the rest fill two rows. IP, DNS
            // and gateway go in the first row; net mask and max speed go in the second. For a
            // device that is not IsInterNetwork, only max speed can appear.
            if (ipaddress.IsInfoNotEmpty())
                SystemDataList1.Add(ipaddress);
            else
            {
                ipaddress.Dispose();
                ipaddress = null;
            }
            if (dnsaddress.IsInfoNotEmpty())
                SystemDataList1.Add(dnsaddress);
            else
            {
                dnsaddress.Dispose();
                dnsaddress = null;
            }
            if (gatewayaddress.IsInfoNotEmpty())
                SystemDataList1.Add(gatewayaddress);
            else
            {
                gatewayaddress.Dispose();
                gatewayaddress = null;
            }
            if (netmask.IsInfoNotEmpty())
                SystemDataList2.Add(netmask);
            else
            {
                netmask.Dispose();
                netmask = null;
            }
            if (maxspeed.IsInfoNotEmpty())
                SystemDataList2.Add(maxspeed);
            else
            {
                maxspeed.Dispose();
                maxspeed = null;
            }

            SystemDataList.Add(SystemDataList1);
            SystemDataList.Add(SystemDataList2);

            SystemDataList.CSS.Box.Height = "auto";
            SystemDataList.CSSUpdate();

            uploadHorizontal.CSS.Box.Height = "auto";
            uploadHorizontal.CSSUpdate();

            legendHorizontal.CSS.Box.Height = "auto";
            legendHorizontal.CSSUpdate();

            LabalList.Add(SystemDataList);
            LabalList.Add(uploadHorizontal);
            LabalList.Add(legendHorizontal);

            this.Add(LabalList);
        }

        /// <summary>
        /// Makes the label bold with auto top and bottom margins, and turns the span into an 80x40
        /// pixel swatch of the given color. Only the span's CSS is pushed with CSSUpdate here.
        /// </summary>
        private void LabelSetStyles(ref OzGPC_Label label, ref OzGPC_Span swatch, OzColor color)
        {
            label.Bold = true;
            label.CSS.Box.MarginBottom = "auto";
            label.CSS.Box.MarginTop = "auto";
            swatch.CSS.Background.Color = color;
            swatch.CSS.Box.Width = "80px";
            swatch.CSS.Box.Height = "40px";
            swatch.CSSUpdate();
        }

        /// <summary>
        /// Does nothing when update is false. Label texts are rebuilt from UpSpeed and DownSpeed;
        /// for example, UpSpeed 120 gives "Upload speed (120 Kbps)". A label is changed, and
        /// refreshed when refresh is true, only if its text differs. The chart is refreshed
        /// whenever refresh is true.
        /// </summary>
        public override void Update(bool update, bool refresh)
        {
            if (!update)
                return;

            string uploadLabelText = "Upload speed (" + Device.UpSpeed + " Kbps)";
            string downloadLabelText = "Download speed (" + Device.DownSpeed + " Kbps)";
            if (upload.Text != uploadLabelText)
            {
                upload.Text = uploadLabelText;
                if (refresh) upload.Refresh();
            }
            if (download.Text != downloadLabelText)
            {
                download.Text = downloadLabelText;
                if (refresh) download.Refresh();
            }

            if (refresh) lineChart.Refresh();
        }

        public override void Dispose()
        {
            // IsDisposed is checked before and again inside the lock, so a caller that waited
            // returns if another one already disposed the panel.
            if (this.IsDisposed)
                return;

            lock (SYNC)
            {
                if (this.IsDisposed)
                    return;

                if (upload != null)
                {
                    upload.Dispose();
                    upload = null;
                }

                if (download != null)
                {
                    download.Dispose();
                    download = null;
                }

                if (lineChart != null)
                {
                    lineChart.Dispose();
                    lineChart = null;
                }

                base.Dispose();
            }
        }
    }
}
