/*
 * An address book combined list bound to the global address book manager, which is passed to the
 * base constructor and also returned by GetManager.
 */
using System.Runtime.Serialization;
namespace Ozeki
{
    [DataContract(Name = "OzAddressbookCombinedList", Namespace = "Ozeki")]
    public class OzAddressBookCombinedList : OzCombinedList<OzAddressBook, OzContact>
    {
        public OzAddressBookCombinedList()
            : base(OzAddressbookManager.Instance)
        { }
        public override OzItemManager<OzAddressBook> GetManager()
        {
            return OzAddressbookManager.Instance;
        }

    }
}
