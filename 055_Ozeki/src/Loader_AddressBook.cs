/*
 * Registers the address-book routing condition, the add and remove routing modifiers and the
 * contact-detail type selector with their registries, then adds the address-book feature singleton
 * to the feature manager; no apps are created here.
 */
namespace Ozeki
{
    public class Loader_AddressBook : OzLoader
    {
        public override void CreateTypes(object context)
        {
            OzTypeSelector_Reg<OzRoutingCondition>.RegisterType(typeof(OzRoutingCondition_MemberOfAddressbook));
            OzTypeSelector_Reg<OzRoutingModifier>.RegisterType(typeof(OzRoutingModifier_AddressbookAdd));
            OzTypeSelector_Reg<OzRoutingModifier>.RegisterType(typeof(OzRoutingModifier_AddressbookRemove));
            OzEntityDescription.Create(typeof(OzContactDetail)).TypeSelector = typeof(OzGPC_EntityTypeSelector_ContactDetails);
        }

        public override void CreateFeatures(object context)
        {
            OzFeatureManager.Instance.Add(OzFeatureAddressBook.Instance);
        }

        public override void CreateApps(object context)
        {
        }
    }
}
