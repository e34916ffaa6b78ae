/*
 * Event data for OnPopupMenuItemChecked: the menu item's header text and its checked state, both
 * fixed at construction.
 */
namespace Ozeki
{
    public class OzMenuItemCheckedEventArgs : System.EventArgs
    {
        #region Properties

        public string Header { get; private set; }

        public bool IsChecked { get; private set; }

        #endregion


        public OzMenuItemCheckedEventArgs(string header, bool isChecked)
        {
            Header = header;
            IsChecked = isChecked;
        }
    }
}
