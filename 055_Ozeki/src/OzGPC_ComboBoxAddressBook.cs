namespace Ozeki
{
    /// <summary>
    /// Provides a combobox GPC for selecting address books.
    /// <seealso cref="IOzAddressBook"/>
    /// </summary>
    public class OzGPC_ComboBoxAddressBook : OzGPC_ComboBox4ItemManager<OzAddressBook>
    {
        /// <summary>
        /// Lists the books from the address book manager singleton under the "AddressBook" key.
        /// </summary>
        public OzGPC_ComboBoxAddressBook()
            : base(OzAddressbookManager.Instance, "AddressBook", (string)null, null)
        {
        }
    }//OzGPC_ComboBoxAddressBook
}
