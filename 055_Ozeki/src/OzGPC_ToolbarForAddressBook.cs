/*
 * A toolbar whose Home and Export buttons are keyed to "/" plus the app name, the same name
 * CreatePages gives the app's site map node holding the Home and Export pages.
 */
namespace Ozeki
{
    public class OzGPC_ToolbarForAddressBook : OzGPC_Toolbar
    {
        public OzGPC_ToolbarForAddressBook()
        {
            var key = "/" + OzAppAddressBook.Instance.AppName;

            // Advanced, command:
            this.AddIcon("Home", new OzGPC_ToolbarButton("/Home.svg", "Home"), false, false, key, OzTargetPage._self);
            this.AddIcon("Export", new OzGPC_ToolbarButton("/AddressBook_top_menu.svg", "Export"), false, false, key, OzTargetPage._self);
        }
    }
}
