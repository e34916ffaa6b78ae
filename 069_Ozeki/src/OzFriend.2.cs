/*
 * Models a conversation member identified by a connection ID (user@domain), a station ID and an
 * optional address, and tracks whether it is connected. Connection state comes from the client
 * availability list: setupConnectionState and HandleAvailabilityUpdate look for availabilities
 * that match this friend. Each real change of ConnectionState runs CallEvents, which raises the
 * generic event and one per-state event. For friends held by the client friend manager, it also
 * notifies a chat account of each related friend. ID strings are built by GetID and its variants,
 * and Matches, StationIDMatches and AddressMatches compare friends, treating empty or "%" parts as
 * wildcards. Factories build friends from IDs, accounts, availabilities and other objects, and
 * InitLoadedOrCreated resets the connection fields before the base initialisation runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Serialised under the data contract name OzFriend, so only DataMember members are persisted.
    /// Enabled, ConnectionState, ConnectionMode and the computed list columns are not among them.
    /// </summary>
    [OzA_NiceTypeName("Friend")]
    [OzA_Icon("OzIcon_social_media/037-chat.svg")]
    [OzA_Description("A friend is a possible member in a conversation. " +
        "It can be a human, an app or a device. " +
        "It can also be a gateway toaddressable remote users.")]
    [DataContract(Name="OzFriend",Namespace="Ozeki")]
    public class OzFriend : OzManagedItem, IOzConnectionManagement, IOzLogSource
    {
        // *** connection

        public void setupConnectionState()
        {
            // Recomputes the state from scratch. It is Connected if at least one client
            // availability matching this friend is connected, otherwise Disconnected. The setter
            // fires events only when the value actually differs.
            OzQuery<OzAvailability> query = OzAvailabilityManagerOfClient.Instance.Select();

            if (query.Where(x => x.Matches(this) && x.ConnectionState == OzConnectionState.Connected).Query().Count > 0)
                ConnectionState = OzConnectionState.Connected;
            else ConnectionState = OzConnectionState.Disconnected;
        }

        /// <summary>
        /// Applies one availability update incrementally. A connected update sets Connected at
        /// once. A non-connected update matters only while this friend is connected, and even then
        /// it disconnects only when the query finds no matching availability still connected. So
        /// losing one of two open sessions keeps the friend connected.
        /// </summary>
        public void HandleAvailabilityUpdate(OzAvailability av)
        {            
            if (av.ConnectionState==OzConnectionState.Connected)
            {
                ConnectionState = OzConnectionState.Connected;
                return;
            }
            // Reads the backing field: if the friend is not connected, a disconnect notice changes
            // nothing and the query is skipped.
            if (_connectionState!=OzConnectionState.Connected)
                return;

            // is there an open availabilty left?
            OzQuery<OzAvailability> query = OzAvailabilityManagerOfClient.Instance.Select();

            if (query.Where(x => x.Matches(this) && x.ConnectionState == OzConnectionState.Connected).Query().Count > 0)
                return;
            ConnectionState = OzConnectionState.Disconnected;
        }

        /// <summary>
        /// Works only for friends registered with the client friend manager and returns early for
        /// any other manager or none. For each friend the client friendship manager lists for this
        /// one, it selects chat accounts whose friend form matches that friend and hands this
        /// friend to the first of them.
        /// </summary>
        void notifyFriendsAboutConnectionStateChanged()
        {
            // We need to report connection state updates to the users
            // But let's provide a possibility to send presence info at server and not only at client side,
            // so first let's handle only the ManagedItem is located only at the client
            if (M.GetItemManager() == null)
                return;
            if (M.GetItemManager() != OzFriendManagerOfClient.Instance)
                return;

            // Friends with no matching account are skipped. When several accounts match, only
            // accounts[0] is called.
            foreach (OzFriend friend in OzFriendshipManagerOfClient.Instance.GetFriendsOf(this))
            {
                // Maybe we need better search here, for now the best would be to searh by ID
                // so more than one account can have access to the friend
                List<OzChatAccount> accounts = OzChatAccountManager.Instance.Select().
                    Where(x => x.ToFriend().Matches(friend)).
                    Query();
                if (accounts.Count > 0)
                    accounts[0].CallOnFriendAvailabiltyUpdated(this);
            }
        }

        /// <summary>
        /// Not a DataMember, so it is not persisted; setupConnectionManagement sets it to Disabled
        /// on every load or creation.
        /// </summary>
        public OzEnabledType Enabled
        {
            get; set;
        }

        /// <summary>
        /// Backing field for ConnectionID, which also acts as the domain source for Domain and the
        /// StationID setter.
        /// </summary>
        string _connectionID;
       [OzA_List("Connection ID", Type = typeof(OzGPC_Label), Order = 10)]
       [OzA_Form("Connection ID",
            Type = typeof(OzGPC_TextBox),
           GroupBox = "Friend",
           TabPage = "General",
           Popup = "The connection ID is the user ID at a domain. This is used to ideintify the user " +
               "in the conversation.<BR>e.g. john@domain.com")]
        [DataMember]
        public string ConnectionID
        {
            get { return _connectionID; }
            // Setting the connection ID also drops a stored address equal to it, matching the
            // Address setter's rule that an address equal to the ID is kept as null. For example,
            // address "a@b" followed by ConnectionID "a@b" leaves Address null. The change is
            // announced under the label "Connection ID", not the property name.
            set
            { 
                _connectionID = value;

                // clear the address if the address becomes to be the same
                if (_address == value)
                    _address = null;

                CallOnPropertyChanged("Connection ID");
            }
        }

        /// <summary>
        /// Free display name. GetIDWithNameAndType strips &lt;, &gt;, quote and semicolon from it
        /// in place.
        /// </summary>
        [DataMember]
        [OzA_List("Full name", Type = typeof(OzGPC_Label), Order = 20)]
        [OzA_Form("Full name",
            Type = typeof(OzGPC_TextBox),
            GroupBox = "Friend",
            TabPage = "General",
            Popup = "The full name is the real name of the person. This is used to display the user name label " +
                "in the friend list and the conversation.<BR>e.g. John Smith")]
        public string Name { get; set; }

        /// <summary>
        /// Writes the backing field directly, so no connection events fire while a loaded or new
        /// friend is put into the disconnected, manual-only, disabled state.
        /// </summary>
        void setupConnectionManagement()
        {
            _connectionState = OzConnectionState.Disconnected;
            DesiredConnectionState = OzDesiredConnectionState.Disconnected;
            ConnectionMode = OzConnectionMode.ManualOnly;
            Enabled = OzEnabledType.Disabled;
        }

        /// <summary>
        /// Stored station. Reads go through getStationID, which supplies a default when this is
        /// null or empty.
        /// </summary>
        string _stationID;
        [OzA_Form("Station ID",
            Type = typeof(OzGPC_TextBox),
            GroupBox = "Friend",
            TabPage = "General",
            Popup = "This is the ID of the device (computer, mobile, iot device) this friend is registered at. " +
                "Empty value or % means all devices in a given domain. Leave blank if unsure.<BR>" +
                "e.g. %<BR>e.g. GUID")]
        [OzA_List("Station", Type = typeof(OzGPC_StationID), Order = 30)]
        [DataMember]
        public string StationID
        {
            get { return getStationID(); }
            // Only a friend whose domain is localhost keeps the given station; for every other
            // domain "%" is stored whatever was passed. Domain is derived from ConnectionID, so
            // ConnectionID must be set first, as the constructors, factories and Fork do.
            set {
                if (Domain=="localhost")
                {
                    _stationID = value;
                    return;
                }
                _stationID = "%";
            }
        }


        /// <summary>
        /// Returns a stored non-empty station as is. Without one, it gives "%" when there is no
        /// connection ID or the domain is remote, and this computer's station ID for a localhost
        /// friend. For example, "bob@localhost" with nothing stored reports the local station.
        /// </summary>
        string getStationID()
        {
            if (!string.IsNullOrEmpty(_stationID))
                return _stationID;

            if (ConnectionID==null)
                return "%";

            // My own station?
            if (CyneTraStrings.GetDomain(ConnectionID) == "localhost")
                return OzFeatureMyComputer.StationID;

            return "%";
        }

        /// <summary>
        /// Derived from ConnectionID rather than stored.
        /// </summary>
        public string Domain
        {
            get {
                return CyneTraStrings.GetDomain(ConnectionID);
            }
            // Keeps the username and rebuilds the ID as username@value through the ConnectionID
            // setter, so address clearing and change notification apply. For example, "ann@old"
            // with Domain = "new" becomes "ann@new"; assigning the current domain does nothing.
            set
            {
                string currentUsername, currentDomain;
                CyneTraStrings.GetUsernameAndDomain(ConnectionID, out currentUsername, out currentDomain);
                if (currentDomain==value)
                    return;
                ConnectionID = currentUsername + "@" + value;
            }
        }

        /// <summary>
        /// Holds only an address that differs from the connection ID; the setters store null
        /// instead of a duplicate.
        /// </summary>
        string _address;
        [OzA_Form("Address", 
            Type = typeof(OzGPC_TextBox),
            GroupBox = "Friend",
            TabPage = "General",
            Popup = "The address is used if this friend is a gateway to addressable remote endpoints. " +
                "For example if the is an E-mail connection the address of the friend will be his e-mail address. " +
                "If this friend is a GSM modem, that can send SMS messages. The address of the friend will be a mobile " +
                "phone number.<BR>Leave blank if unsure<BR>e.g. +36201234567")]
        [DataMember]
        public string Address
        {
            get {
                return _address;
            }
            // An address equal to the connection ID is stored as null. Unlike ConnectionID, this
            // setter raises no property change.
            set
            {
                if (_address == value)
                    return;

                if (value == ConnectionID)
                    _address = null;
                else
                    _address = value;
            }
        }
        /// <summary>
        /// List column value: null both when no address is stored and when it equals the connection
        /// ID, so the column shows only a distinct address.
        /// </summary>
        [OzA_List("Address", Type = typeof(OzGPC_Label), Order = 40)]
        public string AddressInList
        {
            get
            {
                if (!string.IsNullOrEmpty(_address))
                {
                    if (_address!=ConnectionID)
                        return _address;
                    return null;
                }
                return null;
            }
        }
        
        /// <summary>
        /// Chooses the bracket form [address] instead of (address) in GetID and
        /// GetConnectionIDWithOptionalAddress.
        /// </summary>
        [OzA_Form("AddressRequired", Type = typeof(OzGPC_CheckBox), GroupBox = "Friend", TabPage = "General",
            Label = "", After="Address mandatory",
            Popup = "Check this box if the address is required. For example " +
                "if this is a gateway to SMS and E-mail friends, this checkbox should be checked.")]
        [OzA_List("Address required", Type = typeof(OzGPC_CheckboxIndicationLabel), Order = 50)]
        [DataMember]
        public bool AddressRequired { get; set; }

        /// <summary>
        /// True only for a non-empty address that differs from the connection ID.
        /// </summary>
        public bool HasAddress()
        {
            if (string.IsNullOrEmpty(Address))
                return false;

            if (Address == ConnectionID)
                return false;

            return true;
        }

        // *** info about the friend

        [DataMember]
        public string TypeName;
        /// <summary>
        /// These public type fields are embedded as &lt;TypeName,TypeNameNice&gt; by
        /// GetIDWithNameAndType. That method strips &lt;, &gt;, quote, semicolon and comma from
        /// both fields in place.
        /// </summary>
        [DataMember]
        public string TypeNameNice;

        /// <summary>
        /// Returns the friend itself, so the icon column receives the whole object rather than one
        /// field.
        /// </summary>
        [OzA_List("Type", Label="", Type = typeof(OzGPC_FriendTypeIcon), Order = 5)]
        public OzFriend TypeIcon
        {
            get { return this; }
        }


        /// <summary>
        /// With a non-empty address it uses GetID, which can rewrite ConnectionID and Address.
        /// Otherwise it gives connection ID and station, e.g. "ann@host" and "%" give "ann@host@%".
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Address))
                return GetID();
            return ConnectionID + "@" + StationID;
        }

        // *** connection to managed varaibles

        public OzConnectionState ConnectionState
        {
            get { return _connectionState; }
            // Only a real change stores the value and runs CallEvents, so calling Connect twice
            // raises events once.
            set
            {
                if (_connectionState == value)
                    return;
                _connectionState = value;
                CallEvents();
            }
        }
        /// <summary>
        /// Read directly by HandleAvailabilityUpdate and CallEvents; assign it through
        /// ConnectionState when events are wanted.
        /// </summary>
        OzConnectionState _connectionState;

        public OzConnectionMode ConnectionMode { get; set; }

        public OzDesiredConnectionState DesiredConnectionState { get; set; }

        /// <summary>
        /// Refreshed by CallEvents with the state's text after each change.
        /// </summary>
        public string ConnectionStateInfo { get; set; }

        public OzLogSource LogSource {
            get { return M.LogSource; }
        }


        // *** keys

        string _RSAPublicKey;
        /// <summary>
        /// Change notification is raised under PubKeyPresent, the list column derived from this
        /// key, and only when the value differs.
        /// </summary>
        [DataMember]
        [OzA_Form("RSAPublicKey ", 
            Order = 40,
            Label = "Public key", 
            LabelPosition=OzA.LabelPosition.Before,
            Type=typeof(OzGPC_TextArea_10Lines),
            GroupBox="RSA", TabPage="Advanced",
            Popup="Clear this field to reset the key")]
        public string RSAPublicKey
        {
            get {
                return _RSAPublicKey;
            }
            set
            {
                if (_RSAPublicKey==value)
                    return;
                _RSAPublicKey = value;
                CallOnPropertyChanged("PubKeyPresent");
            }
        }
        /// <summary>
        /// True for any non-empty public key; shown as a checkbox indicator in the list.
        /// </summary>
        [OzA_List("PubKeyPresent", Label = "PubKey", Type = typeof(OzGPC_CheckboxIndicationOnOnly), Order = 50)]
        public bool PubKeyPresent
        {
            get {
                return !string.IsNullOrEmpty(RSAPublicKey);
            }
        }


        string _RSAPrivateKey;
        /// <summary>
        /// Persisted but has no form attribute. Its setter notifies PrivKeyPresent only when the
        /// value changes.
        /// </summary>
        [DataMember]
        public string RSAPrivateKey
        {
            get {
                return _RSAPrivateKey;
            }
            set {
                if (_RSAPrivateKey==value)
                    return;
                _RSAPrivateKey = value;
                CallOnPropertyChanged("PrivKeyPresent");
            }
        }
        [OzA_List("PrivKeyPresent", Label = "PrivKey", Type = typeof(OzGPC_CheckboxIndicationOnOnly), Order = 51)]
        public bool PrivKeyPresent
        {
            get
            {
                return !string.IsNullOrEmpty(RSAPrivateKey);
            }
        }
        /// <summary>
        /// Filled by CreateFromAccount from the account password through CyneTraStrings.sha256.
        /// UpdateKeysIfPasswordUpdated compares against it to decide whether new keys replace the
        /// stored ones.
        /// </summary>
        [DataMember]
        [OzA_Form("RSAPrivateKeyPasswordHashSHA256",
            Order = 50,
            Label = "Key hash",
            LabelPosition = OzA.LabelPosition.Before,
           Type = typeof(OzGPC_TextBox), 
            GroupBox = "RSA", 
            TabPage = "Advanced",
            Popup = "Clear this field to reset the key")]
        public string RSAPrivateKeyPasswordHashSHA256 { get; set; }

        /// <summary>
        /// Returns false if either key argument is empty. It also returns false when the hash
        /// equals the stored one and a private key already exists. Otherwise it stores both keys
        /// and the hash and returns true. A new hash, or an equal hash with an empty private key,
        /// accepts the new pair.
        /// </summary>
        public bool UpdateKeysIfPasswordUpdated(string rsaPublic, string rsaPrivate, string passwordHash)
        {
            if (string.IsNullOrEmpty(rsaPublic))
                return false;
            if (string.IsNullOrEmpty(rsaPrivate))
                return false;

            if (passwordHash==RSAPrivateKeyPasswordHashSHA256 && 
                (!string.IsNullOrEmpty(RSAPrivateKey)))
                return false;

            RSAPublicKey = rsaPublic;
            RSAPrivateKey = rsaPrivate;
            RSAPrivateKeyPasswordHashSHA256 = passwordHash;
            return true;
        }

        // *** events

        public event EventHandler<OzConnEventArgs> OnConnectionStateChanged;

        /// <summary>
        /// Each CallOn method raises its event through the Raise extension with this friend as
        /// sender. CallEvents raises this event on every state change, before the per-state event.
        /// </summary>
        public void CallOnConnectionStateChanged()
        {
            OnConnectionStateChanged.Raise(this, new OzConnEventArgs(this));
        }

        public event EventHandler<OzConnEventArgs> OnConnecting;

        public void CallOnConnecting()
        {
            OnConnecting.Raise(this, new OzConnEventArgs(this));
        }

        public event EventHandler<OzConnEventArgs> OnConnected;

        public void CallOnConnected()
        {
            OnConnected.Raise(this, new OzConnEventArgs(this));
        }

        public event EventHandler<OzConnEventArgs> OnDisconnecting;

        public void CallOnDisconnecting()
        {
            OnDisconnecting.Raise(this, new OzConnEventArgs(this));
        }

        public event EventHandler<OzConnEventArgs> OnDisconnected;

        public void CallOnDisconnected()
        {
            OnDisconnected.Raise(this, new OzConnEventArgs(this));
        }

        public event EventHandler<OzConnStateTextArgs> OnStatusTextChanged;

        public void CallOnStatusTextChanged(string stateText, string previousState)
        {
            OnStatusTextChanged.Raise(this, new OzConnStateTextArgs(stateText, previousState));
        }

        public event EventHandler OnDisposed;

        public void CallOnDisposed()
        {
            OnDisposed.Raise(this, new EventArgs());
        }

        // *** factory
        public OzFriend Fork()
        {
            // Copies identity and type fields only. Keys, the hash, the connection state and the
            // cached account stay at their defaults. ConnectionID is assigned before StationID so
            // the station setter sees the right domain. A localhost friend with no stored station
            // passes the local station ID on to the fork.
            return new OzFriend
            {
                ConnectionID = ConnectionID,
                Address = Address,
                StationID = StationID,
                TypeName = TypeName,
                TypeNameNice = TypeNameNice,
                Name = Name,
                AddressRequired = AddressRequired
            };
        }

        // *** utils

        public void Connect()
        {
            // Only sets the state; events follow through the setter when the value changes.
            ConnectionState = OzConnectionState.Connected;
        }

        public void ConnectionLost(string reason = "") {
            ConnectionState = OzConnectionState.Disconnected;
        }

        public void Disconnect(string reason = "")
        {
            ConnectionState = OzConnectionState.Disconnected;
        }

        /// <summary>
        /// For remote friends it writes "%" through the setter, which already stores "%" for any
        /// non-localhost domain; localhost friends keep their station.
        /// </summary>
        public void ClearStationForNotLocalhost()
        {
            // My own station?
            if (CyneTraStrings.GetDomain(ConnectionID) == "localhost")
                return;

            StationID = "%";
        }

        /// <summary>
        /// Runs in this order: the generic changed event, the friend account notification, the info
        /// text refresh, then at most one per-state event. Because of that order, handlers of
        /// OnConnectionStateChanged still see the previous ConnectionStateInfo.
        /// </summary>
        public void CallEvents() {
            CallOnConnectionStateChanged();
            notifyFriendsAboutConnectionStateChanged();
            ConnectionStateInfo = _connectionState.GetString;
            switch (_connectionState.Get)
            {
                case OzConnectionState.Disconnected:
                    CallOnDisconnected();
                    break;
                case OzConnectionState.Connected:
                    CallOnConnected();
                    break;
                case OzConnectionState.Connecting:
                    CallOnConnecting();
                    break;
                case OzConnectionState.Disconnecting:
                    CallOnDisconnecting();
                    break;
            }
        }


        /// <summary>
        /// Builds connectionID@station followed by the address, in brackets when required or
        /// parentheses otherwise. For example, "ann@host", station "%" and address "+3620" give
        /// "ann@host@% (+3620)". It also rewrites the object: a null ConnectionID becomes "", and
        /// delimiter characters are removed from Address through its setter so they cannot clash
        /// with the surrounding brackets.
        /// </summary>
        protected override string GetID()
        {
            if (ConnectionID==null)
                ConnectionID = "";
            if (Address == null)
                Address = "";

            // parantheses and brackets are not allowed in address (part of the friend ID)
            if (Address.Contains("(")||Address.Contains(")"))
                Address = Address.Replace("(", "").Replace(")", "");
            // Semicolons are removed only when a square bracket is present, not in the parenthesis
            // branch.
            if (Address.Contains("[") || Address.Contains("]"))
                Address = Address.Replace("[", "").Replace("]", "").Replace(";","");


            if (AddressRequired)
                return ConnectionID + "@" + StationID + " [" +
                        Address + "]";
            return ConnectionID + "@" + StationID + " (" + Address + ")";
        }

        /// <summary>
        /// Like GetID but without the station, and it does not modify the object. It returns the
        /// bare connection ID when the address is empty or equal to it. For example, "ann@host"
        /// with address "x@y", not required, gives "ann@host (x@y)".
        /// </summary>
        public string GetConnectionIDWithOptionalAddress()
        {
            if (string.IsNullOrEmpty(Address))
                return ConnectionID;
            if (Address == ConnectionID)
                return ConnectionID;
            if (AddressRequired)
                return ConnectionID + " [" +
                        Address + "]";
            return ConnectionID + " (" + Address + ")";
        }

        /// <summary>
        /// Puts the quoted name before the ID when a name exists. For example, name Ann,
        /// "ann@host", station "%" and no address give "Ann" ann@host@% (), because GetID turns the
        /// missing address into an empty one.
        /// </summary>
        public string GetIDWithName()
        {
            if (string.IsNullOrEmpty(Name))
                return GetID();
            return "\"" + Name + "\" " + GetID();
        }

        /// <summary>
        /// Without any type information it returns plain GetID. Otherwise it quotes "name
        /// &lt;type,nicetype&gt;" before the ID, after stripping delimiter characters from Name,
        /// TypeName and TypeNameNice in place. Calling it therefore changes those fields
        /// permanently. Commas are removed from the type names, where a comma separates the two
        /// parts, but kept in Name.
        /// </summary>
        public string GetIDWithNameAndType()
        {
            if (string.IsNullOrEmpty(TypeName)&&(string.IsNullOrEmpty(TypeNameNice)))
                return GetID();
            if (Name==null)
                Name = "";
            Name = Name.Replace("<", "");
            Name = Name.Replace(">", "");
            Name = Name.Replace("\"", "");
            Name = Name.Replace(";", "");

            if (TypeNameNice==null)
                TypeNameNice = "";
            TypeNameNice = TypeNameNice.Replace("<", "");
            TypeNameNice = TypeNameNice.Replace(">", "");
            TypeNameNice = TypeNameNice.Replace("\"", "");
            TypeNameNice = TypeNameNice.Replace(";", "");
            TypeNameNice = TypeNameNice.Replace(",", "");


            if (TypeName == null)
                TypeName = "";
            TypeName = TypeName.Replace("<", "");
            TypeName = TypeName.Replace(">", "");
            TypeName = TypeName.Replace("\"", "");
            TypeName = TypeName.Replace(";", "");
            TypeName = TypeName.Replace(",", "");

            return "\"" + Name + " <" + TypeName + "," + TypeNameNice + ">\" " + GetID();
        }


        /// <summary>
        /// Picks the first available display name: Name, then the username part of Address, then
        /// that of ConnectionID, and finally "Unknown".
        /// </summary>
        public string GetName()
        {
            if (!string.IsNullOrEmpty(Name))
                return Name;

            if (!string.IsNullOrEmpty(Address))
                return CyneTraStrings.GetUsername(Address);

            if (!string.IsNullOrEmpty(ConnectionID))
                return CyneTraStrings.GetUsername(ConnectionID);

            return "Unknown";
        }

        /// <summary>
        /// Looks up the chat account using the connection ID without a station and caches the
        /// result. A null lookup is not cached, so later reads retry. Changing ConnectionID
        /// afterwards does not clear a cached account.
        /// </summary>
        public OzChatAccount Account
        {
            get {
                if (_account != null)
                    return _account;
                string userAtdomain = CyneTraStrings.GetUsernameAndDomainWithoutStation(ConnectionID);
                if (string.IsNullOrEmpty(userAtdomain))
                    return null;

                _account = OzChatAccountManager.Instance.FindChatAccount(userAtdomain);
                return _account;
            }
        }
        OzChatAccount _account;


        /// <summary>
        /// Splits a user@domain@station string. User@domain must equal ConnectionID exactly, while
        /// the station passes under StationIDMatches wildcards; the address is not compared.
        /// </summary>
        public bool Matches(string userAtdomainAtStation)
        {
            string u, d, s;
            CyneTraStrings.GetUsernameAndDomainAndStation(userAtdomainAtStation, out u, out d, out s);
            if (ConnectionID != u + "@" + d)
                return false;
            if (!StationIDMatches(s, StationID))
                return false;
            return true;
        }

        /// <summary>
        /// Requires identical connection IDs, while address and station match loosely: an empty or
        /// "%" side matches anything. So a friend without an address matches one with any address.
        /// </summary>
        public bool Matches(OzFriend friend)
        {
            if (
                    (ConnectionID == friend.ConnectionID) &&
                    (AddressMatches(Address, friend.Address)) &&
                    (StationIDMatches(StationID, friend.StationID))
                    )
                return true;
            return false;
        }

        /// <summary>
        /// Same test as Matches(friend), except that on each side an address equal to that side's
        /// connection ID is treated as absent, and therefore acts as a wildcard.
        /// </summary>
        public bool MatchesAddressedFriend(OzFriend friend)
        {
            string snip = _address;
            if (snip==ConnectionID)
                snip = null;
            string other = friend.Address;
            if (other == friend.ConnectionID)
                other = null;
            if (
                    (ConnectionID == friend.ConnectionID) &&
                    (AddressMatches(snip, other)) &&
                    (StationIDMatches(StationID, friend.StationID))
                    )
                return true;
            return false;
        }



        /// <summary>
        /// Loose, symmetric comparison: equal values, or null, empty or "%" on either side, match.
        /// For example, "%" and "GUID1" match, but "GUID1" and "GUID2" do not. Values are compared
        /// with ==, so the test is ordinal and case-sensitive.
        /// </summary>
        public static bool StationIDMatches(string stationID1, string stationID2)
        {
            if (stationID1 == stationID2)
                return true;
            if (string.IsNullOrEmpty(stationID1))
                return true;
            if (string.IsNullOrEmpty(stationID2))
                return true;
            if (stationID1=="%")
                return true;
            if (stationID2=="%")
                return true;
            return false;
        }

        /// <summary>
        /// Compares this friend's effective station, including getStationID's fallback, with the
        /// given one.
        /// </summary>
        public bool StationIDMatches(string stationID)
        {
            return StationIDMatches(StationID, stationID);
        }



        /// <summary>
        /// Same rules as StationIDMatches: for example, "" and "+3620" match, while "+3620" and
        /// "+3630" do not.
        /// </summary>
        public static bool AddressMatches(string address1, string address2)
        {
            if (address1 == address2)
                return true;
            if (string.IsNullOrEmpty(address1))
                return true;
            if (string.IsNullOrEmpty(address2))
                return true;
            if (address1 == "%")
                return true;
            if (address2 == "%")
                return true;
            return false;
        }



        /// <summary>
        /// Used by Fork and the factories, which fill fields through object initialisers or
        /// assignments.
        /// </summary>
        public OzFriend()
        {
            
        }

        /// <summary>
        /// Splits user@domain@station and sets the address to user@domain. The Address setter
        /// stores that as null because it equals ConnectionID, so the friend ends up with no
        /// address. For a remote domain the station becomes "%".
        /// </summary>
        public OzFriend(string connectionID)
        {
            string username, domain, station;
            CyneTraStrings.GetUsernameAndDomainAndStation(connectionID, out username, out domain, out station);
            ConnectionID = username+"@"+domain;
            StationID = station;
            Address = username + "@" + domain;
        }

        /// <summary>
        /// Same split, but keeps the given address unless it equals the user@domain part.
        /// </summary>
        public OzFriend(string connectionID, string address)
        {
            string username, domain, station;
            CyneTraStrings.GetUsernameAndDomainAndStation(connectionID, out username, out domain, out station);
            ConnectionID = username + "@" + domain;
            StationID = station;
            Address = address;
        }

        /// <summary>
        /// Takes the parts as given without splitting. ConnectionID is set first so the StationID
        /// setter can check the domain.
        /// </summary>
        public OzFriend(string connectionID, string address, string station)
        {
            ConnectionID = connectionID;
            Address = address;
            StationID = station;
        }

        /// <summary>
        /// Splits a friend ID into type, nice type, name, user, domain, station, address and the
        /// required flag using CyneTraStrings. It then assigns them in initialiser order, with
        /// ConnectionID before StationID.
        /// </summary>
        public static OzFriend CreateFromID(string friendID)
        {
            string type, typeNice, name, username, domain, station, address;
            bool addressRequired;
            CyneTraStrings.GetTypeNameAndNicenameAndUsernameAndDomainAndStationAndAddress(friendID, out type, out typeNice, out name, out username, out domain, out station, out address, out addressRequired);
            OzFriend ret = new OzFriend
            {
                ConnectionID = username + "@" + domain,
                Address = address,
                StationID = station,
                Name = name,
                TypeName = type,
                TypeNameNice = typeNice,
                AddressRequired = addressRequired
            };

            return ret;
        }

        /// <summary>
        /// Uses c.ID as both connection ID and address, so no address is stored. The station is
        /// this computer's, kept only for a localhost domain and otherwise stored as "%". The
        /// friend is found or created through the client friend manager, and the caller receives a
        /// fork rather than the managed instance.
        /// </summary>
        public static OzFriend CreateFromC(OzC c)
        {
            // The runtime type supplies TypeName and, through its attribute, TypeNameNice.
            Type t = c.GetType();

            OzFriend ret = new OzFriend();
            if (c is OzUser)
                ret.Name = ((OzUser)c).FullName;

            ret.ConnectionID = c.ID;
            ret.Address = c.ID;
            ret.AddressRequired = c.IsToAddressRequired();
            ret.StationID = OzFeatureMyComputer.StationID;
            ret.TypeName = t.Name;
            ret.TypeNameNice = OzA_NiceTypeName.GetName(t);
            return OzFriendManagerOfClient.Instance.FindOrCreateFriend(ret).Fork();
        }

        /// <summary>
        /// Connection ID and address are the same name@domain, so the address is stored as null.
        /// Keys are copied only when the account has an RSA key: the public key plus the account's
        /// encoded private key. The password hash is set only for a non-empty password, so
        /// UpdateKeysIfPasswordUpdated can later compare hashes.
        /// </summary>
        public static OzFriend CreateFromAccount(OzChatAccount account)
        {
            OzFriend ret = new OzFriend();
            ret.ConnectionID = account.NameAtDomain;
            ret.Address = account.NameAtDomain;
            ret.StationID = account.StationID;
            ret.Name = account.NickName;
            ret.TypeName = account.TypeName;
            ret.TypeNameNice = account.TypeNameNice;
            ret.AddressRequired = account.AddressRequired;
            if (account.RSAKey!=null)
            {
                ret.RSAPublicKey = account.RSAKey.PublicKey;
                ret.RSAPrivateKey = account.RSAKeyEncoded;
                // to allow modification of public key
                if (!string.IsNullOrEmpty(account.Password))
                    ret.RSAPrivateKeyPasswordHashSHA256 = CyneTraStrings.sha256(account.Password);
            }

                return ret;
        }

        /// <summary>
        /// Picks the station from av.Domain; the StationID setter then applies its own localhost
        /// check against the ConnectionID just copied from av.
        /// </summary>
        public static OzFriend CreateFromAvailability(OzAvailability av)
        {
            OzFriend ret = new OzFriend();
            ret.ConnectionID = av.ConnectionID;
            ret.Address = av.Address;
            if (av.Domain == "localhost")
                ret.StationID = av.StationID;
            else
                ret.StationID = "%";
            ret.Name = av.Name;
            ret.TypeName = av.TypeName;
            ret.TypeNameNice = av.TypeNameNice;
            ret.AddressRequired = av.AddressRequired;
            return ret;
        }

        /// <summary>
        /// Resets the connection fields for both loaded and newly created friends before the base
        /// initialisation runs.
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            setupConnectionManagement();
            base.InitLoadedOrCreated(createAction);
        }

        protected override void SafeDispose()
        {
            // The disposed event is raised before base disposal, so handlers run while the friend
            // is still intact.
            CallOnDisposed();
            base.SafeDispose();
        }
    }
}
