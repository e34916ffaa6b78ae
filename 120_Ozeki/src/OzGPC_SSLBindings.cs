/*
 * Shows the operating system's HTTPS/SSL bindings in a grid and keeps the grid and the system in
 * step. The constructor fills a private item manager with the bindings that
 * OzHttpSSLBindingManager lists and hands that manager to the grid. Deleting an item from that
 * manager deletes the system binding for its IP/port. The Refresh button lists the bindings again
 * and reconciles the grid by IP/port: rows missing from the fresh list are removed, new bindings
 * are added, and matching rows are updated in place. Dispose unhooks both handlers before it
 * disposes the button and the grid.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Ozeki
{
    public class OzGPC_SSLBindings : OzGPC_List
    {
        private OzItemManager<OzSSLBindingInformation> _provider;

        public OzGPC_Button RefreshBtn { get; private set; }

        public OzGPC_Grid<OzSSLBindingInformation> Grid { get; private set; }

        public OzGPC_SSLBindings()
        {
            Orientation = OzListItemType.Vertical;
            ItemDistance = "20px";
            var title = new OzGPC_SectionTitle("HTTPS/SSL certificate bindings",
                "This component lists all of the HTTPS/SSL certificate bindings in your system." +
                "Note that most of these bindings are independent of Ozeki, they are listed to give you information on how your Operating System (OS) is setup. " +
                "A binding consists of an IP - Port pair, a Hash extraction, an Application identifier and a Certificate store name. ");
            Add(title);
            _provider = new OzItemManager<OzSSLBindingInformation>();
            _provider.OnItemDeleted += Provider_OnItemDeleted;
            // The bindings are copied into a list so the whole set can be added to the manager in
            // one call.
            var bindings = new List<OzSSLBindingInformation>(OzHttpSSLBindingManager.Instance.ListBindings());
            _provider.Add(bindings);
            Grid = new OzGPC_Grid<OzSSLBindingInformation>(_provider, null, null, true);
            Grid.Display.ItemsPerPage = 200;
            RefreshBtn = new OzGPC_Button("Refresh");
            RefreshBtn.JS.OnClick += RefreshBtn_OnClick;
            Grid.ActionsButtons.Add(RefreshBtn);
            Add(Grid, "100%", "auto");
        }

        private void Provider_OnItemDeleted(object sender, OzEventArgs<OzSSLBindingInformation> e)
        {
            // The binding is deleted by endpoint alone, and this handler is how a deletion in the
            // grid reaches the system.
            OzHttpSSLBindingManager.Instance.DeleteBindings(new IPEndPoint[] { e.Item.IpPort });
        }

        private void RefreshBtn_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // Get the actual SSL bindings
            var bindings = new List<OzSSLBindingInformation>(OzHttpSSLBindingManager.Instance.ListBindings());
            // Get the bindings in the grid
            var bindingsInGrid = Grid.ItemManager.Select().Query();

            // Remove those bindings which are not in the bindings anymore from teh grid.
            var toRemove = new List<OzSSLBindingInformation>();
            foreach (var record in bindingsInGrid)
            {
                if (bindings.Find(item => item.IpPort.Equals(record.IpPort)) == null)
                {
                    toRemove.Add(record);
                }
            }
            // Removal runs first. bindingsInGrid still holds the removed records, but those
            // endpoints are absent from bindings, so the loop below never matches them.
            Grid.RemoveRecords(toRemove, true);
            // Update or add the bindings
            foreach (var record in bindings)
            {
                // The lookup uses the snapshot taken before removal, so an endpoint already shown
                // is updated rather than added a second time.
                var existingBinding = bindingsInGrid.Find(item => item.IpPort.Equals(record.IpPort));
                if (existingBinding == null)
                {
                    Grid.AddNewRecord(record, e);
                }
                else
                {
                    // The existing row's ID is reused, so the row keeps its identity while its
                    // content is replaced by the freshly listed record.
                    Grid.UpdateRecord(existingBinding.ID, record);
                }
            }
        }

        public override void Dispose()
        {
            // The check is repeated under SYNC so that two concurrent Dispose calls cannot both
            // run the cleanup.
            if (IsDisposed)
            {
                return;
            }
            lock (SYNC)
            {
                if (IsDisposed)
                {
                    return;
                }
                if (RefreshBtn != null)
                {
                    if (RefreshBtn.JS != null)
                    {
                        RefreshBtn.JS.OnClick -= RefreshBtn_OnClick;
                    }
                    RefreshBtn.Dispose();
                    RefreshBtn = null;
                }
                if (_provider != null)
                {
                    // The provider is only unhooked here, so deletions made after disposal no
                    // longer touch the system bindings.
                    _provider.OnItemDeleted -= Provider_OnItemDeleted;
                }
                if (Grid != null)
                {
                    Grid.Dispose();
                    Grid = null;
                }
                // The base class is disposed last, after this control has released its own button
                // and grid.
                base.Dispose();
            }
        }
    }
}
