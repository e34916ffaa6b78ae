using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// The contact that generated and combined address books hold (and dialer jobs reach): a copy
    /// of another contact, its ID, name and details.
    /// </summary>
    [OzA_NiceTypeName("Contact")]
    [OzA_Icon("contacts.svg")]
    [DataContract(Name = "OzContactDialer", Namespace = "Ozeki")]
    public class OzContactDialer : OzContact
    {
        public OzContactDialer()
        {
        }

        public OzContactDialer(OzContact contact)
        {
            if (contact == null)
                return;
            ID = contact.ID;
            Name = contact.Name;
            foreach (OzContactDetail detail in contact.Select().Query())
            {
                Add(detail.M.Fork<OzContactDetail>());
            }
        }
    }
}
