/*
 * Models one remote peer station on the P2P network. It keeps serialized settings (identity, keys,
 * endpoints, device details, upload server) next to runtime connection flags that
 * InitLoadedOrCreated2 resets on every load or creation. Per-station collections (users, endpoint
 * log, delivery queue, in/out counters) are created on first access, and the persisted ones are
 * keyed by the StationID current at that moment. Setting StationID the first time to a non-empty
 * value also sets up the station's log sources. Most display properties build HTML strings or GPC
 * controls on each read, and setters raise property-changed names that match their list columns so
 * those columns refresh.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Attributes give the item its display name, icon, description and data-contract identity. The
    /// class is used as a managed item, a log source and a provider of extra tab pages.
    /// </summary>
    [OzA_NiceTypeName("Smart device")]
    [OzA_Icon("OzIcon_manufacturing/028-global.svg")]
    [OzA_Description("A remote station is a device that can be connected through the network")]
    [DataContract(Namespace = "Ozeki", Name = "OzP2PRemoteStation")]

    public class OzP2PRemoteStation : OzManagedItemWithPowersAndDetails, IOzValidItem, IOzLogSource,
        IOzTabpageProvider
    {
        /// <summary>
        /// Runtime flag that is not serialized; when true, createReconnectLink adds a blue "This is
        /// my home relay" label to the Link column.
        /// </summary>
        public bool IsMyHomeRelay;
        /// <summary>
        /// Serialized address text, shown as the last line of DeviceInfo when non-empty.
        /// </summary>
        [DataMember] public string IP;
        private OzItemManager<OzManagedItemWithVisibleName> _users;

        /// <summary>
        /// Used as the persistence list name of Users, as the Users tab title and as the change
        /// name that DateOfLastRegistration and RegisterUser raise, so the Users column (UserList,
        /// which also prints "Seen") refreshes.
        /// </summary>
        private const string ListPropName_Users = "Users";
        /// <summary>
        /// The in/out counters are never made persistent, unlike Users, EndpointLog and Q, so they
        /// restart empty with each new instance.
        /// </summary>
        private OzItemManager<OzStatPduType> _outStat;
        private OzItemManager<OzStatPduType> _inStat;

        /// <summary>
        /// Total of all outgoing increments across every type name; the per-type split lives in
        /// OutStat.
        /// </summary>
        [OzA_List("Out", Label = "Out", Order = 250)]
        public int CountOut { get; set; }

        public OzItemManager<OzStatPduType> OutStat => _outStat ?? createOutStat();

        /// <summary>
        /// Creates the manager only once; later calls return the stored instance.
        /// </summary>
        private OzItemManager<OzStatPduType> createOutStat()
        {
            if (_outStat != null)
                return _outStat;

            _outStat = new OzItemManager<OzStatPduType>();

            return _outStat;
        }


        /// <summary>
        /// Counts one outgoing unit of the given type. For example, the first IncOut("X") adds an
        /// entry with Count 1 and CountOut goes 0 to 1; a second call raises that entry to 2 and
        /// CountOut to 2.
        /// </summary>
        public void IncOut(string typeName)
        {
            // The lookup yields null for a type not seen yet, which selects the create branch
            // below.
            var stat = OutStat[typeName];

            if (stat == null)
            {
                stat = new OzStatPduType {Name = typeName, Count = 1};

                OutStat.Add(stat);
            }
            else
            {
                stat.Count++;
            }

            CountOut++;

            // "Out" is the name of the CountOut list column, so this refreshes that cell.
            CallOnPropertyChanged("Out");
        }

        [OzA_List("In", Label = "In", Order = 251)]
        public int CountIn { get; set; }

        public OzItemManager<OzStatPduType> InStat => _inStat ?? createinStat();

        private OzItemManager<OzStatPduType> createinStat()
        {
            if (_inStat != null)
                return _inStat;

            _inStat = new OzItemManager<OzStatPduType>();


            return _inStat;
        }


        /// <summary>
        /// Mirror of IncOut for incoming units: bumps or creates the per-type entry in InStat,
        /// raises CountIn and refreshes the "In" column.
        /// </summary>
        public void IncIn(string typeName)
        {
            var stat = InStat[typeName];

            if (stat == null)
            {
                stat = new OzStatPduType {Name = typeName, Count = 1};

                InStat.Add(stat);
            }
            else
            {
                stat.Count++;
            }

            CountIn++;

            CallOnPropertyChanged("In");
        }

        private OzItemManager<OzManagedItemWithVisibleName> _endpointLog;

        /// <summary>
        /// Created on first access and persisted under the StationID held at that time; a later
        /// StationID change does not move it.
        /// </summary>
        public OzItemManager<OzManagedItemWithVisibleName> EndpointLog => _endpointLog ?? createEndpointLog();

        private OzItemManager<OzManagedItemWithVisibleName> createEndpointLog()
        {
            if (_endpointLog != null)
                return _endpointLog;

            _endpointLog = new OzItemManager<OzManagedItemWithVisibleName>();
            _endpointLog.MakePersistent("P2P" , "P2P_StationEndpointLog" , StationID , "EndpointLog");

            return _endpointLog;
        }


        /// <summary>
        /// Records each distinct IP taken from an endpoint string once. Any exception from parsing,
        /// lookup or adding is swallowed, so a bad input only means nothing is recorded.
        /// </summary>
        public void RegisterEndpont(string nameAtDomain)
        {
            try
            {
                var ip = ExtractIP(nameAtDomain);

                // Duplicates are ignored, so the log holds one entry per IP, with the IP as both
                // ID and Name.
                if (EndpointLog.ContainsKey(ip))
                    return;

                var x = new OzManagedItemWithVisibleName();
                x.ID = ip;
                x.Name = ip;
                EndpointLog.Add(x);

                OzLogger.Log(M.LogSource , LogLevel.Debug , "Endpoint registered: " + ip);
            }
            catch
            {
                return;
            }
        }

        public string ExtractIP(string ep)
        {
            if (string.IsNullOrEmpty(ep))
                return null;

            var x = ep.Split(new[] {":"} , StringSplitOptions.None);

            // Anything that does not split into exactly three parts, such as an IPv6 address or a
            // string without a port, gives null.
            if (x.Length != 3)
                return null;

            // A middle part shorter than two characters makes Substring throw; RegisterEndpont's
            // catch absorbs that.
            return x[1].Substring(2);
        }

        /// <summary>
        /// The first four device fields appear in the "Device" section of the details table;
        /// ModelName, HardwareCategory and HardwareID are only serialized.
        /// </summary>
        [DataMember]
        [OzA_Details_ControlTable("Installed" , Name = "Installed" , Section = "Device")]
        public string InstalledClient { get; set; }

        [DataMember]
        [OzA_Details_ControlTable("OS" , Name = "OS" , Section = "Device")]
        public string OSVersion { get; set; }

        [DataMember]
        [OzA_Details_ControlTable("Device name" , Name = "Device" , Section = "Device")]
        public string DeviceName { get; set; }

        [DataMember]
        [OzA_Details_ControlTable("Friendly name" , Name = "Friendly" , Section = "Device")]
        public string DeviceNameFriendly { get; set; }


        [DataMember]
        public string ModelName { get; set; }


        [DataMember]
        public string HardwareCategory { get; set; }


        [DataMember]
        public string HardwareID { get; set; }


        /// <summary>
        /// Builds an HTML block for the Device list column: each non-empty value of
        /// InstalledClient, OSVersion, DeviceName and IP is HTML-encoded and ended with
        /// "&lt;BR&gt;", in that order. If all four are blank, the result is an empty string.
        /// </summary>
        [OzA_List("Device" , Order = 12)]
        public string DeviceInfo
        {
            get
            {
                var x = new StringBuilder();

                if (!string.IsNullOrEmpty(InstalledClient))
                {
                    x.AppendLine(WebUtility.HtmlEncode(InstalledClient) + "<BR>");
                }

                if (!string.IsNullOrEmpty(OSVersion))
                {
                    x.AppendLine(WebUtility.HtmlEncode(OSVersion) + "<BR>");
                }

                if (!string.IsNullOrEmpty(DeviceName))
                {
                    x.AppendLine(WebUtility.HtmlEncode(DeviceName) + "<BR>");
                }

                if (!string.IsNullOrEmpty(IP))
                {
                    x.AppendLine(WebUtility.HtmlEncode(IP) + "<BR>");
                }

                return x.ToString();
            }
        }

        private bool _isDiscoveryInProgress = false;

        public bool IsDiscoveryInProgress
        {
            get { return _isDiscoveryInProgress; }
            // Only a real change has an effect; that change also restamps DateOfDiscoveryStart,
            // including when the flag turns off, and refreshes the Link column.
            set
            {
                if (value == _isDiscoveryInProgress)
                    return;

                _isDiscoveryInProgress = value;

                DateOfDiscoveryStart = OzDateTime.Now;

                CallOnPropertyChanged(ListName_Link);
            }
        }

        /// <summary>
        /// Shown under "Discovery..." in the Link column while discovery is in progress.
        /// </summary>
        public DateTime DateOfDiscoveryStart;


        //==============================================================
        private bool _isReconnectInProgress;

        public bool IsReconnectInProgress
        {
            get { return _isReconnectInProgress; }
            // Refreshes the Link column only when the value actually changes.
            set
            {
                if (value == _isReconnectInProgress)
                    return;

                _isReconnectInProgress = value;

                CallOnPropertyChanged(ListName_Link);
            }
        }


        /// <summary>
        /// Writing this field directly skips the Link refresh that the DateOfNextReconnect setter
        /// raises.
        /// </summary>
        public DateTime _dateOfNextReconnect;


        public DateTime DateOfNextReconnect
        {
            get { return _dateOfNextReconnect; }
            // Raises the Link refresh on every assignment, even if the time is unchanged.
            set
            {
                _dateOfNextReconnect = value;

                CallOnPropertyChanged(ListName_Link);
            }
        }

        //==============================================================

        private const string ListName_Link = "Link";

        /// <summary>
        /// Rebuilt on every read: a bold station ID followed by the status stack from
        /// createReconnectLink.
        /// </summary>
        [OzA_List("Link" , Label = "Link" , Type = typeof(OzGPC_Container) , Order = 10)]
        [OzA_Details_ControlTable("Link" , Label = "Link" , Section = "Connection" , Type = typeof(OzGPC_Container) ,
            Order = 10)]
        public OzGPC Link
        {
            get
            {
                var container = new OzGPC_List {ItemDistance = "3px"};

                var tlStationID = new OzGPC_StationID(_stationID);
                tlStationID.CSS.Text.FontWeight = OzFontWeight.Bold;
                tlStationID.CSSUpdate();
                container.Add(tlStationID);

                container.Add(createReconnectLink());

                return container;
            }
        }

        /// <summary>
        /// Stacks status labels vertically in a fixed order: pending reconnect time, discovery
        /// start, connection description, then the home-relay marker. Any or all may be present, so
        /// the list can be empty.
        /// </summary>
        private OzGPC createReconnectLink()
        {
            var container = new OzGPC_List();
            container.Orientation = OzListItemType.Vertical;

            if (_isReconnectInProgress)
            {
                container.Add(new OzGPC_Label($"Reconnecting at:<br>{DateOfNextReconnect.ToString("yyyy-MM-dd HH:mm:ss")}"));
            }

            if (IsDiscoveryInProgress)
            {
                container.Add(new OzGPC_Label($"Discovery...<br>{DateOfDiscoveryStart.ToString("yyyy-MM-dd HH:mm:ss")}"));
            }



            // ConnectionState always reports Connected for this computer's own station, so that
            // station always reaches this branch and shows "Local station".
            if (ConnectionState == OzConnectionState.Connected)
            {
                if (this.StationID == OzFeatureMyComputer.StationID)
                {
                    container.Add(new OzGPC_Label("Local station"));
                }
                else
                {
                    // Asks the S2S link tracker how this station is currently linked, to show
                    // direction and remote endpoint.
                    var linkDescription = OzFeatureP2PS2S.S2S_LinkAvailability.GetLinkInformation(StationID);

                    var inOutText = "incoming";
                    // Any setup type other than an incoming control connection is shown as
                    // "outgoing".
                    if (linkDescription.ConnectionSetupType != OzConnectionSetupType.IncomingControlConnection)
                        inOutText = "outgoing";


                    container.Add(new OzGPC_Label($"Connected to ({inOutText}):<BR>{linkDescription.RemoteEndpoint}"));
                }
            }

            if (IsMyHomeRelay)
            {
                var x = new OzGPC_Label("This is my home relay");
                x.CSS.Color.Color = OzColor.Blue;
                x.CSSUpdate();
                container.Add(x);
            }

            return container;
        }
        //==============================================================


        public bool IsValid()
        {
            return true;
        }


        private DateTime _dateOfLastRegistration;

        [DataMember]
        [OzA_Details_ControlTable("Last reg" , Section = "Connection" , Order = 100)]
        public DateTime DateOfLastRegistration
        {
            // The own station always reports the current time, so it always looks freshly seen.
            get
            {
                if (StationID == OzFeatureMyComputer.StationID)
                    return OzDateTime.Now;
                return _dateOfLastRegistration;
            }
            set
            {
                _dateOfLastRegistration = value;
                CallOnPropertyChanged(ListPropName_Users);
            }
        }

        /// <summary>
        /// Stamps the registration time when the new state (already stored in _connectionState) is
        /// Connected, or when a Connected link drops to Disconnected, then saves the item through
        /// the station manager. Other transitions leave the stamp as it is.
        /// </summary>
        private void updateLastRegistrationTimestamp(OzConnectionState previousState ,
            OzConnectionState connectionState)
        {
            if (_connectionState == OzConnectionState.Connected)
            {
                DateOfLastRegistration = OzDateTime.Now;
                OzP2PRemoteStationManager.Instance.UpdateItem(this);
                return;
            }

            if (_connectionState == OzConnectionState.Disconnected && previousState == OzConnectionState.Connected)
            {
                DateOfLastRegistration = OzDateTime.Now;
                OzP2PRemoteStationManager.Instance.UpdateItem(this);
            }
        }


        /// <summary>
        /// Created on first access and persisted per StationID under the "Users" list name.
        /// </summary>
        public OzItemManager<OzManagedItemWithVisibleName> Users => _users ?? createUsers();

        private OzItemManager<OzManagedItemWithVisibleName> createUsers()
        {
            if (_users != null)
                return _users;

            _users = new OzItemManager<OzManagedItemWithVisibleName>();
            _users.MakePersistent("P2P" , "P2P_StationUsers" , StationID , ListPropName_Users);

            return _users;
        }


        /// <summary>
        /// Adds a user once, keyed by the exact nameAtDomain string; repeats are ignored without
        /// logging or refresh.
        /// </summary>
        public void RegisterUser(string nameAtDomain)
        {
            if (Users.ContainsKey(nameAtDomain))
                return;

            var x = new OzManagedItemWithVisibleName();
            x.ID = nameAtDomain;
            x.Name = nameAtDomain;
            Users.Add(x);

            OzLogger.Log(M.LogSource , LogLevel.Debug , "User registered: " + nameAtDomain);

            CallOnPropertyChanged(ListPropName_Users);
        }

        [OzA_List("Users" , Type = typeof(OzGPC_LabelShortened_Expand) , InitParameters = new object[] {200} , Order = 105)]
        public string UserList
        {
            get
            {
                // Lists every registered user ID, HTML-encoded, one per line, and always adds a
                // "Seen" line, so the cell is never empty even with no users.
                var logins = Users.Select().Query().Select(x => x.ID).ToList();

                var x = new StringBuilder();
                foreach (var l in logins)
                {
                    x.AppendLine(WebUtility.HtmlEncode(l) + "<BR>");
                }

                x.AppendLine("Seen: " + DateOfLastRegistration.ToString("yyyy-MM-dd HH:mm:ss") + "<BR>");

                return x.ToString();
            }
        }

        public OzLogSource LogSource => M.LogSource;

        /// <summary>
        /// Stays null until setupLogging runs with logging enabled; the Traffic tab reads it.
        /// </summary>
        public OzLogSource LogSourceTraffic;

        private bool loggingConfigured = false;

        /// <summary>
        /// Runs at most once per instance, and only after StationID is non-empty. A later StationID
        /// change does not rename the log sources.
        /// </summary>
        private void setupLogging()
        {
            if (loggingConfigured)
                return;

            if (string.IsNullOrEmpty(_stationID))
                return;

            // The flag is set before the disable check, so a station created with logging disabled
            // never retries later.
            loggingConfigured = true;

            // The main log source is created even when logging is disabled; only the files and the
            // traffic source are skipped.
            M.LogSource = OzLogSource.Create(_stationID);


            if (_disableLogging)
                return;


            // Station logs go to P2P/Stations/<id>, and link traffic goes to a sibling file ending
            // in "_link"; both are kept out of the system log.
            OzLogConsumerFile.CreateLogFile(M.LogSource , Path.Combine("P2P" , "Stations" , _stationID));
            OzSystemLogger.ExcludeFromSyslog(M.LogSource);

            OzLogger.Log(M.LogSource , LogLevel.Debug , $"-------------- Station created ({_stationID}) ---------------");

            LogSourceTraffic = OzLogSource.Create(_stationID + " (Link)");
            OzLogConsumerFile.CreateLogFile(LogSourceTraffic , Path.Combine("P2P" , "Stations" , _stationID + "_link"));
            OzSystemLogger.ExcludeFromSyslog(LogSourceTraffic);
        }

        protected override void CreatePowers()
        {
            CreatePower(typeof(OzPowerEventLog));
        }

        [DataMember]
        [OzA_Form("RSAPublicKey" ,
            Label = "RSA Public Key" ,
            Order = 50 ,
            Type = typeof(OzGPC_TextArea) ,
            LabelPosition = OzA.LabelPosition.Above ,
            Description = "This is the RSA public key of the supernode host" ,
            GroupBox = "RSA Public Key" ,
            TabPage = "General")]
        [OzA_Details_ControlTable("PublicKey" , Label = "Public key" , Section = "Connection" ,
            Type = typeof(OzGPC_LabelShortened_Expand) , Order = 20)]
        public string PublicKey
        {
            get { return _publicKey; }
            // Replacing a non-empty key with a different value first resets this station's
            // store-and-forward queue. The first assignment from null or empty does not reset it,
            // and assigning the same key does nothing.
            set
            {
                if (_publicKey == value)
                    return;

                if (!string.IsNullOrEmpty(_publicKey))
                {
                    OzDeliveryQueueStoreAndForward.Instance.ResetQueue(this);
                }

                _publicKey = value;
            }
        }

        [DataMember]
        public bool PublicKeyWarning;

        private string _publicKey;

        private string _stationID;

        [OzA_ComboOption]
        [OzA_Details_ControlTable("StationID" , Name = "Station ID" , Section = "Connection" ,
            Type = typeof(OzGPC_StationID) , Order = 10)]
        [OzA_Form("StationID" ,
            Label = "Station ID" ,
            GroupBox = "Remote station" ,
            TabPage = "General" ,
            Order = 10 ,
            Type = typeof(OzGPC_TextBox) ,
            Description =
                "This is the P2P ID (called station ID) of the computer or mobile phone on the peer to peer network. This ID never changes.")]
        [DataMember]
        public string StationID
        {
            get { return _stationID; }
            // The first non-empty assignment also sets up logging; SetID goes through this setter
            // as well.
            set
            {
                if (_stationID == value)
                    return;

                _stationID = value;

                setupLogging();
            }
        }

        /// <summary>
        /// Copied into SleepMinutes by InitLoadedOrCreated2 on every load or creation.
        /// </summary>
        public const int SleepMinutesDefault = 10;

        public OzP2PRemoteStation()
        {
        }

        private bool _disableLogging = false;

        /// <summary>
        /// Must be used before StationID is assigned, because setupLogging reads _disableLogging at
        /// that moment.
        /// </summary>
        public OzP2PRemoteStation(bool disableLogging)
        {
            _disableLogging = disableLogging;
        }


        /// <summary>
        /// Assigning StationID here sets up logging at once, with logging enabled.
        /// </summary>
        public OzP2PRemoteStation(string stationID)
        {
            StationID = stationID;
        }

        private string[] _networkEndpointCandidates;
        [DataMember]
        public string UploadServerUsername;

        [DataMember]
        public string UploadServerPassword;

        /// <summary>
        /// Not serialized; InitLoadedOrCreated2 resets it to Disconnected after every load.
        /// </summary>
        private OzConnectionState _connectionState;
        [DataMember]
        public OzConnectionState DesiredConnectionState;


        /// <summary>
        /// These timing and retry fields are runtime-only; InitLoadedOrCreated2 sets the creation
        /// and expiry dates, KeepAliveMultiplier, IsFirstConnectionFailure and SleepMinutes.
        /// </summary>
        public DateTime DateOfExpiry;
        public DateTime DateOfCreation;
        public DateTime DateOfLastDNSAttempt;
        public DateTime DateOfConnectionLostScheduledForReconnect;
        public double KeepAliveMultiplier;
        public DateTime DateOfLastRegistrationAttempt;
        public DateTime DateOfLastSuccessfulConnection;
        public bool IsFirstConnectionFailure;
        public int SleepMinutes;

        [DataMember]
        public List<string> ClientDomains;

        /// <summary>
        /// Replaced with a new empty dictionary on every load or creation.
        /// </summary>
        public ConcurrentDictionary<string , OzServicedDomainController> DomainControllerAvailability;
        /// <summary>
        /// Not serialized itself; ServicedDomainsCopy is the form-facing accessor. The
        /// ServicedDomains helpers lock on this list object.
        /// </summary>
        List<string> ServicedDomains;
        /// <summary>
        /// Runs for both newly created and loaded items and sets runtime state to a known start:
        /// disconnected, first failure pending, default sleep, keep-alive multiplier 1, and new
        /// lock and availability map.
        /// </summary>
        protected override void InitLoadedOrCreated2(OzCreateAction createAction)
        {
            // ClientDomains starts as an empty list after every load or creation.
            ClientDomains = new List<string>();

            // An already assigned list is kept; only a missing one is replaced, so the lock-based
            // helpers always have an object.
            if (ServicedDomains == null)
                ServicedDomains = new List<string>();

            if (createAction == OzCreateAction.Created)
            {
                DateOfCreation = OzDateTime.Now;
                // Only new items get dates: one created now expires seven days later.
                DateOfExpiry = OzDateTime.Now.AddDays(7);
            }

            _connectionState = OzConnectionState.Disconnected;
            IsFirstConnectionFailure = true;
            SleepMinutes = SleepMinutesDefault;

            DomainControllerAvailability = new ConcurrentDictionary<string , OzServicedDomainController>();

            LinkCreationLock = new object();


            KeepAliveMultiplier = 1;
        }

        /// <summary>
        /// Empties the delivery queue before base disposal; reading Q creates the queue first if it
        /// was never used.
        /// </summary>
        protected override void SafeDispose()
        {
            Q.Clear();

            base.SafeDispose();
        }

        [DataMember]
        [OzA_Form("DeviceNumber" ,
            Label = "Number" ,
            Type = typeof(OzGPC_NumberPickerInt) ,
            CSSStyle = "Widht:175" ,
            Description = "This is a sequence of 9 digits, that makes it easier to find devices" ,
            GroupBox = "Device number" ,
            TabPage = "General")]
        [OzA_Details_ControlTable("Number" , Section = "Connection" , Type = typeof(OzGPC_Label_DeviceNumber) ,
            Order = 15)]
        public string DeviceNumber { get; set; }

        [OzA_Form("DevicePassword" ,
            Label = "Password" ,
            Type = typeof(OzGPC_PasswordBox) ,
            Popup = "This is a 6 digit long password, that is needed to access the device" ,
            GroupBox = "Device number" ,
            TabPage = "General")]
        [DataMember]
        public OzPassword DevicePassword { get; set; }


        [DataMember]
        [OzA_Form("HomeRelay" ,
            Label = "Home relay" ,
            Type = typeof(OzGPC_TextBox) ,
            Description = "This is the connection setup server serving this station" ,
            GroupBox = "Device number" ,
            TabPage = "General")]
        public string HomeRelay { get; set; }

        /// <summary>
        /// StationID is the item's identity for the manager.
        /// </summary>
        protected override string GetID()
        {
            return StationID;
        }

        protected override void SetID(string value)
        {
            StationID = value;
        }

        public override string ToString()
        {
            return $"Station: {StationID} {NetworkEndpoint}";
        }

        [DataMember]
        [OzA_Form("RemoteEndpoint" ,
            Label = "Endpoint" , Order = 20 ,
            Popup = "e.g. 192.168.1.8:9522" ,
            Type = typeof(OzGPC_Label) ,
            GroupBox = "Network link" ,
            TabPage = "General")]
        public string NetworkEndpoint { get; set; }

        /// <summary>
        /// Raises "Serviced" because ServicedDomainsInList renders these candidates.
        /// </summary>
        [DataMember]
        public string[] NetworkEndpointCandidates
        {
            get { return _networkEndpointCandidates; }
            set
            {
                _networkEndpointCandidates = value;

                CallOnPropertyChanged(ListLabel);
            }
        }

        public string NetworkEndpointCandidatesInList
        {
            get
            {
                // Gives a readable placeholder for a null or empty array instead of an empty
                // string.
                if (NetworkEndpointCandidates == null || NetworkEndpointCandidates.Length == 0)
                    return "No network endpoints";

                return string.Join("; " , NetworkEndpointCandidates);
            }
        }

        /// <summary>
        /// Compares as sets with duplicates counted, ignoring order. For example, {"b","a"} and
        /// {"a","b"} both join to "a,b" and match. Null on either side gives false, while two empty
        /// arrays both join to "" and match.
        /// </summary>
        public bool NetworkEndpointCandidates_Matches(string[] endpointList)
        {
            if (NetworkEndpointCandidates == null)
                return false;

            if (endpointList == null)
                return false;

            var a = NetworkEndpointCandidates.OrderBy(name => name);
            var b = endpointList.OrderBy(name => name);

            var x = string.Join("," , a);
            var y = string.Join("," , b);

            return x == y;
        }

        public bool RefreshEndpoints(out List<string> movedDomains)
        {
            movedDomains = new List<string>();

            var endpointChange = false;
            var newEndpointCandidates = new List<string>();

            // Iterates a snapshot, so the list lock is not held during the DNS calls.
            foreach (var servicedDomain in ServicedDomainsCopy)
            {
                var endpointFoundForServicedDomain = false;

                // Dropping the cached record makes the lookup below go to the network rather than
                // return a stale entry.
                OzChatDNSClient.Instance.RemoveDomainFromDownloadCache(servicedDomain);

                var dns = OzChatDNSClient.Instance.LookupDNSRecord(servicedDomain , false);

                var relayList = dns.RelaysCopy;

                foreach (var relayInfo in relayList)
                {
                    if (relayInfo.RelayStationID != StationID)
                        continue;

                    endpointChange = true;
                    endpointFoundForServicedDomain = true;

                    newEndpointCandidates.Add(relayInfo.RelayEndpoint);
                }

                if (endpointFoundForServicedDomain)
                    continue;

                movedDomains.Add(servicedDomain);
            }


            // If nothing is found, the old candidates stay in place and false is returned,
            // although movedDomains still lists every domain.
            if (newEndpointCandidates.Count == 0)
            {
                return false;
            }

            // Any match sets endpointChange, so true means "endpoints found and stored", even when
            // they equal the previous ones.
            NetworkEndpointCandidates = newEndpointCandidates.ToArray();
            return endpointChange;
        }
        //==================================================================

        [DataMember]
        [OzA_Form("UploadServerEnabled" ,
            Order = 70 ,
            Label = "" ,
            LabelPosition = OzA.LabelPosition.Above ,
            After = "Enable file messages" ,
            Type = typeof(OzGPC_CheckBox) ,
            Description =
                "When large files are transfered they are uploaded to the file exchange server." ,
            GroupBox = "File exchange" ,
            TabPage = "General")]
            public bool UploadServerEnabled { get; set; }

        [DataMember]
        [OzA_Form("UploadServerURL" ,
            Order = 75 ,
            Label = "Upload server URL" ,
            LabelPosition = OzA.LabelPosition.Above ,
            Type = typeof(OzGPC_TextBox) ,
            GroupBox = "File exchange" ,
            TabPage = "General")]
            public string UploadServerUrl { get; set; }

        /// <summary>
        /// Shows the upload URL in the Connection section as a shortened, expandable label.
        /// </summary>
        [OzA_Details_ControlTable("Upload." , Section = "Connection" , Order = 109 ,
            Type = typeof(OzGPC_LabelShortened_Expand) , InitParameters = new object[] {20})]
        public string UploadServerInfo => UploadServerUrl;


        [OzA_Details_ControlTable("ConnectionState" , Name = "Status" , Section = "Connection" ,
            Type = typeof(OzGPC_ConnectionStatusIndicationLed) , Order = 0)]
        [OzA_List("ConnectionState" , Label = "On" , Type = typeof(OzGPC_ConnectionStatusIndicationLed) , Order = -1)]
        [OzA_Order(Direction = OzOrderDirection.Descending , Index = 0)]
        public OzConnectionState ConnectionState
        {
            // The own station always reads as Connected, whatever the stored field holds.
            get
            {
                if (StationID == OzFeatureMyComputer.StationID)
                    return OzConnectionState.Connected;
                return _connectionState;
            }
            set
            {
                // Compares with the stored field, not the getter, so the own station still stores
                // real transitions.
                if (_connectionState == value)
                    return;
                var previousState = _connectionState;
                _connectionState = value;

                // Must run after the field is stored, because the timestamp logic reads
                // _connectionState.
                updateLastRegistrationTimestamp(previousState , _connectionState);

                CallOnPropertyChanged("ConnectionState");
            }
        }


        [OzA_Form("ServicedDomain" ,
            Label = "Serviced domains" ,
            Order = 40 ,
            Type = typeof(OzGPC_ListEditor) ,
            Description = "This list contains serviced domains and stations" ,
            GroupBox = "Serviced domains" ,
            TabPage = "General")]
        public List<string> ServicedDomainsCopy
        {
            // Returns a fresh copy taken under the lock, so callers can iterate while other
            // threads add or remove. A null list gives a new empty list.
            get
            {
                if (ServicedDomains == null)
                    return new List<string>();

                lock (ServicedDomains)
                    return ServicedDomains.ToList();
            }
            // Replaces the list reference directly, without locking, copying or raising a refresh.
            set { ServicedDomains = value; }
        }

        /// <summary>
        /// Relies on ServicedDomains being non-null, because C# lock on null throws;
        /// InitLoadedOrCreated2 ensures that unless the copy setter later assigns null.
        /// </summary>
        public bool ServicedDomainsContains(string domainName)
        {
            lock (ServicedDomains)
                return ServicedDomains.Contains(domainName);
        }

        /// <summary>
        /// Ignores a duplicate name; the refresh is raised outside the lock and only when something
        /// was added.
        /// </summary>
        public void ServicedDomainsAdd(string domainName)
        {
            lock (ServicedDomains)
            {
                if (ServicedDomains.Contains(domainName))
                    return;

                ServicedDomains.Add(domainName);
            }

            CallOnPropertyChanged(ListLabel);
        }

        /// <summary>
        /// Clears each domain from the relay cache before emptying the list; no list refresh is
        /// raised.
        /// </summary>
        public void ServicedDomainsClear()
        {
            lock (ServicedDomains)
            {
                foreach (var serviced in ServicedDomains)
                {
                    OzRelayManager.Instance.ClearDomainFromCache(serviced);
                }

                ServicedDomains.Clear();
            }
        }

        /// <summary>
        /// The relay cache entry is cleared even when the domain was not in the list.
        /// </summary>
        public void ServicedDomainsRemove(string servicedDomain)
        {
            lock (ServicedDomains)
            {
                ServicedDomains.Remove(servicedDomain);
                OzRelayManager.Instance.ClearDomainFromCache(servicedDomain);
            }
        }

        /// <summary>
        /// Checks without locking and treats a null list as empty.
        /// </summary>
        public bool ServicedDomainsEmpty()
        {
            return ServicedDomains == null || ServicedDomains.Count == 0;
        }

        private const string ListLabel = "Serviced";

        /// <summary>
        /// HTML for the "Serviced" column: bold domain names shortened with GetFrontWithDots(20),
        /// then endpoint candidates, then client domains. Everything is HTML-encoded and ended with
        /// "&lt;BR&gt;".
        /// </summary>
        [OzA_List("Serviced" , Type = typeof(OzGPC_LabelShortened_Expand) , InitParameters = new object[] {200} ,
            Order = 14)]
        public string ServicedDomainsInList
        {
            get
            {
                var sb = new StringBuilder();

                foreach (var item in ServicedDomainsCopy)
                {
                    sb.AppendLine("<B>" + WebUtility.HtmlEncode(item.GetFrontWithDots(20)) + $"</B><BR>");
                }

                // With no candidates the text stops here, so client domains are only listed when
                // candidates exist.
                if (NetworkEndpointCandidates == null)
                    return sb.ToString();

                foreach (var current in NetworkEndpointCandidates)
                {
                    sb.AppendLine(WebUtility.HtmlEncode(current) + "<BR>");
                }

                List<string> list;

                // Copies ClientDomains under its own lock before formatting, so the lock is held
                // only for the copy.
                lock (ClientDomains)
                {
                    list = ClientDomains.ToList();
                }

                foreach (var client in list)
                {
                    sb.AppendLine($"client of: {WebUtility.HtmlEncode(client.GetFrontWithDots(20))}<BR>");
                }

                return sb.ToString();
            }
        }


        private OzDeliveryQueue _q;

        /// <summary>
        /// Adds six station tabs after the base tabs in a fixed order. Building them creates the
        /// log, users, endpoints, queue and counter managers if they do not exist yet.
        /// </summary>
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            var tabs = base.GetTabs(r);

            tabs.Add(createTab_EventsTraffic());
            tabs.Add(createTab_Users());
            tabs.Add(createTab_Endpoints());
            tabs.Add(createTab_Queue());
            tabs.Add(createTab_In());
            tabs.Add(createTab_Out());


            return tabs;
        }

        private OzProvidedTabPage createTab_Queue()
        {
            var x = Q.Admin();
            return new OzProvidedTabPage("Queue" , x , "events.svg" , OzVisibility.Visible ,
                "OzBlueControlButton OzControlButton" , false);
        }


        public OzProvidedTabPage createTab_EventsTraffic()
        {
            // LogSourceTraffic is null when logging was disabled or StationID was never set.
            var grid = new OzGPC_Logviewer(LogSourceTraffic);
            return new OzProvidedTabPage("Traffic" , grid , "events.svg" , OzVisibility.Visible ,
                "OzBlueControlButton OzControlButton" , false);
        }

        public OzProvidedTabPage createTab_Users()
        {
            var tlUsers = Users.Admin(OzAdminType.Grid) as OzGPC_Grid<OzManagedItemWithVisibleName>;
            tlUsers.Display.SetTitleLabel(ListPropName_Users);

            return new OzProvidedTabPage(ListPropName_Users , tlUsers , "events.svg" , OzVisibility.Visible ,
                "OzBlueControlButton OzControlButton" , false);
        }

        public OzProvidedTabPage createTab_Endpoints()
        {
            var tlUsers = EndpointLog.Admin(OzAdminType.Grid) as OzGPC_Grid<OzManagedItemWithVisibleName>;
            tlUsers.Display.SetTitleLabel("Endpoints");

            return new OzProvidedTabPage("Endpoints" , tlUsers , "events.svg" , OzVisibility.Visible ,
                "OzBlueControlButton OzControlButton" , false);
        }

        public OzProvidedTabPage createTab_In()
        {
            var tlUsers = InStat.Admin(OzAdminType.Grid) as OzGPC_Grid<OzStatPduType>;
            tlUsers.Display.SetTitleLabel("In data");

            return new OzProvidedTabPage("In data" , tlUsers , "events.svg" , OzVisibility.Visible ,
                "OzBlueControlButton OzControlButton" , false);
        }

        public OzProvidedTabPage createTab_Out()
        {
            var tlUsers = OutStat.Admin(OzAdminType.Grid) as OzGPC_Grid<OzStatPduType>;
            tlUsers.Display.SetTitleLabel("Out data");

            return new OzProvidedTabPage("Out data" , tlUsers , "events.svg" , OzVisibility.Visible ,
                "OzBlueControlButton OzControlButton" , false);
        }


        /// <summary>
        /// Reading the count creates the queue on first use; the count-changed handler below keeps
        /// this column current.
        /// </summary>
        [OzA_List("QCount" , Label = "Q" , Order = 200)]
        public int QCount => Q.Count();

        public OzDeliveryQueue Q => _q ?? createDeliveryQ();

        /// <summary>
        /// Builds the persistent store-and-forward queue for this StationID. The count handler is
        /// attached only when the queue is first created, so it is never attached twice.
        /// </summary>
        private OzDeliveryQueue createDeliveryQ()
        {
            if (_q != null)
                return Q;

            _q = new OzDeliveryQueue();
            _q.MakePersistent("P2P" , "P2P_DeliveryQueueSFs" , StationID , "Task");
            _q.OnItemCountChanged += _q_OnItemCountChanged;

            return _q;
        }

        private void _q_OnItemCountChanged(object sender , EventArgs e)
        {
            CallOnPropertyChanged("QCount");
        }

        /// <summary>
        /// For example, StationID "S1" gives "RelayController@localhost@S1".
        /// </summary>
        public string ToAddressOfRelayControllerOnStation => "RelayController@localhost@" + StationID;

        [OzA_List("RegIn" , Label = "Reg In" , Type = typeof(OzGPC_CheckboxIndicationLabel) , Order = 110)]
        [OzA_Details_ControlTable("RegIn" , Label = "Reg In" , Section = "Connection" , Type = typeof(OzGPC_CheckboxIndicationLabel) , Order = 111)]
        public bool IsRegisteredInMyRelay
        {
            get => _isRegisteredInMyRelay;
            // Raises "RegIn" on every assignment, even without a change.
            set
            {
                _isRegisteredInMyRelay = value;

                CallOnPropertyChanged("RegIn");
            }
        }



        private bool _isRegisteredInMyRelay;

        [OzA_List("RegReq" , Label = "Reg Req" , Type = typeof(OzGPC_CheckboxIndicationLabel) , Order = 111)]
        [OzA_Details_ControlTable("RegReq" , Label = "Reg Req" , Section = "Connection" , Type = typeof(OzGPC_CheckboxIndicationLabel) , Order = 111)]
        public bool IsConnectionRequestedByMe
        {
            get => _isConnectionRequestedByMe;
            // Raises "RegReq" on every assignment, even without a change.
            set
            {
                _isConnectionRequestedByMe = value;

                CallOnPropertyChanged("RegReq");
            }
        }

        private bool _isConnectionRequestedByMe;

        [OzA_List("RegOut" , Label = "Reg Out" , Type = typeof(OzGPC_CheckboxIndicationLabel) , Order = 112)]
        [OzA_Details_ControlTable("RegOut" , Label = "Reg Out" , Section = "Connection" , Type = typeof(OzGPC_CheckboxIndicationLabel) , Order = 112)]
        public bool IsRegisteredInRemoteRelay
        {
            get => _isRegisteredInRemoteRelay;
            // Setting true also ends a pending remote registration; setting false leaves the
            // in-progress flag as it is.
            set
            {
                _isRegisteredInRemoteRelay = value;

                if (value)
                {
                    IsRegistrationInRemoteRelayInProgress = false;
                }

                CallOnPropertyChanged("RegOut");
            }
        }

        private bool _isRegisteredInRemoteRelay;
        

        /// <summary>
        /// Runtime registration tracking; it is set elsewhere and cleared by
        /// IsRegisteredInRemoteRelay becoming true.
        /// </summary>
        public bool IsRegistrationInRemoteRelayInProgress;
        public DateTime IsRegistrationInRemoteRelaySentAt;

        [DataMember]
        [OzA_List("Redirected to")]
        public string RedirectToStationID { get; set; }

        public bool LinkCreationInProgress;

        /// <summary>
        /// Recreated by InitLoadedOrCreated2 on each load or creation; it is paired with
        /// LinkCreationInProgress.
        /// </summary>
        public object LinkCreationLock;
    }
}
