/*
 * Keeps one shared list of ignored senders, each entry holding either a phone number or an IP
 * address. Add and remove calls look the entry up first, so only an actual change raises the added
 * or removed event. Contains takes a plain string, which lets a message's sender text be checked
 * against phone numbers and IP addresses alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public class OzIgnoreListManager : OzItemManager<OzIgnoredUser>
    {
        private static OzIgnoreListManager _instance;
        /// <summary>
        /// Created lazily with double-checked locking on _lock, whose static initializer has run
        /// before any static member is used.
        /// </summary>
        public static OzIgnoreListManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzIgnoreListManager();
                        }
                    }
                }

                return _instance;
            }
        }
        public event EventHandler<OzEventArgs<OzIgnoredUser>> OnUserAddedToIgnoreList;
        public event EventHandler<OzEventArgs<OzIgnoredUser>> OnUserRemovedFromIgnoreList;

        private OzIgnoreListManager()
        {
        }

        public bool AddToIgnoreList(string phoneNumber)
        {
            return AddToIgnoreList(new OzIgnoredUser { PhoneNumber = phoneNumber });
        }

        public bool AddToIgnoreList(OzIpAddress ipAddress)
        {
            return AddToIgnoreList(new OzIgnoredUser { IgnoredIP = ipAddress });
        }

        private bool AddToIgnoreList(OzIgnoredUser user)
        {
            // The duplicate check relies on OzIgnoredUser's own equality through Contains. If the
            // entry is already present, it returns false and raises nothing.
            if (!ContainsUser(user))
            {
                Add(new List<OzIgnoredUser> { user });
                CallOnUserAddedToIgnoreList(user);
                return true;
            }

            return false;
        }

        public void RemoveFromIgnoreList(string phoneNumber)
        {
            // Find returns the first entry whose phone number equals the argument, or null.
            // Entries holding only an IP are skipped by the null check.
            var user = Select().Where(x => x is OzIgnoredUser).Query().Find(x => x.PhoneNumber != null && x.PhoneNumber.Equals(phoneNumber));

            if (user != null)
            {
                Remove(user);
                CallOnUserRemovedFromIgnoreList(user);
            }
        }

        public void RemoveFromIgnoreList(OzIpAddress ipAddress)
        {
            var user = Select().Where(x => x is OzIgnoredUser).Query().Find(x => x.IgnoredIP != null && x.IgnoredIP.Equals(ipAddress));

            if (user != null)
            {
                Remove(user);
                CallOnUserRemovedFromIgnoreList(user);
            }
        }

        public bool ContainsPhoneNumber(string phoneNumber)
        {
            return Contains(phoneNumber);
        }

        public bool ContainsIpAddress(OzIpAddress ipAddress)
        {
            // ipAddress must not be null, because ToString is called on it before the lookup.
            return Contains(ipAddress.ToString());
        }

        public bool Contains(string item)
        {
            foreach (var user in Select().Where(x => x is OzIgnoredUser).Query())
            {
                string phoneNumber = user.PhoneNumber;
                OzIpAddress ipAddress = user.IgnoredIP;

                if ((phoneNumber != null && phoneNumber == item) ||
                    (ipAddress != null && ipAddress.IP != null && ipAddress.IP.ToString().Equals(item)))
                {
                    return true;
                }
            }

            return false;
        }

        public bool ContainsUser(OzIgnoredUser user)
        {
            var items = Select().Where(x => x is OzIgnoredUser).Query();

            return items.Contains(user);
        }

        private void CallOnUserAddedToIgnoreList(OzIgnoredUser user)
        {
            OnUserAddedToIgnoreList.Raise(this, new OzEventArgs<OzIgnoredUser>(user));
        }

        private void CallOnUserRemovedFromIgnoreList(OzIgnoredUser user)
        {
            OnUserRemovedFromIgnoreList.Raise(this, new OzEventArgs<OzIgnoredUser>(user));
        }

        private static object _lock = new object();
    }
}
