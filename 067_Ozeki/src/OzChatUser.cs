/*
 * Holds a chat user's profile and an in-memory friend list. Only the five DataMember fields are
 * part of the data contract, so password, private key, availability and login state stay out of
 * DataContract serialization. The friend list is private and every access locks on the list
 * itself; callers get copies, never the list. Display text falls back from nickname to full name
 * to user ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    using System.Runtime.Serialization;

    [DataContract(Name = "OzChatUser", Namespace = "Ozeki")]
    public class OzChatUser
    {
        public const string NameUnknown = "Unknown";

        [DataMember]
        public string UserName;
        [DataMember]
        public string PublicKey;
        [DataMember]
        public string UserID;
        [DataMember]
        public string FullName;
        [DataMember]
        public string NickName;

        /// <summary>
        /// Not a data member, so it is not part of the serialized contract.
        /// </summary>
        public OzChatUserAvailabilty Availability { get; set; }
        public string Password;
        public string PrivateKey;
        public DateTime LastSuccessfulLogin;
        public bool LoggedIn;

        public string NickOrFullName
        {
            get
            {
                // A nickname wins over the full name; with both empty the result is "Unknown".
                if (!String.IsNullOrEmpty(NickName)) return NickName;
                if (!String.IsNullOrEmpty(FullName)) return FullName;

                return NameUnknown;
            }
        }

        private List<string> Friends;

        public string[] GetFriendsCopy()
        {
            lock (Friends)
            {
                // Returns a snapshot array, so later changes to the list do not show in it.
                return Friends.ToArray();
            }
        }

        public void RemoveFriend(string friend)
        {
            lock (Friends)
            {
                // Removes the first match; a name not in the list is ignored.
                Friends.Remove(friend);
            }
        }

        public void AddFriend(string friend)
        {
            lock (Friends)
            {
                // Duplicates are skipped, so a name added only through this method appears at most
                // once.
                if (Friends.Contains(friend)) return;

                Friends.Add(friend);
            }
        }

        public bool IsFriend(string friend)
        {
            lock (Friends)
            {
                return Friends.Contains(friend);
            }
        }

        public OzChatUser()
        {
            Friends = new List<string>();
        }

        public override string ToString()
        {
            // A nickname or full name equal to "Unknown" matches the fallback, so it falls through
            // to the ID text.
            if (NickOrFullName != NameUnknown) 
            {
                return NickOrFullName;
            }
            if (!String.IsNullOrEmpty(UserID))
            {
                return "Chat user with ID " + UserID;
            }
            return "Chat user (no ID defined)";
        }
    }

    public enum OzChatUserAvailabilty
    {
        [OzA_NiceTypeName("Unavailable")]
        Unavailable,
        [OzA_NiceTypeName("Available")]
        Available,
    }
}
