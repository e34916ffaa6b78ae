/*
 * Records one station registered with a domain controller, keyed by its station ID. It holds what
 * the station reported, its key, its password and its connection state, and it keeps a
 * lock-guarded list of the IDs of the users that logged in from it. FriendAdd calls FriendExists
 * first, so a user that matches an existing entry is not stored twice.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A station registered in a domain controller of this station (ID = station ID): what the
    /// station told about itself at registration, the password the domain controller gave it,
    /// its key and state, and the users (friends) that logged in from it.
    /// </summary>
    [OzA_NiceTypeName("Registered station")]
    [DataContract(Name = "OzRegisteredStationInDirectory", Namespace = "Ozeki")]
    public class OzRegisteredStationInDirectory : OzManagedItem
    {
        /// <summary>
        /// Holds friend ID strings and is serialized with the entry, so the users of the station
        /// survive a reload.
        /// </summary>
        [DataMember]
        private List<string> _friends = new List<string>();

        public OzRegisteredStationInDirectory()
        {
        }

        public OzRegisteredStationInDirectory(string stationID)
        {
            ID = stationID;
            // A newly registered station starts out disconnected until a connection changes its
            // state.
            ConnectionState = OzConnectionState.Disconnected;
        }

        [OzA_List("Station ID", Order = 10)]
        public string StationID
        {
            get { return ID; }
        }

        [DataMember]
        [OzA_List("Device", Order = 20)]
        public string DeviceNameFriendly { get; set; }

        [DataMember]
        public string DeviceName { get; set; }

        [DataMember]
        [OzA_List("Model", Order = 30)]
        public string ModelName { get; set; }

        [DataMember]
        public string HardwareCategory { get; set; }

        [DataMember]
        public string HardwareID { get; set; }

        [DataMember]
        [OzA_List("OS", Order = 40)]
        public string OSVersion { get; set; }

        [DataMember]
        [OzA_List("Client", Order = 50)]
        public string InstalledClient { get; set; }

        [DataMember]
        public string RSAPublicKey { get; set; }

        [DataMember]
        public string StationPassword { get; set; }

        [DataMember]
        public OzConnectionState ConnectionState { get; set; }

        [OzA_List("State", Order = 60)]
        public string ConnectionStateInfo
        {
            get { return ConnectionState.GetString; }
        }

        [DataMember]
        [OzA_List("Updated", Order = 70)]
        public DateTime Updated { get; set; }

        private List<string> friends
        {
            // A deserialized object skips field initializers, so a null list is replaced by an
            // empty one here before any use or lock.
            get { return _friends ?? (_friends = new List<string>()); }
        }

        [OzA_List("Users", Order = 80)]
        public string Friends
        {
            get { lock (friends) { return string.Join(", ", friends); } }
        }

        public int FriendCount()
        {
            lock (friends) { return friends.Count; }
        }

        public bool FriendExists(OzFriend friend)
        {
            lock (friends)
            {
                foreach (string f in friends)
                {
                    // Each stored ID is rebuilt into an OzFriend and compared with Matches, not by
                    // string equality, so an entry counts as a match whenever Matches accepts it.
                    if (OzFriend.CreateFromID(f).Matches(friend)) return true;
                }
                return false;
            }
        }

        public void FriendAdd(OzFriend friend)
        {
            if (FriendExists(friend)) return;
            // Only the friend's ID string is stored; the list display joins these with ", ".
            lock (friends) { friends.Add(friend.ID); }
        }
    }
}
