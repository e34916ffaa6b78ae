using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// The desktop of a user: an icon for each shortcut of the user's OzDesktop, and the
    /// recycle bin. Shortcuts added later appear at once.
    /// </summary>
    public class OzGPC_Desktop : OzGPC_List
    {
        private readonly string _userID;
        private OzDesktop _desktop;

        public OzGPC_Desktop(string userID)
        {
            _userID = userID;
            Orientation = OzListItemType.Horizontal_Flex;
            AddClass("OzDesktop");
            ItemDistance = "10px";
        }

        /// <summary>
        /// The icons are built when the desktop is first shown: a new desktop gets its apps'
        /// shortcuts after this component is made, without an event.
        /// </summary>
        protected override void IndexOnce(OzHttpRequestParams r)
        {
            Reset();
        }

        /// <summary>
        /// Builds the icons again from the user's desktop.
        /// </summary>
        public void Reset()
        {
            unsubscribe();
            Clear(true);

            _desktop = OzDesktopManager.Instance[_userID];
            if (_desktop == null)
            {
                Refresh();
                return;
            }

            foreach (OzDesktopShortcut shortcut in _desktop.FilesCopy)
                Add(new OzGPC_DesktopIcon(shortcut, false));
            Add(new OzGPC_DesktopRecycleBin(_desktop, false));

            _desktop.OnAddShortcut += desktop_OnAddShortcut;
            _desktop.OnRestore += desktop_OnRestore;
            Refresh();
        }

        private void desktop_OnAddShortcut(object sender, OzDesktopShorcutAddEventArgs e)
        {
            if (IsDisposed || e?.Shortcut == null)
                return;
            Insert(Math.Max(0, Count - 1), new OzGPC_DesktopIcon(e.Shortcut, false));
            Refresh();
        }

        private void desktop_OnRestore(object sender, OzEventArgs<OzDesktopShortcut> e)
        {
            if (IsDisposed)
                return;
            Reset();
        }

        private void unsubscribe()
        {
            if (_desktop == null)
                return;
            _desktop.OnAddShortcut -= desktop_OnAddShortcut;
            _desktop.OnRestore -= desktop_OnRestore;
            _desktop = null;
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;
            unsubscribe();
            base.Dispose();
        }
    }
}
