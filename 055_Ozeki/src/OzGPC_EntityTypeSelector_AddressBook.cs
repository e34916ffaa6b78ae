/*
 * Offers the top-level address book types for creation: standard, attachment-based, combined and
 * copy. They are registered in that order, then the base registration runs.
 */
using Ozeki;
namespace Ozeki
{
    [OzA_FormHeader(DescriptionLabel = "Please select the type of addressbook you wish to create.")]
    public class OzGPC_EntityTypeSelector_AddressBook : OzTypeSelector_Reg<OzAddressBook>
    {
        protected override void RegisterChildTypes()
        {
            RegisterChildEntityType(typeof(OzAddressBook_Standard));
            RegisterChildEntityType(typeof(OzAddressBookWithAttachment));
            RegisterChildEntityType(typeof(OzAddressbook_Combined));
            RegisterChildEntityType(typeof(OzAddressBook_Copy));

            base.RegisterChildTypes();
        }
    }
}
