/*
 * Holds data for a navigation panel. The event arguments carry a selected index, with or without
 * the originating request, and each tab entry records that index for one browser tab.
 */
using System;

namespace Ozeki
{
    public class NavigationPanelEventArgs : OzAjaxUpdateArgs
    {
        public int SelectedIndex { get; private set; }

        public NavigationPanelEventArgs(OzHttpRequestParams request, int selectedIndex) : base(request)
        {
            this.SelectedIndex = selectedIndex;
        }

        public NavigationPanelEventArgs(int selectedIndex)
        {
            this.SelectedIndex = selectedIndex;
        }
    }

    public class OzNavPanelTabEntry
    {
        public string BrowserTabID;
        public int SelectedIndex;
        public DateTime LastUpdated;

        public OzNavPanelTabEntry(string browserTabID, int selected)
        {
            BrowserTabID = browserTabID;
            SelectedIndex = selected;
            // Stamped with local time when the entry is constructed; nothing shown here updates it
            // afterwards.
            LastUpdated = DateTime.Now;
        }
    }
}
