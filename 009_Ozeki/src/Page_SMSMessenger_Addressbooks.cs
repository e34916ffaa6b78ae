/*
 * Serves as the SMS messenger's Contacts page by wrapping the address book home page in a
 * full-width vertical list.
 */
namespace Ozeki
{
    public class Page_SMSMessenger_Addressbooks : OzGPC_List
    {
        public Page_SMSMessenger_Addressbooks()
        {
            this.Orientation = OzListItemType.Vertical;
            
            this.CSS.Box.Width = "100%";
            CSSUpdate();

            Add<Page_Addressbook_Home>(new Page_Addressbook_Home());
        }
    }
}
