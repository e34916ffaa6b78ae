/*
 * Offers the file-import address book types, TXT, XML, JSON, XLSX and CSV, as the choices of a
 * type selector. They are registered in that order before the base registration runs.
 */
namespace Ozeki
{
    [OzA_FormHeader(DescriptionLabel = "Please select the type of addressbook you wish to create.")]
    public class OzGPC_EntityTypeSelector_AddressBook_Import : OzTypeSelector_Reg<OzAddressBook>
    {
        protected override void RegisterChildTypes()
        {
            RegisterChildEntityType(typeof(OzAddressBook_TXT));
            RegisterChildEntityType(typeof(OzAddressBook_XML));
            RegisterChildEntityType(typeof(OzAddressBook_JSON));
            RegisterChildEntityType(typeof(OzAddressBook_XLSX));
            RegisterChildEntityType(typeof(OzAddressBook_CSV));
            base.RegisterChildTypes();
        }
    }
}
