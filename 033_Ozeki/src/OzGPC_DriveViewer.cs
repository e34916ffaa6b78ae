/*
 * Shows a device's drives as a horizontal row of drive tiles inside a borderless group box. Init
 * queries the device once and makes a tile for each item typed Drive, then subscribes to the
 * device's add and delete events. Both handlers find existing tiles by comparing each tile's Drive
 * with the event's item: add skips an item that already has a tile or is not a drive, and delete
 * removes every tile bound to the item. Dispose removes both subscriptions before the base
 * cleanup.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzGPC_DriveViewer : OzGPC_GroupBox
    {

        OzFM_Device _device;

        Page_FileManager_Home _home;


        public OzGPC_DriveViewer(Page_FileManager_Home home, OzFM_Device device)
        {
            _home = home;
            Init(device);
        }

        /// <summary>
        /// The count in the title is of every item the query returned, including those skipped by
        /// the type check, and the add and delete handlers never update it.
        /// </summary>
        private void Init(OzFM_Device device)
        {
            _device = device;
            _device.OnItemAdded += _device_OnItemAdded;
            _device.OnItemDeleted += _device_OnItemDeleted;

            CSS.Border.Border = "none";
            CSSUpdate();

            OzGPC_List list = new OzGPC_List()
            {
                Orientation = OzListItemType.Horizontal
            };

            List<OzFM> drives = device.Select().Query();
            foreach (var item in drives)
            {
                if (item.Type != OzFM_ItemType.Drive)
                    continue;

                list.Add(new OzGPC_Drive(item, _home));
            }

            Title = new OzGPC_Label("Devices and drives (" + drives.Count + ")");
            Content = list;
            Info = GroupBoxInfo.UpDown;
        }

        /// <summary>
        /// Collects the matching tiles first and then removes each from the list, refreshing the
        /// list only once at the end.
        /// </summary>
        private void _device_OnItemDeleted(object sender, OzEventArgs<OzFM> e)
        {
            List<OzGPC> drives = RemoveItems(e.Item);

            if (drives == null)
                return;

            OzGPC_List content = Content as OzGPC_List;

            foreach (var item in drives)
            {
                content.Remove(item, true);
            }

            content.Refresh();
        }

        /// <summary>
        /// Leaves the list alone for an item that already has a tile, a null item, a non-drive
        /// item, or content that is not a list; otherwise it appends one tile and refreshes.
        /// </summary>
        private void _device_OnItemAdded(object sender, OzEventArgs<OzFM> e)
        {
            if (isRegisteredDrive(e.Item))
                return;

            OzGPC_List content = Content as OzGPC_List;
            if (content == null)
                return;

            OzFM item = e.Item;
            if (item == null)
                return;

            if (item.Type != OzFM_ItemType.Drive)
                return;

            content.Add(new OzGPC_Drive(item, _home));
            content.Refresh();
        }

        /// <summary>
        /// Despite its name, it only collects the tiles bound to the item without removing them. It
        /// searches ItemsCopy and materialises the result with ToList, so the caller can then
        /// remove tiles from the live list without changing the sequence it is iterating.
        /// </summary>
        private List<OzGPC> RemoveItems(OzFM e)
        {
            if (e==null)
                return null;

            OzGPC_List list = Content as OzGPC_List;
            if (list == null)
                return null;

            var res = from x in list.ItemsCopy
                      let drive = x as OzGPC_Drive
                      where drive != null && drive.Drive == e
                      select x;

            if (res == null)
                return null;

            return res.ToList();
        }

        /// <summary>
        /// True when some tile in the current list already shows this item; a non-list Content
        /// counts as not registered.
        /// </summary>
        private bool isRegisteredDrive(OzFM x)
        {
            OzGPC_List items = Content as OzGPC_List;

            if (items == null)
                return false;

            return items.ItemsCopy.Exists(y =>
            {
                OzGPC_Drive drive = y as OzGPC_Drive;
                return drive != null && drive.Drive == x;
            });
        }

        public override void Dispose()
        {
            if (IsDisposed) return;
            lock (SYNC)
            {
                if (_device != null)
                {
                    _device.OnItemAdded -= _device_OnItemAdded;
                    _device.OnItemDeleted -= _device_OnItemDeleted;
                }
                
                base.Dispose();
            }
        }
    }
}
