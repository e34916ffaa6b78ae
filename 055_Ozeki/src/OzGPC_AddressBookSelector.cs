/*
 * A combo box listing the address books held by OzAddressbookManager.Instance.
 */
namespace Ozeki
{
    public class OzGPC_AddressBookSelector : OzGPC_ComboBox4ItemManager<OzAddressBook>
    {
        public OzGPC_AddressBookSelector() : base(OzAddressbookManager.Instance, "", (string)null, null) { }
    }
}
