/*
 * Represents a possible conversation member by a connection ID of the form user@domain, a station
 * ID and an optional address, and turns these into ID strings and back. The matching methods treat
 * empty values and % as wildcards for station and address, so one record can stand for every
 * station of a domain. Connection state is not negotiated here: availability records from the
 * client availability manager set it, and each change raises the connection events and notifies
 * the chat accounts of this friend's friends. The item also stores an RSA key pair with a password
 * hash that decides when the keys are replaced. Assignment order matters, because the StationID
 * and Address setters both depend on the current ConnectionID.
 */
using Ozeki.Libs.Rsx;
using Ozeki.Libs.Rsx.Xml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Friend")]
    [OzA_Icon("OzIcon_social_media/037-chat.svg")]
    [OzA_Description("A friend is a possible member in a conversation. It can be a human, an app or a device. It can also be a gateway toaddressable remote users.")]
    [DataContract(Name = "OzFriend", Namespace = "Ozeki")]
    public class OzFriend : OzManagedItem, IOzConnectionManagement, IOzLogSource
    {
        private string _RSAPublicKey;
        [DataMember()]
        public string TypeName;
        [DataMember()]
        public string TypeNameNice;
        /// <summary>
        /// A change announces only the derived PubKeyPresent flag; assigning the same value raises
        /// nothing.
        /// </summary>
        [DataMember]
        [OzA_Form("RSAPublicKey ", Order = 40, Label = "Public key", LabelPosition = OzA.LabelPosition.Before, Type = typeof(OzGPC_TextArea_10Lines), GroupBox = "RSA", TabPage = "Advanced", Popup = "Clear this field to reset the key")]
        public string RSAPublicKey
        {
            get { return _RSAPublicKey; }
            set
            {
                if (_RSAPublicKey == value) return;
                _RSAPublicKey = value;
                CallOnPropertyChanged("PubKeyPresent");
            }
        }
        /// <summary>
        /// True for any non-empty public key. It is computed on each read and never stored.
        /// </summary>
        [OzA_List("PubKeyPresent", Label = "PubKey", Type = typeof(OzGPC_CheckboxIndicationOnOnly), Order = 50)]
        public bool PubKeyPresent
        {
            get
            {
                return !string.IsNullOrEmpty(RSAPublicKey);
            }
        }

        private string _RSAPrivateKey;
        /// <summary>
        /// Follows the same pattern as the public key: a change announces PrivKeyPresent.
        /// CreateFromAccount fills it from the account's encoded key.
        /// </summary>
        [DataMember]
        public string RSAPrivateKey
        {
            get { return _RSAPrivateKey; }
            set
            {
                if (_RSAPrivateKey == value) return;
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
        /// SHA-256 hash of the account password, set by CreateFromAccount.
        /// UpdateKeysIfPasswordUpdated compares against it.
        /// </summary>
        [DataMember]
        [OzA_Form("RSAPrivateKeyPasswordHashSHA256", Order = 50, Label = "Key hash", LabelPosition = OzA.LabelPosition.Before, Type = typeof(OzGPC_TextBox), GroupBox = "RSA", TabPage = "Advanced", Popup = "Clear this field to reset the key")]
        public string RSAPrivateKeyPasswordHashSHA256 { get; set; }

        /// <summary>
        /// Returns false without changes when either new key is empty, or when the hash equals the
        /// stored one and a private key is already stored. Otherwise it overwrites all three fields
        /// and returns true. Example: with stored hash H and a private key, a call with H gives
        /// false. A call with H2, or with H while the stored private key is empty, overwrites the
        /// fields and gives true.
        /// </summary>
        public bool UpdateKeysIfPasswordUpdated(String rsaPublic, String rsaPrivate, String passwordHash)
        {
            if (String.IsNullOrEmpty(rsaPublic)) return false;
            if (String.IsNullOrEmpty(rsaPrivate)) return false;
            if (passwordHash == RSAPrivateKeyPasswordHashSHA256 && !String.IsNullOrEmpty(RSAPrivateKey)) return false;

            RSAPublicKey = rsaPublic;
            RSAPrivateKey = rsaPrivate;
            RSAPrivateKeyPasswordHashSHA256 = passwordHash;

            return true;
        }

        private OzChatAccount _account;
        /// <summary>
        /// Resolved on demand from ConnectionID with the station part removed. Once an account is
        /// found it is cached and returned from then on, even after ConnectionID changes. A failed
        /// lookup leaves the field null, so it is retried on the next read.
        /// </summary>
        public OzChatAccount Account
        {
            get
            {
                if (_account != null) return _account;
                String username = CyneTraStrings.GetUsernameAndDomainWithoutStation(ConnectionID);
                if (String.IsNullOrEmpty(username)) return null;
                _account = OzChatAccountManager.Instance.FindChatAccount(username);
                return _account;
            }
        }

        private OzConnectionState _connectionState;
        /// <summary>
        /// Writes the backing field directly, so resetting to Disconnected raises no events. It is
        /// called before base initialisation on every load or creation.
        /// </summary>
        private void setupConnectionManagement()
        {
            _connectionState = OzConnectionState.Disconnected;
            DesiredConnectionState = OzDesiredConnectionState.Disconnected;
            ConnectionMode = OzConnectionMode.ConnectionOriented;
            Enabled = OzEnabledType.Enabled;
        }
        public OzEnabledType Enabled { get; set; }
        public OzConnectionMode ConnectionMode { get; set; }
        public OzDesiredConnectionState DesiredConnectionState { get; set; }
        public string ConnectionStateInfo { get; set; }


        /// <summary>
        /// Events fire only on a real change; assigning the current state is ignored.
        /// </summary>
        public OzConnectionState ConnectionState
        {
            get { return _connectionState; }
            set
            {
                if (_connectionState == value) return;
                _connectionState = value;
                CallEvents();
            }
        }

        /// <summary>
        /// Raises the general change event and notifies the friends' accounts first, then refreshes
        /// ConnectionStateInfo and raises the event for the specific state. Handlers of the first
        /// two steps therefore still read the previous info text. A state outside the four cases
        /// raises only the general event and the notification.
        /// </summary>
        public void CallEvents()
        {
            CallOnConnectionStateChanged();
            notifyFriendsAboutConnectionStateChanged();

            ConnectionStateInfo = _connectionState.GetString;
            switch (_connectionState.Get)
            {
                case OzConnectionState.Connecting:
                    CallOnConnecting();
                    break;
                case OzConnectionState.Connected:
                    CallOnConnected();
                    break;
                case OzConnectionState.Disconnecting:
                    CallOnDisconnecting();
                    break;
                case OzConnectionState.Disconnected:
                    CallOnDisconnected();
                    break;
            }
        }
        public void Connect()
        {
            ConnectionState = OzConnectionState.Connected;  // just to set friends are online
        }
        public void ConnectionLost(string reason = "")
        {
            ConnectionState = OzConnectionState.Disconnected;  // set friend offline
        }
        public void Disconnect(string reason = "")
        {
            ConnectionState = OzConnectionState.Disconnected;  // set friend offline
        }

        public OzLogSource LogSource
        {
            get
            {
                return M.LogSource;
            }
        }


        /// <summary>
        /// Each CallOn method raises its event through Raise, with new arguments that carry this
        /// friend.
        /// </summary>
        public event EventHandler<OzConnEventArgs> OnConnectionStateChanged;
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

        /// <summary>
        /// A Connected update marks the friend online at once. Any other update marks it offline
        /// only after checking every availability record.
        /// </summary>
        public void HandleAvailabilityUpdate(OzAvailability av)
        {
            if (av.ConnectionState == OzConnectionState.Connected)
            {
                ConnectionState = OzConnectionState.Connected;
            }
            else
            {
                // Reached only when this update is not Connected.
                // The friend stays online while any other matching availability record, for
                // example from another station, is still Connected.
                OzQuery<OzAvailability> result = OzAvailabilityManagerOfClient.Instance.Select();
                if (result.Where(x => x.Matches(this) && x.ConnectionState == OzConnectionState.Connected).Query().Count > 0)
                {
                    return;
                }

                ConnectionState = OzConnectionState.Disconnected;
            }
        }

        /// <summary>
        /// Recomputes the state from every availability record matching this friend: online if at
        /// least one is Connected. Through the setter, events fire only when the result differs
        /// from the current state.
        /// </summary>
        public void setupConnectionState()
        {
            OzQuery<OzAvailability> result = OzAvailabilityManagerOfClient.Instance.Select();

            if (result.Where(x => x.Matches(this) && x.ConnectionState == OzConnectionState.Connected).Query().Count > 0)
            {
                ConnectionState = OzConnectionState.Connected;
            }
            else
            {
                ConnectionState = OzConnectionState.Disconnected;
            }
        }

        /// <summary>
        /// Proceeds only when GetItemManager returns the client friend manager. For each friend of
        /// this one, the first chat account whose own friend form matches that friend is told about
        /// this friend. Friends without a matching account are skipped.
        /// </summary>
        private void notifyFriendsAboutConnectionStateChanged()
        {
            if (M.GetItemManager() == null) return;
            if (M.GetItemManager() != OzFriendManagerOfClient.Instance) return;

            List<OzFriend> friendsOfThis = OzFriendshipManagerOfClient.Instance.GetFriendsOf(this);
            foreach (var f in friendsOfThis)
            {
                var acc = OzChatAccountManager.Instance.Select().Where(x => x.ToFriend().Matches(f)).Query();
                if (acc.Count == 0) continue;
                acc[0].CallOnFriendAvailabiltyUpdated(this);
            }
        }

        /// <summary>
        /// Copies only the identity fields and Name; RSA keys, connection state and event handlers
        /// are not carried over. ConnectionID is assigned before StationID because the StationID
        /// setter reads the domain from it. The StationID read here may be a derived value, which
        /// the copy then passes to its own setter.
        /// </summary>
        public OzFriend Fork()
        {
            return new OzFriend() { ConnectionID = ConnectionID, Address = Address, StationID = StationID, TypeName = TypeName, TypeNameNice = TypeNameNice, Name = Name, AddressRequired = AddressRequired };
        }

        /// <summary>
        /// A non-localhost friend is set to match every station through %.
        /// </summary>
        public void ClearStationForNotLocalhost()
        {
            if (CyneTraStrings.GetDomain(ConnectionID) == "localhost") return;
            else StationID = "%";
        }
        /// <summary>
        /// Builds ConnectionID@StationID followed by the address, in square brackets when
        /// AddressRequired and otherwise in round brackets. Brackets are first removed from Address
        /// so it cannot close the wrapper early, and a square bracket also causes semicolons to be
        /// dropped; these changes are written back to the properties. Example: user@localhost,
        /// station S1 and address (+100), not required, give user@localhost@S1 (+100).
        /// </summary>
        protected override string GetID()
        {
            if (this.ConnectionID == null) this.ConnectionID = "";
            if (this.Address == null) this.Address = "";
            if (this.Address.Contains("(") || this.Address.Contains(")")) Address = this.Address.Replace("(", "").Replace(")", "");
            if (this.Address.Contains("[") || this.Address.Contains("]")) Address = this.Address.Replace("[", "").Replace("]", "").Replace(";", "");
            if (this.AddressRequired)
            {
                return ConnectionID + "@" + StationID + " [" + Address + "]";
            }
            else
            {
                return ConnectionID + "@" + StationID + " (" + Address + ")";
            }
        }

        public String GetConnectionIDWithOptionalAddress()
        {
            if (string.IsNullOrEmpty(Address) || Address == ConnectionID)
            {
                return ConnectionID;
            }

            if (AddressRequired) return ConnectionID + " [" + Address + "]";
            return ConnectionID + " (" + Address + ")";
        }

        /// <summary>
        /// Prefixes the GetID string with Name in double quotes and a space when Name is set.
        /// </summary>
        public String GetIDWithName()
        {
            if (string.IsNullOrEmpty(Name))
            {
                return GetID();
            }

            return "\"" + Name + "\" " + GetID();
        }

        /// <summary>
        /// Produces Name &lt;TypeName,TypeNameNice&gt; in double quotes followed by GetID, or just
        /// GetID when both type names are empty. Angle brackets, double quotes and semicolons are
        /// stripped from all three fields, and commas from the two type names because a comma
        /// separates them. The cleaned values replace the stored ones.
        /// </summary>
        public String GetIDWithNameAndType()
        {
            if ((TypeName == null || TypeName == "") && (TypeNameNice == null || TypeNameNice == "")) return GetID();
            if (Name == null) Name = "";
            Name = Name.Replace("<", "").Replace(">", "").Replace("\"", "").Replace(";", "");
            if (TypeNameNice == null) TypeNameNice = "";
            TypeNameNice = TypeNameNice.Replace("<", "").Replace(">", "").Replace("\"", "").Replace(";", "").Replace(",", "");
            if (TypeName == null) TypeName = "";
            TypeName = TypeName.Replace("<", "").Replace(">", "").Replace("\"", "").Replace(";", "").Replace(",", "");
            return "\"" + Name + " <" + TypeName + "," + TypeNameNice + ">\" " + GetID();
        }

        /// <summary>
        /// Falls back from Name to the user part of Address, then of ConnectionID, and finally to
        /// Unknown.
        /// </summary>
        public String GetName()
        {
            if (!String.IsNullOrEmpty(Name)) return Name;
            if (!String.IsNullOrEmpty(Address)) return CyneTraStrings.GetUsername(Address);
            if (!String.IsNullOrEmpty(ConnectionID)) return CyneTraStrings.GetUsername(ConnectionID);
            return "Unknown";
        }

        /// <summary>
        /// A localhost friend is looked up per station as localhost@StationID, any other by domain.
        /// An empty string means no record was found.
        /// </summary>
        public String getHomeRelayID()
        {
            OzChatDNSRecord rec;

            if (Domain == "localhost")
            {
                rec = OzChatDNSClient.Instance.LookupDNSRecord("localhost@" + StationID, true);

                if (rec == null) return "";
                return rec.RelayStationID;
            }

            rec = OzChatDNSClient.Instance.LookupDNSRecord(Domain, true);

            if (rec == null) return "";
            return rec.RelayStationID;
        }

        /// <summary>
        /// For localhost the friend's own station is its home. Otherwise it is the domain record's
        /// controller station, or empty when there is no record.
        /// </summary>
        public String getHomeStationID()
        {
            if (Domain == "localhost") return StationID;

            var rec = OzChatDNSClient.Instance.LookupDNSRecord(Domain, true);
            if (rec == null) return "";
            return rec.DomainControllerStationID;
        }

        [OzA_Form("Connection ID", Type = typeof(OzGPC_TextBox), GroupBox = "Friend", TabPage = "General", Popup = "The connection ID is the user ID at a domain. This is used to ideintify the user in the conversation.<BR>e.g. john@domain.com")]
        [OzA_List("Connection ID", Type = typeof(OzGPC_Label), Order = 10)]
        [DataMember]
        public string ConnectionID
        {
            get
            {
                return _connectionID;
            }
            // Every assignment announces a change, even an equal value. An address equal to the
            // new ConnectionID is cleared, which keeps the rule that Address is null rather than a
            // copy of ConnectionID.
            set
            {
                _connectionID = value;
                if (_address == value) _address = null;
                CallOnPropertyChanged("Connection ID");
            }
        }

        [DataMember]
        [OzA_Form("Full name", Type = typeof(OzGPC_TextBox), GroupBox = "Friend", TabPage = "General", Popup = "The full name is the real name of the person. This is used to display the user name label in the friend list and the conversation.<BR>e.g. John Smith")]
        [OzA_List("Full name", Type = typeof(OzGPC_Label), Order = 20)]
        public String Name { get; set; }

        [OzA_Form("Station ID", Type = typeof(OzGPC_TextBox), GroupBox = "Friend", TabPage = "General", Popup = "This is the ID of the device (computer, mobile, iot device) this friend is registered at. Empty value or % means all devices in a given domain. Leave blank if unsure.<BR>e.g. %<BR>e.g. GUID")]
        [OzA_List("Station", Type = typeof(OzGPC_StationID), Order = 30)]
        [DataMember]
        public string StationID
        {
            get
            {
                return getStationID();
            }
            set
            {
                if (Domain == "localhost") _stationID = value;
                else _stationID = "%";
            }
        }
        /// <summary>
        /// Returns the stored value, or derives one: % without a ConnectionID, the local computer's
        /// station for a localhost domain, and % otherwise.
        /// </summary>
        private string getStationID()
        {
            if (!String.IsNullOrEmpty(_stationID)) return _stationID;
            if (ConnectionID == null) return "%";
            if (CyneTraStrings.GetDomain(ConnectionID) == "localhost") return OzFeatureMyComputer.StationID;
            return "%";
        }
        /// <summary>
        /// Read from ConnectionID on each access. Setting a different domain rebuilds ConnectionID
        /// as user@domain through its setter, which also raises its change event; an equal domain
        /// changes nothing.
        /// </summary>
        public String Domain
        {
            get
            {
                return CyneTraStrings.GetDomain(ConnectionID);
            }
            set
            {
                string u, d;
                CyneTraStrings.GetUsernameAndDomain(ConnectionID, out u, out d);
                if (d == value) return;
                ConnectionID = u + "@" + value;
            }
        }

        /// <summary>
        /// Backing fields where null means unset. A null _stationID makes StationID derive its
        /// value.
        /// </summary>
        private string _connectionID = null;
        private string _stationID = null;
        private string _address = null;

        [OzA_Form("Address", Type = typeof(OzGPC_TextBox), GroupBox = "Friend", TabPage = "General", Popup = "The address is used if this friend is a gateway to addressable remote endpoints. For example if the is an E-mail connection the address of the friend will be his e-mail address. If this friend is a GSM modem, that can send SMS messages. The address of the friend will be a mobile phone number.<BR>Leave blank if unsure<BR>e.g. +36201234567")]
        [DataMember]
        public string Address
        {
            get
            {
                return _address;
            }
            // A value equal to the current ConnectionID is stored as null, so an address is kept
            // only when it differs from the connection ID.
            set
            {
                if (_address == value) return;
                if (value == ConnectionID)
                {
                    _address = null;
                    return;
                }
                _address = value;
            }
        }

        /// <summary>
        /// The list shows the address only when it is non-empty and differs from ConnectionID, and
        /// shows nothing otherwise.
        /// </summary>
        [OzA_List("Address", Type = typeof(OzGPC_Label), Order = 40)]
        public string AddressInList
        {
            get
            {
                if (!String.IsNullOrEmpty(_address))
                {
                    if (_address != ConnectionID) return _address;
                    else return null;
                }
                else return null;
            }
        }

        [OzA_Form("AddressRequired", Type = typeof(OzGPC_CheckBox), GroupBox = "Friend", TabPage = "General", Label = "", After = "Address mandatory", Popup = "Check this box if the address is required. For example if this is a gateway to SMS and E-mail friends, this checkbox should be checked.")]
        [OzA_List("Address required", Type = typeof(OzGPC_CheckboxIndicationLabel), Order = 50)]
        [DataMember]
        public Boolean AddressRequired { get; set; }

        /// <summary>
        /// Uses the same rule as the list column: an address counts only if it is non-empty and
        /// differs from ConnectionID.
        /// </summary>
        public bool HasAddress()
        {
            if (String.IsNullOrEmpty(Address)) return false;
            if (Address == ConnectionID) return false;
            return true;
        }

        [OzA_List("Type", Label = "", Type = typeof(OzGPC_FriendTypeIcon), Order = 5)]
        public OzFriend TypeIcon
        {
            get { return this; }
        }

        public OzFriend()
            : base()
        {

        }

        /// <summary>
        /// Splits the station off the given ID. Address is set to the same user@domain as
        /// ConnectionID, so the setter stores null and the friend has no address. The station is
        /// kept only for a localhost domain; otherwise % is stored.
        /// </summary>
        public OzFriend(String connectionID)
            : base()
        {
            string u, d, s;
            CyneTraStrings.GetUsernameAndDomainAndStation(connectionID, out u, out d, out s);
            ConnectionID = u + "@" + d;
            StationID = s;
            Address = u + "@" + d;
        }

        /// <summary>
        /// Uses the same split, but keeps the given address unless it equals user@domain.
        /// </summary>
        public OzFriend(String connectionID, String address)
            : base()
        {
            string u, d, s;
            CyneTraStrings.GetUsernameAndDomainAndStation(connectionID, out u, out d, out s);
            ConnectionID = u + "@" + d;
            StationID = s;
            Address = address;
        }

        /// <summary>
        /// Takes connectionID as given, without splitting. ConnectionID is assigned first so the
        /// Address and StationID setters compare against it.
        /// </summary>
        public OzFriend(String connectionID, String address, String station)
            : base()
        {
            ConnectionID = connectionID;
            Address = address;
            StationID = station;
        }

        /// <summary>
        /// Fills a friend from an ID string through the shared parser. The initializer assigns
        /// ConnectionID before Address and StationID, which both depend on it.
        /// </summary>
        public static OzFriend CreateFromID(String friendID)
        {
            string typeName, typeNameNice, name, userName, domain, stationID, address;
            bool addressRequired;
            CyneTraStrings.GetTypeNameAndNicenameAndUsernameAndDomainAndStationAndAddress(friendID, out typeName, out typeNameNice, out name, out userName, out domain, out stationID, out address, out addressRequired);

            return new OzFriend()
            {
                ConnectionID = userName + "@" + domain,
                Address = address,
                StationID = stationID,
                Name = name,
                TypeName = typeName,
                TypeNameNice = typeNameNice,
                AddressRequired = addressRequired
            };
        }

        /// <summary>
        /// Describes a local item as a friend on this station, using the item's ID as both
        /// connection ID and address, so Address ends up null. The friend is found or created in
        /// the client friend manager, and a fork of that managed item is returned. Callers
        /// therefore get a detached copy without keys or connection state.
        /// </summary>
        public static OzFriend CreateFromC(OzC c)
        {
            Type t = c.GetType();

            var f = new OzFriend();
            if (c is OzUser) f.Name = ((OzUser)c).FullName;
            f.ConnectionID = c.ID;
            f.Address = c.ID;
            f.AddressRequired = c.IsToAddressRequired();
            f.StationID = OzFeatureMyComputer.StationID;
            f.TypeName = t.Name;
            f.TypeNameNice = OzA_NiceTypeName.GetName(t);

            return OzFriendManagerOfClient.Instance.FindOrCreateFriend(f).Fork();
        }

        /// <summary>
        /// Builds an unregistered friend from a chat account; Address equals ConnectionID, so it is
        /// stored as null. Keys are copied only when the account has an RSA key, and the password
        /// hash only when the password is non-empty.
        /// </summary>
        public static OzFriend CreateFromAccount(OzChatAccount account)
        {
            var f = new OzFriend();
            f.ConnectionID = account.NameAtDomain;
            f.Address = account.NameAtDomain;
            f.StationID = account.StationID;
            f.Name = account.NickName;
            f.TypeName = account.TypeName;
            f.TypeNameNice = account.TypeNameNice;
            f.AddressRequired = account.AddressRequired;

            if (account.RSAKey != null)
            {
                f.RSAPublicKey = account.RSAKey.PublicKey;
                f.RSAPrivateKey = account.RSAKeyEncoded;
                if (!String.IsNullOrEmpty(account.Password)) f.RSAPrivateKeyPasswordHashSHA256 = CyneTraStrings.sha256(account.Password);
            }
            return f;
        }

        /// <summary>
        /// Builds an unregistered friend from an availability record and keeps the station only for
        /// localhost, as the StationID setter does.
        /// </summary>
        public static OzFriend CreateFromAvailability(OzAvailability av)
        {
            var f = new OzFriend();
            f.ConnectionID = av.ConnectionID;
            f.Address = av.Address;
            if (av.Domain == "localhost") f.StationID = av.StationID;
            else f.StationID = "%";
            f.Name = av.Name;
            f.TypeName = av.TypeName;
            f.TypeNameNice = av.TypeNameNice;
            f.AddressRequired = av.AddressRequired;

            return f;
        }


        /// <summary>
        /// Every loaded or created friend starts Disconnected and connection-oriented before base
        /// initialisation runs.
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            setupConnectionManagement();
            base.InitLoadedOrCreated(createAction);
        }

        /// <summary>
        /// Raises OnDisposed before the base disposal runs.
        /// </summary>
        protected override void SafeDispose()
        {
            CallOnDisposed();
            base.SafeDispose();
        }

        /// <summary>
        /// Parses user@domain@station. The user@domain part must equal ConnectionID exactly, with
        /// case counting, and the station may be a wildcard on either side. The address is not
        /// compared.
        /// </summary>
        public bool Matches(String userAtdomainAtStation)
        {
            string username, domain, station;
            CyneTraStrings.GetUsernameAndDomainAndStation(userAtdomainAtStation, out username, out domain, out station);

            if (ConnectionID != username + "@" + domain) return false;
            if (!StationIDMatches(station, StationID)) return false;

            return true;
        }

        /// <summary>
        /// Requires equal ConnectionIDs. Address and station match when they are equal, or when
        /// either side is empty or %. Example: a friend with no address matches one with address
        /// +100 and station % when their ConnectionIDs agree.
        /// </summary>
        public bool Matches(OzFriend friend)
        {
            if (    ConnectionID == friend.ConnectionID
                 && AddressMatches(Address, friend.Address)
                 && StationIDMatches(StationID, friend.StationID)
               ) return true;
            return false;
        }

        /// <summary>
        /// Works like Matches, but reads the stored address directly and treats an address equal to
        /// its own ConnectionID as empty on both sides before comparing.
        /// </summary>
        public bool MatchesAddressedFriend(OzFriend friend)
        {
            string ownAddress = _address;
            if (ownAddress == ConnectionID) ownAddress = null;

            string friendAddress = friend.Address;
            if (friendAddress == friend.ConnectionID) friendAddress = null;

            if (ConnectionID != friend.ConnectionID) return false;
            if (!AddressMatches(ownAddress, friendAddress)) return false;
            if (!StationIDMatches(StationID, friend.StationID)) return false;

            return true;

        }

        /// <summary>
        /// Symmetric wildcard test: equal values, a null or empty value, or % on either side count
        /// as a match. Example: S1 and % match, S1 and S2 do not.
        /// </summary>
        public static bool StationIDMatches(string stationID1, string stationID2)
        {
            if (stationID1 == stationID2) return true;
            if (String.IsNullOrEmpty(stationID1)) return true;
            if (String.IsNullOrEmpty(stationID2)) return true;
            if (stationID1 == "%") return true;
            if (stationID2 == "%") return true;
            return false;
        }

        public bool StationIDMatches(string stationID)
        {
            return StationIDMatches(StationID, stationID);
        }

        /// <summary>
        /// Applies the same wildcard rules as StationIDMatches to addresses.
        /// </summary>
        public static bool AddressMatches(string address1, string address2)
        {
            if (address1 == address2) return true;
            if (String.IsNullOrEmpty(address1)) return true;
            if (String.IsNullOrEmpty(address2)) return true;
            if (address1 == "%") return true;
            if (address2 == "%") return true;
            return false;
        }

        /// <summary>
        /// With an address, returns the full GetID form, which may clean Address. Without one,
        /// returns ConnectionID@StationID.
        /// </summary>
        public override string ToString()
        {
            if (!String.IsNullOrEmpty(Address))
            {
                return GetID();
            }
            else
            {
                return ConnectionID + "@" + StationID;
            }
        }

    }
}
