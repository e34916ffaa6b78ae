/*
 * Shows an address book's contact count as a details button that links to the book's details page.
 * It relabels itself whenever the book's item count changes and unsubscribes from that event when
 * disposed.
 */
using System;

namespace Ozeki
{
    public class OzGPC_AddressBookDetailsButton : OzGPC_Button_Details
    {
        /// <exclude/>
        private OzAddressBook _address;

        /// <summary>
        /// The initial label adds an s only for counts above one: 0 gives 0 contact, 1 gives 1
        /// contact, 2 gives 2 contacts; the change handler uses the same rule.
        /// </summary>
        public OzGPC_AddressBookDetailsButton(OzAddressBook address)
            : base(address, address.Count.ToString() + " contact" + (address.Count > 1 ? "s" : ""))
        {
            _address = address;
            _address.OnItemCountChanged += new EventHandler<EventArgs>(_address_OnItemCountChanged);
            this.SocketLinkEnabled = true;
        }

        protected override string GetUrl(OzManagedItem c)
        {
            return OzHttpUtility.UrlEncode(OzFeatureAddressBook.Instance.PageName_AddressBookDetails) + "&" + c.IDRequestString();
        }

        private void _address_OnItemCountChanged(object sender, EventArgs e)
        {
            // Skips relabeling once disposed, so the socket is not refreshed after disposal.
            if (base.IsDisposed)
                return;

            var count = _address.Count;
            this.Label = count > 1 ? count + " contacts" : count + " contact";
            this.Socket.Refresh();
        }

        public override void Dispose()
        {
            if (this.IsDisposed)
                return;

            lock (SYNC)
            {
                // Checked again inside the lock, so two concurrent Dispose calls unsubscribe and
                // dispose only once.
                if (this.IsDisposed)
                    return;

                // A new delegate for the same instance method still removes the earlier
                // subscription, because delegates compare by target and method.
                if (_address != null)
                    _address.OnItemCountChanged -= new EventHandler<EventArgs>(_address_OnItemCountChanged);

                base.Dispose();
            }
        }
    }
}
