/*
 * A type selector with icons whose only choice registered here is the standard address book,
 * followed by the base registration.
 */
using Ozeki;

namespace Ozeki
{
    [OzA_FormHeader(DescriptionLabel = "Please select the type of addressbook you wish to create.")]
    public class OzGPC_EntityTypeSelector_AddressBook_Standard : OzTypeSelectorWithIcon
    {
        protected override void RegisterChildTypes()
        {
            RegisterChildEntityType(typeof(OzAddressBook_Standard));

            base.RegisterChildTypes();
        }
    }
}
