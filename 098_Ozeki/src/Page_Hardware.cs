/*
 * Hardware page: it lists CPU, RAM and Ethernet entries, followed by one entry per disk. It does
 * this only when diagnostics are enabled. The disk entries live in hddList, which pairs each disk
 * icon with its navigation node. They are rebuilt whenever the disk manager reports a device
 * change, and removed one by one when an icon raises an error. Dispose unhooks both kinds of
 * handler and releases the disk icons and nodes before the base page is disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Ozeki.Admin;
using Ozeki.Admin.Status;
using Ozeki.ApplicationFramework;
using Ozeki.BasicControls;
using Ozeki.Gui;
using Ozeki.Libs.Ajax;
using Ozeki.Libs.Plot;
using Ozeki.Terminal;


namespace Ozeki
{
    public class Page_Hardware : Page_SystemInformation_Base
    {
		public Page_Hardware()
        {
			addHardwarePerformance();
		}

		private void addHardwarePerformance()
        {
			// With diagnostics off the page stays empty and hddList stays null, which is why
			// disposeHdd tests hddList for null.
			if (!OzFeatureMyComputer.EnableDiagnostics)
				return;

			AddPerformanceEntry(new OzGPC_CPU_Icon(), true);
			AddPerformanceEntry(new OzGPC_Ram_Icon(), true);
			AddPerformanceEntry(new OzGPC_Ethernet_Icon(), true);

			// The disk list is built last, after the three fixed entries, so that it can insert
			// its nodes after them.
			CreateHDDList();
		}

        public override void Dispose()
        {
			disposeHdd();
			base.Dispose();
        }

        private void disposeHdd()
        {
			// Unsubscribes from device changes first, so a change arriving during disposal does
			// not rebuild a list that is being torn down.
			OzSystemInformationManager_Hdd.OnDevicesChanged -= OzHDDInformation_OnDriversChanged;
			if (hddList != null)
			{
				foreach (var item in hddList)
				{
					if (item.Key != null)
					{
						item.Key.OnError -= Hddicon_OnError;
						item.Key.Dispose();
					}
					if (item.Value != null)
					{
						item.Value.Dispose();
					}
				}
				hddList.Clear();
				hddList = null;
			}
		}

		/// <summary>
		/// Maps each disk icon to the navigation node it was inserted as; it is used to find the
		/// node again when the icon is removed.
		/// </summary>
		ConcurrentDictionary<OzGPC_HDD_Icon, OzGPC_NavigationPanelNode> hddList;
		private void CreateHDDList()
        {
			hddList = new ConcurrentDictionary<OzGPC_HDD_Icon, OzGPC_NavigationPanelNode>();
			OzSystemInformationManager_Hdd.OnDevicesChanged += OzHDDInformation_OnDriversChanged;
			GetHDDInfos();
		}

        private void OzHDDInformation_OnDriversChanged(object sender, EventArgs e)
        {
            // Every current disk entry is removed before the dictionary is cleared. The list is
            // then rebuilt from the manager's current devices, and the first node is selected.
            foreach (var item in hddList.Keys)
            {
                if (item != null)
                {
					RemoveHDD(item);
				}
            }
			hddList.Clear();
			GetHDDInfos();

			SelectNode(Nodes[0]);
		}

        /// <summary>
        /// Looks up the node through hddList without removing the pair. Hddicon_OnError therefore
        /// calls this before TryRemove: if the pair were removed first, the lookup would find
        /// nothing and the node would stay on the page.
        /// </summary>
        private void RemoveHDD(OzGPC_HDD_Icon icon)
        {
			icon.OnError -= Hddicon_OnError;
			_performanceIcons.Remove(icon);

			OzGPC_NavigationPanelNode node;
			hddList.TryGetValue(icon, out node);
			if (node != null)
			{
				RemoveNode(node);
				Refresh();
			}
		}

        private void GetHDDInfos()
        {
			var list = OzSystemInformationManager_Hdd.Devices;
			if (list == null) return;
			// Disk nodes start at position 3, after the CPU, RAM and Ethernet entries. For
			// example, two disks go in at positions 3 and 4.
			int index = 3;
			foreach (var item in list)
			{
				var icon = new OzGPC_HDD_Icon(item);
				icon.UpdateEnable = true;
				icon.OnError += Hddicon_OnError;
				var node = new OzGPC_NavigationPanelNode(icon, icon.Content);

				// If TryAdd fails, the icon is not tracked and not inserted, and index is not
				// increased.
				if (hddList.TryAdd(icon, node))
				{
					_performanceIcons.Add(icon);
					InsertNode(node, index);
					index++;
				}
			}
			Refresh();
		}

        private void Hddicon_OnError(object sender, EventArgs e)
        {
			// Removes the failing icon's node from the page, then drops its pair from hddList.
			var icon = sender as OzGPC_HDD_Icon;
			RemoveHDD(icon);

			OzGPC_NavigationPanelNode node;
			hddList.TryRemove(icon, out node);
			node = null;

		}
    }
}
