using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A contact of an address book: a name and the details it can be reached on. The details are
    /// the contact's own items (OzContactDetail) and are stored with the contact; PhoneNumber and
    /// Email read and write its first phone and e-mail detail. A change of the details stores the
    /// contact again in the address book holding it.
    /// </summary>
    [OzA_NiceTypeName("Contact")]
    [OzA_Icon("contacts.svg")]
    [DataContract(Name = "OzContact", Namespace = "Ozeki")]
    [KnownType("GetKnownTypes")]
    [OzA_FormHeader(DescriptionLabel = "Please provide the name of the contact and the phone number or e-mail address he or she can be reached on.")]
    public class OzContact : OzItemManagerOrdered<OzContactDetail>
    {
        private List<byte[]> _loadedDetails;

        [DataMember]
        [OzA_Export("Name", 1)]
        [OzA_NiceTypeName("Name")]
        [OzA_List("Name")]
        [OzA_ComboOption]
        [OzA_Order(Direction = OzOrderDirection.Ascending)]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("Name", Label = "Name", GroupBox = "Contact", TabPage = "General")]
        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        [OzA_Export("Phone", 2)]
        [OzA_List("Phone")]
        [OzA_Validator(typeof(OzValidator_PhoneNumberEditor))]
        [OzA_Form("Phone", Label = "Phone number", GroupBox = "Contact", TabPage = "General")]
        public string PhoneNumber
        {
            get { return getDetailValue<OzContactDetail_PhoneNumber>(); }
            set { setDetailValue<OzContactDetail_PhoneNumber>(value); }
        }

        [OzA_Export("Email", 3)]
        [OzA_List("Email")]
        [OzA_Validator(typeof(OzValidator_EmailAddressOrEmpty))]
        [OzA_Form("Email", Label = "E-mail address", GroupBox = "Contact", TabPage = "General")]
        public string Email
        {
            get { return getDetailValue<OzContactDetail_EmailAddress>(); }
            set { setDetailValue<OzContactDetail_EmailAddress>(value); }
        }

        /// <summary>
        /// The details, each serialized on its own, as the contact's file holds them.
        /// </summary>
        [DataMember(Name = "Details")]
        private List<byte[]> SerializedDetails
        {
            get { return SerializedItemList; }
            set { _loadedDetails = value; }
        }

        /// <summary>
        /// The detail kinds by keyword (their nice names), e.g. "Phone" and "Email".
        /// </summary>
        public static Dictionary<string, Type> DetailsTypes
        {
            get
            {
                var result = new Dictionary<string, Type>();
                foreach (Type t in OzGPC_EntityTypeSelector_ContactDetails.GetTypes())
                {
                    string keyword = OzA_NiceTypeName.GetName(t);
                    if (!string.IsNullOrEmpty(keyword) && !result.ContainsKey(keyword))
                        result.Add(keyword, t);
                }
                return result;
            }
        }

        private static Type[] GetKnownTypes()
        {
            return OzGPC_EntityTypeSelector_ContactDetails.GetTypes().ToArray();
        }

        private string getDetailValue<TDetail>() where TDetail : OzContactDetail
        {
            TDetail detail = Select().Query().OfType<TDetail>().FirstOrDefault();
            return detail == null ? null : detail.DataValue;
        }

        /// <summary>
        /// Sets the value of the first detail of the kind, adding one when there is none; an empty
        /// value removes it.
        /// </summary>
        private void setDetailValue<TDetail>(string value) where TDetail : OzContactDetail, new()
        {
            TDetail detail = Select().Query().OfType<TDetail>().FirstOrDefault();
            if (string.IsNullOrEmpty(value))
            {
                if (detail != null)
                    Remove(detail);
                return;
            }
            if (detail == null)
            {
                Add(new TDetail { DataValue = value });
                return;
            }
            detail.DataValue = value;
            MasterUpdate(detail);
        }

        protected override void OnDeserialized()
        {
            base.OnDeserialized();
            if (_loadedDetails == null)
                return;
            SerializedItemList = _loadedDetails;
            _loadedDetails = null;
        }

        protected override void CallOnItemAdded(OzContactDetail item)
        {
            base.CallOnItemAdded(item);
            storeInAddressBook();
        }

        protected override void CallOnItemUpdated(OzContactDetail item, bool raiseEvent = true)
        {
            base.CallOnItemUpdated(item, raiseEvent);
            storeInAddressBook();
        }

        protected override void CallOnItemDeleted(OzContactDetail item, bool raiseEvent = true)
        {
            base.CallOnItemDeleted(item, raiseEvent);
            storeInAddressBook();
        }

        private void storeInAddressBook()
        {
            var book = M.GetItemManager() as OzItemManager<OzContact>;
            if (book != null && book.Contains(this))
                book.MasterUpdate(this);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
