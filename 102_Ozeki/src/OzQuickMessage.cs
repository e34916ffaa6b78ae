/*
 * Generic message item that pairs content of type T, created in the constructor and handed the
 * content manager instance, with an address book and recipient strings; only AddressBook and
 * Recipients carry DataMember.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ozeki.Ext.Business;

namespace Ozeki
{
    [DataContract(Name = "OzQuickMessage", Namespace = "Ozeki")]
    public class OzQuickMessage<T> : OzManagedItem where T : OzContent, new()
    {
        [OzA_Form("Content")]
        public virtual T Content { get; set; }

        public OzQuickMessage()
        {
            this.Content = new T();
            this.Content.M.SetItemManager(OzContentManager.Instance);
        }

        [DataMember]
        public virtual OzAddressBook AddressBook { get; set; }

        [DataMember]
        public virtual List<string> Recipients { get; set; }
    }
}
