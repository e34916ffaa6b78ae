/*
 * Holds one performance panel per Ethernet interface inside a container. devicelist points at the
 * same panels so Update can reach them. GenerateTabs rebuilds both from the current interface
 * list; GenerateItems does the same and then refreshes the container on the client.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_Ethernet_Performance : OzGPC_Performance
    {
        private List<OzGPC_Ethernet_Device_Performance> devicelist;
        private OzGPC_Container container;

        public OzGPC_Ethernet_Performance()
        {
            this.CSS.Box.Width = "100%";
            this.CSSUpdate();

            container = new OzGPC_Container();

            GenerateTabs();

            this.Add(this.container, "100%", "auto");
        }

        public void GenerateItems()
        {
            GenerateTabs();
            container.Refresh();
        }

        private void DeviceListDispose()
        {
            if (devicelist != null)
            {
                foreach (OzGPC_Ethernet_Device_Performance entry in devicelist)
                {
                    entry.Dispose();
                }
                devicelist.Clear();
                devicelist = null;
            }
        }

        private void GenerateTabs()
        {
            // Old panels are disposed before new ones are made. They also sit inside the old
            // container content that is disposed below, and the IsDisposed check in their Dispose
            // makes that second call return early.
            DeviceListDispose();
            devicelist = new List<OzGPC_Ethernet_Device_Performance>();

            List<OzSystemInformationManager_EthernetDevice> interfaces = OzSystemInformationManager_Ethernet.GetInterfaces();

            // With no interfaces, the container is emptied and devicelist stays empty, so Update
            // does nothing.
            if (interfaces == null || interfaces.Count == 0)
            {
                DisposeContainerContent();
                return;
            }

            // With several interfaces, each one gets a full-page tab named in list order:
            // Interface 1, Interface 2 and so on. A single interface is shown directly, without
            // tabs.
            if (interfaces.Count > 1)
            {
                OzGPC_TabControl TabControl = new OzGPC_TabControl();
                TabControl.TabStyle = OzGPC_TabControl.TabControlStyle.Fullpage;
                TabControl.CSS.Box.Width = "100%";
                TabControl.CSSUpdate();

                int i = 1;
                foreach (OzSystemInformationManager_EthernetDevice interFace in interfaces)
                {
                    OzGPC_Ethernet_Device_Performance ozDevice = new OzGPC_Ethernet_Device_Performance(interFace);
                    this.devicelist.Add(ozDevice);
                    TabControl.AddTab(new OzGPC_TabItem("Interface " + i.ToString(), ozDevice));
                    i++;
                }
                // The old content is disposed only after the new tab control is built, right
                // before the tab control replaces it.
                DisposeContainerContent();
                container.Content = TabControl;
            }
            else
            {
                DisposeContainerContent();
                OzGPC_Ethernet_Device_Performance device = new OzGPC_Ethernet_Device_Performance(interfaces[0]);
                this.devicelist.Add(device);
                container.Content = device;
            }
        }

        private void DisposeContainerContent()
        {
            if (container != null && container.Content != null)
            {
                container.Content.Dispose();
                container.Content = null;
            }
        }

        public override void Update(bool update, bool refresh)
        {
            // Each panel receives the same update and refresh flags.
            foreach (OzGPC_Ethernet_Device_Performance entry in this.devicelist)
            {
                entry.Update(update, refresh);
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

                // The container is disposed first, then DeviceListDispose runs. Panels already
                // disposed with the container return early on that second call.
                if (container != null)
                {
                    container.Dispose();
                    container = null;
                }

                DeviceListDispose();

                base.Dispose();
            }
        }
    }
}
