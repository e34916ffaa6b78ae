/*
 * Base for routing modifiers that act on an address book using the originator or destination
 * number. Only the book's ID is serialized. The modifier applies only when a number source other
 * than None and a book are both set.
 */
using System.Runtime.Serialization;
namespace Ozeki
{
    [OzA_NiceTypeName("Addressbook", ShortName = "Addressbook")]
    [OzA_Icon("OzPCI_AddressModifier.svg")]
    [DataContract(Name = "OzRoutingModifier_AddressBook", Namespace = "Ozeki")]
    public abstract class OzRoutingModifier_AddressBook : OzRoutingModifier
    {
        #region stored properties
        [DataMember] // Number source (Originator, Destination)
        public virtual OzNumberTypeFilter ApplyTo { get; set; }
        #endregion

        #region forwarded properties

        [DataMember]
        public string AddressbookID
        {
            get
            {
                if (Addressbook == null)
                {
                    return null;
                }

                return Addressbook.ID;
            }
            set
            {
                // A null ID is ignored and the current book is kept; any other ID is looked up in
                // the address-book manager.
                if (value == null)
                {
                    return;
                }

                Addressbook = OzAddressbookManager.Instance[value];
            }
        }
        public virtual OzAddressBook Addressbook
        {
            get;
            set;
        }

        #endregion

        public override bool ShouldApply()
        {
            return ApplyTo != OzNumberTypeFilter.None && Addressbook != null;
        }
    }
}
