/*
 * Models one endpoint's availability: its identity (ConnectionID, Address, StationID), component
 * type names, connection state, timestamps, RSA keys and version. An instance comes from a client,
 * a chat account, a friend, a CSV line or Fork. ToCsv and FromCsv round-trip a semicolon-separated
 * record whose first field is GetIDWithNiceName. State setters refresh LastSeenDate only after
 * InitLoadedOrCreated has set the created flag. The Matches methods compare against friends and
 * other availabilities, and GetFriend builds an OzFriend once and caches it.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Ozeki { // namespace

    [OzA_NiceTypeName("Availability", Plural = "Availabilities")]
    [OzA_Description("Availability on the device shows whether the user is logged into the system through that device.")]
	[DataContract(Name = "OzAvailability", Namespace = "Ozeki")]
	/// <summary>
	/// Availability of a connection.
	/// Contains the address and status.
	///	</summary>
	public class OzAvailability : OzManagedItemWithName {
		
		/// <summary>
		/// Full name of component (with domain name).
		/// </summary>
		[DataMember]
		[OzA_List("Full name", Type = typeof(OzGPC_Label))]
		public string FullName {get; set;}

		/// <summary>
		/// Backing field for ConnectionID. Its setter also clears the cached domain.
		/// </summary>
		string _connectionID;
    	/// <summary>
    	///  Connection ID of the user, who is well known. This helps to find the user.
    	/// </summary>
    	[DataMember]
    	public string ConnectionID { 
			get{
				return _connectionID;
			}
			set{
				_connectionID = value;
				// Clearing the cache makes the next Domain read parse the new ID again.
				_domain = null;
			}
		}
    	
		/// <summary>
		/// Read-only label computed by Display(). Reading it also rewrites Address, because Display
		/// strips bracket and semicolon characters from it.
		/// </summary>
		[OzA_Order()]
		[OzA_List("Connection ID", Type = typeof(OzGPC_Label))]
		public string DisplayID{
			get{
				return Display();
			}
		}
    	
		/// <summary>
    	/// Station ID of the host. This is a universally unique ID which can
    	/// help to contact the host, even if the host has no DomainName.
    	/// </summary>
    	[DataMember]
		[OzA_List("Station ID", Type=typeof(OzGPC_StationID))]
		[OzA_Form("Station_ID", TabPage = "General", GroupBox = "Station ID", Label = "The station ID of this host", LabelPosition = OzA.LabelPosition.After, Type = typeof(OzGPC_Label), Description = "The station ID is a globally unique id, that identifies a computer, a mobile phone or a smart device")]
    	public string StationID {get; set;}

		string _domain;
		/// <summary>
    	/// Domain of ConnectionID.
    	/// </summary>
		public string Domain{
			get{
				// Lazily parsed from ConnectionID and cached until ConnectionID is set again. A
				// null result is parsed again on every read.
				if(_domain==null){
					_domain=CyneTraStrings.GetDomain(ConnectionID);
				}
				return _domain;
			}
		}

		string _address;
    	/// <summary>
    	/// Connection address of the user, where the connection is allowed.
    	/// </summary>
    	[DataMember]
    	public string Address {
			get{
				// An unset or empty address reads as ConnectionID. Assigning "" therefore does not
				// make the getter return "".
				if(!string.IsNullOrEmpty(_address)){
					return _address;
				}
				return ConnectionID;
			}
			set{
				_address = value;
			}
		}
     	
		/// <summary>
    	/// Whether address is requied in ID.
    	/// </summary>
    	[DataMember]
    	public bool AddressRequired{get; set;}

		OzConnectionState _connectionState;
		/// <summary>
		/// Online status.
		/// Online means, that the host is connected to the node at the moment. 
		/// </summary>
		[DataMember]
		[OzA_List("State", Type = typeof(OzGPC_LabelEnum))]
		public OzConnectionState ConnectionState { 
			get{
				return _connectionState;
			}
			set{
				// Order matters: store the state, refresh LastSeenDate (only once created), then
				// raise the change notification under the name "State".
				_connectionState = value;
				updateLastSeenDate();
				CallOnPropertyChanged("State");				
			}
		}
		
		string _connectionStateInfo;
		/// <summary>
		/// A string describing one's availability.
		/// </summary>
		[DataMember]
		public string ConnectionStateInfo { 
			get{
				return _connectionStateInfo;
			}
			set{
				_connectionStateInfo = value;
				// Changing the info text also refreshes LastSeenDate after creation, even when the
				// new state is a disconnect.
				updateLastSeenDate();
			}
		}

		/// <summary>
    	/// Type name of component (like 'OzBlogger').
    	/// </summary>
    	[DataMember]
    	public string TypeName;
 		
		/// <summary>
    	/// Readable type name of component (like 'OzBlogger').
    	/// </summary>
    	[DataMember]
    	public string TypeNameNice;

    	/// <summary>
    	/// DateTime of creation.
    	/// </summary>
    	[DataMember]
    	public DateTime CreateDate;

		/// <summary>
    	/// DateTime of last seen online state.
    	/// </summary>
    	[DataMember]
		[OzA_List("Last seen", Type = typeof(OzGPC_DateTimeLabel))]
    	public DateTime LastSeenDate {get; set;}

		/// <summary>
    	/// DateTime of last saving.
    	/// </summary>
    	public DateTime LastSaved;

		/// <summary>
    	///  RSA public key of station.
    	/// </summary>
    	[DataMember]
		[OzA_Form("RSA",Order=50,Label="RSA public key of station", LabelPosition = OzA.LabelPosition.After, Type=typeof(OzGPC_TextArea_10Lines), GroupBox="RSA", TabPage = "Advanced")]
    	public string RSAPublicKey{get; set;}

		/// <summary>
    	///  RSA public key of user.
    	/// </summary>
    	[DataMember]
		[OzA_Form("RSAPublicKeyUser",Order=60,Label="RSA public key of user", LabelPosition = OzA.LabelPosition.After, Type=typeof(OzGPC_TextArea_10Lines), GroupBox="RSA", TabPage = "Advanced")]
    	public string RSAPublicKeyUser{get; set;}

		System.Version _version = null;
    	/// <summary>
    	///  Version of the device.
    	/// </summary>
    	[DataMember]
		[OzA_List("Version", Type=typeof(OzGPC_Label), Collapse=OzA_List.OzCollapse.None)]
    	public System.Version Version{
			get{
				// For this machine's own station the master version is returned and any stored
				// value is ignored. Other stations default to 1.0.0 when nothing was set.
				if(StationID==OzFeatureMyComputer.StationID){
					return OzFeatureMyComputer.MasterVersion;
				}
				if(_version==null){
					_version=new  System.Version(1, 0, 0);
				}
				return _version;
			}
			set{
				_version=value;
			}
		}

        /// <summary>
        /// A friend is managed via an OzAvailability itself.
        /// This means an OzFriend exists, as a data frield.
        /// </summary>
        private OzFriend _friendCache = null;

        /// <summary>
        /// Stays false until InitLoadedOrCreated runs. While false, the ConnectionState and
        /// ConnectionStateInfo setters leave LastSeenDate alone, so constructors and FromCsv keep
        /// the dates they assign.
        /// </summary>
        private bool created = false;

		/// <summary>
		/// Starts in the disconnected state. LastSeenDate is not touched here unless
		/// ConnectionState already reads Connected.
		/// </summary>
		public OzAvailability() {
			CreateDate = OzDateTime.Now;
			SetDisconnected();
		}

		/// <summary>
		/// Create Availability From client
        /// </summary>
        public OzAvailability(OzC C) {
			// The client's runtime type supplies both TypeName and the nice name read from its
			// attribute.
			Type t=C.GetType();
            CreateDate = OzDateTime.Now;
            LastSeenDate = OzDateTime.Now;
			ConnectionID = C.ID;
			Address = C.ID;
			AddressRequired = C.IsToAddressRequired();
			// A client lives on this machine, so the local station ID and local RSA public key are
			// used.
			StationID = OzFeatureMyComputer.StationID;
			TypeName = t.Name;
			TypeNameNice = OzA_NiceTypeName.GetName(t);
			RSAPublicKey = OzFeatureEncryption.RSAKey.PublicKey;
			if (C.ConnectionState == OzConnectionState.Connected) {
				SetConnected();
			}
			else {
				SetDisconnected();
			}
		}

		/// <summary>
		/// Create Availability From account
        /// </summary>
        public OzAvailability(OzChatAccount Account) {
            CreateDate = OzDateTime.Now;
            LastSeenDate = OzDateTime.Now;
			FullName = Account.NickName;
            ConnectionID = Account.NameAtDomain;
            Address = Account.NameAtDomain;
            AddressRequired = Account.AddressRequired;
            // As with a client, an account is stamped with the local station and key.
            StationID = OzFeatureMyComputer.StationID;
            TypeName = Account.TypeName;
            TypeNameNice = Account.TypeNameNice;
			RSAPublicKey = OzFeatureEncryption.RSAKey.PublicKey;
			if (Account.ConnectionState == OzConnectionState.Connected) {
				SetConnected();
			}
			else {
				SetDisconnected();
			}
		}

		/// <summary>
		/// Create Availability From Friend
        /// </summary>
        public OzAvailability(OzFriend friend) {
            // LastSeenDate is not copied from the friend. SetConnected below stamps the current
            // time, and a friend-built availability always starts connected.
            CreateDate = OzDateTime.Now;
            FullName = friend.Name;
            ConnectionID = friend.ConnectionID;
            Address = friend.Address;
            StationID = friend.StationID;
            TypeName = friend.TypeName;
            TypeNameNice = friend.TypeNameNice;
            AddressRequired = friend.AddressRequired;
            // The RSA key is filled in only when the friend is on this station, using the local
            // key. Otherwise it stays unset.
            if(friend.StationID==OzFeatureMyComputer.StationID){
				RSAPublicKey = OzFeatureEncryption.RSAKey.PublicKey;
            }
            SetConnected();
		}
   	
		public void SetDisconnected(){
			// The check must run before the state changes, so the last-seen time is recorded only
			// on a Connected-to-Disconnected transition.
			if (ConnectionState == OzConnectionState.Connected) {
				LastSeenDate = OzDateTime.Now;
			}
			ConnectionState = OzConnectionState.Disconnected;
			ConnectionStateInfo = "Disconnected";
		}
   	
		public void SetConnected(){
			ConnectionState = OzConnectionState.Connected;
			ConnectionStateInfo = "Connected";
			LastSeenDate = OzDateTime.Now;
		}
   	
		public void SetStatus(string stateInfo, OzConnectionState connectionState){
			ConnectionState = connectionState;
			ConnectionStateInfo = stateInfo;
			// Unlike the setter path, this stamps LastSeenDate even before created is set, but
			// only for the Connected state.
			if (ConnectionState == OzConnectionState.Connected) {
				LastSeenDate = OzDateTime.Now;
			}
		}
   	   	
		void updateLastSeenDate(){
			if(!created){return;}
			LastSeenDate=OzDateTime.Now;
		}

		/// <summary>
		/// Gets the ID of the component.
 		/// </summary>
		protected override string GetID() {
			// Null parts become empty strings. Address is then stripped of ( ) [ ] ; and written
			// back, so those delimiters cannot appear inside the brackets. An unset Address is
			// stored as a stripped copy of ConnectionID.
			if(ConnectionID==null){
				ConnectionID="";
			}
			if(Address==null){
				Address="";
			}
			Address=Address.Replace("(","").Replace(")","").Replace("[","").Replace("]","").Replace(";","");
			// Square brackets mark a required address and parentheses an optional one. Example: ID
			// "u@d", station "S1", address "a(1)", not required gives "u@d@S1 (a1)".
			if(AddressRequired){
				return ConnectionID+"@"+StationID+" ["+Address+"]";
			}
			else{
				return ConnectionID+"@"+StationID+" ("+Address+")";
			}
		}

		string Display() {
			if(ConnectionID==null){
				ConnectionID="";
			}
			if(Address==null){
				Address="";
			}
			Address=Address.Replace("(","").Replace(")","").Replace("[","").Replace("]","").Replace(";","");
			// When the address only repeats the ID, the bracketed part is dropped, e.g. "u@d"
			// instead of "u@d (u@d)".
			if(Address==ConnectionID){
				return ConnectionID;
			}
			if(AddressRequired){
				return ConnectionID+" ["+Address+"]";
			}
			else{
				return ConnectionID+" ("+Address+")";
			}
		}
		
		public string GetIDWithNiceName(){
			// With no name information at all the bare ID is returned, without the quoted prefix.
			if(string.IsNullOrEmpty(FullName) && string.IsNullOrEmpty(TypeName) && string.IsNullOrEmpty(TypeNameNice)){
				return GetID();
			}
			if(FullName==null){
				FullName="";
			}
			// Stripping < > " ; keeps the quoted, angle-bracketed prefix parsable. Type names also
			// lose commas, since a comma separates them. Example: "\"Ann <OzX,Nice X>\" u@d@S1
			// (u@d)".
			FullName=FullName.Replace("<","").Replace(">","").Replace("\"","").Replace(";","");
			
			if(TypeNameNice==null){
				TypeNameNice="";
			}
			TypeNameNice=TypeNameNice.Replace("<","").Replace(">","").Replace("\"","").Replace(";","").Replace(",","");
			
			if(TypeName==null){
				TypeName="";
			}
			TypeName=TypeName.Replace("<","").Replace(">","").Replace("\"","").Replace(";","").Replace(",","");
			
			return "\""+FullName+" <"+TypeName+","+TypeNameNice+">\" "+GetID();
		}

		public override string ToString() {
			return GetID()+"; "+ConnectionState.ToString();
		}                	
		
		/// <summary>
		/// Field order: 0 ID with names, 1 state, 2 state info, 3 created (UTC), 4 last seen (UTC),
		/// 5 station key, 6 version, 7 user key. Every field ends with ';', and fields 0 and 2 are
		/// stripped of ';' by their producers.
		/// </summary>
		public string ToCsv(){
			System.Text.StringBuilder availability=new System.Text.StringBuilder();
			availability.Append(GetIDWithNiceName()+";");
			availability.Append(ConnectionState.GetString+";");
			availability.Append(ConnectionStateInfo?.Replace(";","")+";");
			availability.Append(CreateDate.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss")+";");
			availability.Append(LastSeenDate.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss")+";");
			availability.Append(RSAPublicKey+";");
			availability.Append(Version?.ToString()+";");
			availability.Append(RSAPublicKeyUser+";");
			return availability.ToString();
		}
		
		/// <summary>
		/// Built through the default constructor, so created stays false and the state setters
		/// below do not overwrite the parsed dates. Fewer than six fields returns null.
		/// </summary>
		public static OzAvailability FromCsv(string csv){
			OzAvailability availability=new OzAvailability();
			string[] splitted=csv.Split(new char[]{';'});
			if(splitted.Length<6){
				return null;
			}
			string typeName;
			string typeNameNice;
			string name;
			string userName;
			string domainName;
			string station;
			string address;
			bool addressRequired;
			CyneTraStrings.GetTypeNameAndNicenameAndUsernameAndDomainAndStationAndAddress(splitted[0], out typeName, out typeNameNice, out name, out userName, out domainName, out station, out address, out addressRequired);
			availability.FullName=name;
			// ConnectionID is rebuilt from the user and domain parts parsed out of field 0.
			availability.ConnectionID=userName+"@"+domainName;
			availability.StationID=station;
			availability.Address=address;
			availability.AddressRequired=addressRequired;
			availability.TypeName=typeName;
			availability.TypeNameNice=typeNameNice;
			
            availability.ConnectionState=OzConnectionState.FromString(splitted[1]);
            availability.ConnectionStateInfo=splitted[2];
			DateTime da;
            // Dates are written as UTC by ToCsv, so a parsed value is marked UTC and converted to
            // local time. Unparsable text falls back to the current local time.
            if(!DateTime.TryParse(splitted[3], out da)){
                availability.CreateDate=DateTime.Now;
            }
            else{
            	DateTime dut=DateTime.SpecifyKind(da, DateTimeKind.Utc);
            	availability.CreateDate=dut.ToLocalTime();
			}
			DateTime ls;
            if(!DateTime.TryParse(splitted[4], out ls)){
                availability.LastSeenDate=DateTime.Now;
            }
            else{
            	DateTime dut=DateTime.SpecifyKind(ls, DateTimeKind.Utc);
            	availability.LastSeenDate=dut.ToLocalTime();
			}
			availability.RSAPublicKey=splitted[5];
			if(splitted.Length>6 && !string.IsNullOrEmpty(splitted[6])){
				// Version.Parse throws on malformed text. An empty seventh field, as ToCsv writes
				// when Version is null, is skipped.
				availability.Version=System.Version.Parse(splitted[6]);
			}
            // Optional trailing field. ToCsv's final ';' yields one more empty element after it,
            // which is ignored.
            if(splitted.Length>7){
            	availability.RSAPublicKeyUser=splitted[7];
            }
			return availability;
		}
		
		// OzManagedItem
	    protected override void InitLoadedOrCreated(OzCreateAction createAction) {
        	// From here on, state changes refresh LastSeenDate.
        	base.InitLoadedOrCreated(createAction);
        	created=true;
        }
		
		/// <summary>
		/// Makes a detached copy. TypeName-derived caches and the friend cache
		/// are not carried over. Object initializers run after the constructor, so the copy's
		/// created flag stays false.
		/// </summary>
		public OzAvailability Fork(){
			return new OzAvailability {
				FullName = FullName,
				ConnectionID = ConnectionID,
				StationID = StationID,
				Address = Address,
				AddressRequired = AddressRequired,
				TypeName = TypeName,
				TypeNameNice = TypeNameNice,
				ConnectionState = ConnectionState,
				ConnectionStateInfo = ConnectionStateInfo,
				CreateDate = CreateDate,
				LastSeenDate = LastSeenDate,
                RSAPublicKey = RSAPublicKey,
                RSAPublicKeyUser = RSAPublicKeyUser,
                Version = Version,
			};
		}
		
		/// <summary>
		/// ConnectionID must be equal as a string. Address and station are compared through
		/// OzFriend's helpers rather than plain equality.
		/// </summary>
		public bool Matches(OzFriend friend){
			if(friend.ConnectionID != ConnectionID){
				return false;
			}
			if(!OzFriend.AddressMatches(friend.Address,Address)){
				return false;
			}
			if(!OzFriend.StationIDMatches(friend.StationID,StationID)){
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Same rules as the OzFriend overload, applied to another availability.
		/// </summary>
		public bool Matches(OzAvailability av){
			if(av.ConnectionID != ConnectionID){
				return false;
			}
			if(!OzFriend.AddressMatches(av.Address,Address)){
				return false;
			}
			if(!OzFriend.StationIDMatches(av.StationID,StationID)){
				return false;
			}
			return true;
		}

		/// <summary>
		/// Plain string equality on all three identity parts. Note that Address reads as
		/// ConnectionID when unset.
		/// </summary>
		public bool MatchesExact(OzAvailability av){
			if(av.ConnectionID != ConnectionID){
				return false;
			}
			if(av.Address != Address){
				return false;
			}
			if(av.StationID != StationID){
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns on the first match. An empty list gives false.
		/// </summary>
		public bool MatchesAnyOf(List<OzFriend> friends){
			foreach(OzFriend friend in friends){
				if(Matches(friend)){
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Built on first call and cached. Later changes to this availability's fields are not
		/// reflected in the returned friend.
		/// </summary>
		public OzFriend GetFriend(){
		 	if(_friendCache!=null){
		 		return _friendCache;
		 	} 
		 	OzFriend o=new OzFriend();
		 	o.ConnectionID=ConnectionID;
		 	o.Address=Address;
		 	o.AddressRequired=AddressRequired;
		 	o.Name=FullName;
		 	o.TypeName=TypeName;
		 	o.TypeNameNice=TypeNameNice;
		 	o.StationID=StationID;
		 	_friendCache=o;
		 	return o;
		}

        } // OzAvailability class

} // namespace
