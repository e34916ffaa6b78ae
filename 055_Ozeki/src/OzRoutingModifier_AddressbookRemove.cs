/*
 * Routing modifier that removes from the chosen address book every contact holding a detail equal
 * to the message's From or To tag. Its settings mirror the add modifier, but it needs no detail
 * type, so it uses the base ShouldApply check unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Remove number from an addressbook", ShortName = "Remove number")]
    [OzA_FormHeader(DescriptionLabel = "You can automatically remove the originator or destination number of the message from an addressbook.")]
    [OzA_Icon("OzPCI_AddressbookRemove.svg")]
    [DataContract(Name = "OzRoutingModifier_AddressbookRemove", Namespace = "Ozeki")]
    public class OzRoutingModifier_AddressbookRemove : OzRoutingModifier_AddressBook
    {
        private const string Config = "Remove from addressbook";

        [DataMember]
        [OzA_List("Apply to")]
        [OzA_Form("Apply_to_Del",
            Label = "Apply to",
            Description = "You can automatically remove the originator or destination number of the message from an addressbook.<br/>Please select which number should be used from the message.",
            GroupBox = Config,
            TabPage = "General",
            Popup = "It can be applied to the Originator, or to the Destination number of the message",
            Type = typeof(OzGPC_ComboBox_Enum<OzNumberTypeFilter>)
            )
        ]
        public override OzNumberTypeFilter ApplyTo
        {
            get
            {
                return base.ApplyTo;
            }
            set
            {
                base.ApplyTo = value;
            }
        }

        [OzA_List("Addressbook")]
        [OzA_Form("Addressbook_remove",
            Label = "Addressbook",
            Description = "Please select an addressbook for the operation.",
            GroupBox = Config,
            TabPage = "General",
            Popup = "Please select an addressbook for the operation",
            Type = typeof(OzGPC_ComboBoxAddressBook)
            )
        ]
        public override OzAddressBook Addressbook
        {
            get
            {
                return base.Addressbook;
            }
            set
            {
                base.Addressbook = value;
            }
        }

        /// <summary>
        /// Display name "Addressbook remove: " plus the book's name, or only the prefix when no
        /// book is set.
        /// </summary>
        protected override string GetName()
        {
            return "Addressbook remove: " + Addressbook?.ToString();
        }

        /// <summary>
        /// Reads From for Originator and To for Destination; other ApplyTo values leave value null,
        /// so the removal compares against null. Removal happens before the base Process produces
        /// the result.
        /// </summary>
        public override bool Process(OzMessage message, out OzRoutingModifier_ResultType result)
        {
            string value = null;
            switch (this.ApplyTo)
            {
                case OzNumberTypeFilter.Originator:
                    value = message.Tags.GetTag("From");
                    break;
                case OzNumberTypeFilter.Destination:
                    value = message.Tags.GetTag("To");
                    break;
            }

            RemoveByDetails(value);
            return base.Process(message, out result);
        }

        /// <summary>
        /// Passes Remove a predicate that is true for a contact whose Select query contains a
        /// detail with a DataValue equal to value. Matching is exact string equality, so "+3612"
        /// and "3612" do not match.
        /// </summary>
        private void RemoveByDetails(string value)
        {
            this.Addressbook.Remove(x => x.Select().Contains(y => y.DataValue == value));
        }
    }
}
