/*
 * Event data for a checkable popup menu item: the item's header text and its new checked state.
 */
using Ozeki.Libs.Ajax;
using System;

namespace Ozeki
{
    public class OzMenuItemCheckedEventArgs : EventArgs
    {
        public string Header { get; private set; }
        public bool IsChecked { get; private set; }

        public OzMenuItemCheckedEventArgs(string header, bool isChecked)
        {
            Header = header;
            IsChecked = isChecked;
        }
    }
}
