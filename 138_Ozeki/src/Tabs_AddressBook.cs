namespace Ozeki
{
    /// <summary>
    /// Single-tab control hosting the address book manager page, sized to fill its parent.
    /// </summary>
    public class Tabs_AddressBook : OzGPC_TabControl
    {
        #region Constructor of the GPC

        public Tabs_AddressBook()
        {
            this.CSS.Box.Width = "100%";
            this.CSS.Box.Height = "100%";
            this.CSSUpdate();
            OzGPC_TabItem tabAddressBooks = new OzGPC_TabItem("Address books", new Page_AddressBookManager());
            //This will cause that the page(which is loaded in the tab) will use the whole space of the tab
            tabAddressBooks.CSS.Box.Height = "100%";
            tabAddressBooks.CSSUpdate();

            this.AddTab(tabAddressBooks);
            // Sets the shared GPC log source, as the other SMS wall pages do.
            OzGPC.LogSourceGPC = OzAppSMSWall.Instance.LogSource;
        }

        #endregion Constructor of the GPC
    }
}
