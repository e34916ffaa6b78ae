/*
 * Routing modifier that stores a message's From or To tag in the chosen address book as a new
 * contact. The contact is named after the number and gets one detail of the selected detail type,
 * with the number as its DataValue. The detail type itself is not serialized; ContactDetailName
 * saves its nice name and maps the name back to a type on load.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Add number to an addressbook", ShortName = "Add number")]
    [OzA_FormHeader(DescriptionLabel = "You can automatically add the originator or destination details of the message to an addressbook.")]
    [OzA_Icon("OzPCI_AddressbookAdd.svg")]
    [DataContract(Name = "OzRoutingModifier_AddressbookAdd", Namespace = "Ozeki")]
    public class OzRoutingModifier_AddressbookAdd : OzRoutingModifier_AddressBook
    {
        private const string Config = "Add to addressbook";

        [DataMember]
        [OzA_List("Apply to")]
        [OzA_Form("Apply_to_Add",
            Label = "Apply to",
            Description = "You can automatically add the originator or destination details of the message to an addressbook.<br/>Please select which number should be used from the message.",
            GroupBox = Config,
            TabPage = "General",
            Popup = "It can be applied to the Originator, or to the Destination details of the message",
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
        [OzA_Form("Addressbook_add",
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
        /// Display name, for example "Addressbook add: " followed by the book's name; with no book
        /// set, only the prefix remains.
        /// </summary>
        protected override string GetName()
        {
            return "Addressbook add: " + Addressbook?.ToString();
        }

        [OzA_Form("Type", Type = typeof(OzGPC_ContactDetailTypeSelector_Combo),
            Label = "Details as",
            GroupBox = Config,
            TabPage = "General")]
        public Type ContactDetailType { get; set; }

        [DataMember]
        public string ContactDetailName
        {
            get
            {
                if(this.ContactDetailType == null)
                {
                    return null;
                }
                return OzA_NiceTypeName.Get(this.ContactDetailType).Name;
            }
            set
            {
                // Maps the stored nice name back to the first selector type with that name. If
                // nothing matches, the type is left null, which makes ShouldApply false.
                if(value == null)
                {
                    return;
                }

                var typeList = OzGPC_EntityTypeSelector_ContactDetails.GetTypes();
                this.ContactDetailType = typeList.FirstOrDefault(x => OzA_NiceTypeName.Get(x).Name == value);
            }
        }

        /// <summary>
        /// Takes the From tag for Originator and the To tag for Destination; any other ApplyTo
        /// value leaves the value null. The contact is added before the base Process runs and
        /// supplies the result.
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

            CreateDetail(value);
            return base.Process(message, out result);
        }

        /// <summary>
        /// Creates an instance of the selected detail type; if it is not an OzContactDetail,
        /// nothing is added. Every call creates a new contact, and no existing contact with the
        /// same number is looked up.
        /// </summary>
        private void CreateDetail(string value)
        {
            OzContactDetail instance = Activator.CreateInstance(this.ContactDetailType) as OzContactDetail;
            if(instance == null)
            {
                return;
            }
            instance.DataValue = value;

            OzContact contact = new OzContact();
            contact.Name = value;

            contact.Add(instance);
            this.Addressbook.Add(contact);
        }

        /// <summary>
        /// Adds the detail-type requirement to the base checks, because CreateDetail needs a type
        /// to instantiate.
        /// </summary>
        public override bool ShouldApply()
        {
            return base.ShouldApply() && ContactDetailType != null;
        }
    }
}
