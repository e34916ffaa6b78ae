/*
 * Describes one logged-in presence of a connection ID on a station, and converts it to and from a
 * semicolon-separated line. ToCsv writes eight fields led by GetIDWithNiceName, whose cleaning
 * strips semicolons so the split in FromCsv lines up again. Dates go out as UTC and come back as
 * local time. Constructors build an instance from a connection, a chat account or a friend, and
 * the Set* methods keep ConnectionState, ConnectionStateInfo and LastSeenDate in step. The created
 * flag is set once the base class reports the item loaded or created, and it decides whether plain
 * state changes also stamp LastSeenDate.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki
{

	[OzA_NiceTypeName("Availability", Plural = "Availabilities")]
	[OzA_Description("Availability on the device shows whether the user is logged into the system through that device.")]
	[DataContract(Name = "OzAvailability", Namespace = "Ozeki")]
	public class OzAvailability : OzManagedItemWithName
	{
		/// <summary>
		/// The field order is identity, state, state info, create date, last seen, RSA key, version
		/// and user RSA key, each followed by ';', so a full line splits into nine parts with an
		/// empty last one. A null ConnectionStateInfo, RSA key or user key leaves its field empty.
		/// </summary>
		public string ToCsv()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append(GetIDWithNiceName() + ";");
			sb.Append(ConnectionState.GetString + ";");
			sb.Append(ConnectionStateInfo?.Replace(";", "") + ";");
			// Dates are written in UTC with a fixed pattern, so FromCsv can mark the parsed value
			// as UTC and convert it back to local time.
			sb.Append(CreateDate.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss") + ";");
			sb.Append(LastSeenDate.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss") + ";");
			sb.Append(RSAPublicKey + ";");
			sb.Append(Version?.ToString() + ";");
			sb.Append(RSAPublicKeyUser + ";");

			return sb.ToString();
		}

		/// <summary>
		/// Returns null when there are fewer than six fields. Fields 6 and 7 are optional, so
		/// shorter lines still load. An empty field 6 is skipped; Version.Parse throws on other non-version text.
		/// </summary>
		public static OzAvailability FromCsv(string csv)
		{
			OzAvailability staticRoute = new OzAvailability();

			string[] sv = csv.Split(new char[] { ';' });
			if (sv.Length < 6)
			{
				return null;
			}

			string type;
			string typeNice;
			string fullName;
			string username;
			string domain;
			string stationID;
			string address;
			bool addressRequried;
			// Field 0 is the text from GetIDWithNiceName, and the helper splits it back into type
			// names, full name, user, domain, station, address and the address-required flag.
			CyneTraStrings.GetTypeNameAndNicenameAndUsernameAndDomainAndStationAndAddress(sv[0], out type, out typeNice, out fullName, out username, out domain, out stationID, out address, out addressRequried);

			staticRoute.FullName = fullName;
			// ConnectionID is rebuilt from the separate user and domain parts returned above.
			staticRoute.ConnectionID = username + "@" + domain;
			staticRoute.StationID = stationID;
			staticRoute.Address = address;
			staticRoute.AddressRequired = addressRequried;

			staticRoute.TypeName = type;
			staticRoute.TypeNameNice = typeNice;

			// The state is set before the dates are read, so any stamp the state setters put on
			// LastSeenDate is overwritten by field 4 below.
			staticRoute.ConnectionState = OzConnectionState.FromString(sv[1]);
			staticRoute.ConnectionStateInfo = sv[2];

			DateTime createTime;
			// An unparsable create date falls back to the current local time instead of rejecting
			// the whole line.
			if (!DateTime.TryParse(sv[3], out createTime))
			{
				staticRoute.CreateDate = DateTime.Now;
			}
			else
			{
				// TryParse gives an unspecified kind for text without an offset, and SpecifyKind
				// marks it as the UTC that ToCsv wrote, so ToLocalTime shifts it; for example,
				// 12:00 read back on a UTC+2 machine becomes 14:00.
				var utc = DateTime.SpecifyKind(createTime, DateTimeKind.Utc);

				staticRoute.CreateDate = utc.ToLocalTime();
			}

			DateTime lastSeemTime;
			if (!DateTime.TryParse(sv[4], out lastSeemTime))
			{
				staticRoute.LastSeenDate = DateTime.Now;
			}
			else
			{
				var utc = DateTime.SpecifyKind(lastSeemTime, DateTimeKind.Utc);

				staticRoute.LastSeenDate = utc.ToLocalTime();
			}

			staticRoute.RSAPublicKey = sv[5];

			if (sv.Length > 6 && !string.IsNullOrEmpty(sv[6]))
			{
				staticRoute.Version = Version.Parse(sv[6]);
			}

			if (sv.Length > 7)
			{
				staticRoute.RSAPublicKeyUser = sv[7];
			}

			return staticRoute;
		}

		/// <summary>
		/// Holds the first OzFriend built by GetFriend, so later changes to this availability do
		/// not show up in it.
		/// </summary>
		OzFriend _friendCache = null;
		/// <summary>
		/// Builds an OzFriend from the identity fields on the first call and returns that same
		/// instance on every later call.
		/// </summary>
		public OzFriend GetFriend()
		{
			if (_friendCache != null)
			{
				return _friendCache;
			}

			OzFriend f = new OzFriend();
			f.ConnectionID = ConnectionID;
			f.Address = Address;
			f.AddressRequired = AddressRequired;
			f.Name = FullName;
			f.TypeName = TypeName;
			f.TypeNameNice = TypeNameNice;
			f.StationID = StationID;

			_friendCache = f;

			return _friendCache;
		}




		/// <summary>
		/// Requires an equal ConnectionID, while address and station are compared through
		/// OzFriend's matching helpers rather than by plain equality.
		/// </summary>
		public bool Matches(OzFriend friend)
		{
			if (this.ConnectionID == friend.ConnectionID &&
				OzFriend.AddressMatches(friend.Address, this.Address) &&
				OzFriend.StationIDMatches(friend.StationID, this.StationID))
			{
				return true;
			}

			return false;
		}
		public bool Matches(OzAvailability av)
		{
			if (this.ConnectionID == av.ConnectionID &&
				OzFriend.AddressMatches(av.Address, this.Address) &&
				OzFriend.StationIDMatches(av.StationID, this.StationID))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Unlike Matches, compares all three identity values by plain string equality. Address
		/// falls back to ConnectionID when unset, so an unset address equals one set explicitly to
		/// the ConnectionID.
		/// </summary>
		public bool MatchesExact(OzAvailability av)
		{
			if (this.ConnectionID == av.ConnectionID &&
				this.Address == av.Address &&
				this.StationID == av.StationID)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns true at the first matching friend; an empty list gives false and a null list
		/// throws.
		/// </summary>
		public bool MatchesAnyOf(List<OzFriend> friends)
		{
			foreach (OzFriend f in friends)
			{
				if (this.Matches(f))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// The initializer runs after the parameterless constructor, so the copied state and dates
		/// replace the disconnected defaults it sets. Version is read through its getter, so
		/// forking a local-station entry stores the master version. LastSaved and the cached friend
		/// are not copied.
		/// </summary>
		public OzAvailability Fork()
		{
			return new OzAvailability()
			{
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
				Version = Version
			};
		}

		/// <summary>
		/// Starts disconnected with CreateDate set to now; FromCsv and Fork create the object this
		/// way and then fill in the fields.
		/// </summary>
		public OzAvailability()
		{
			this.CreateDate = OzDateTime.Now;
			SetDisconnected();
		}

		/// <summary>
		/// Describes this machine's own presence for connection C: C.ID serves as both ConnectionID
		/// and Address, the station and RSA key are the local ones, and the state mirrors C's.
		/// </summary>
		public OzAvailability(OzC C)
		{
			var type = C.GetType();

			this.CreateDate = OzDateTime.Now;
			LastSeenDate = OzDateTime.Now;

			ConnectionID = C.ID;
			Address = C.ID;
			AddressRequired = C.IsToAddressRequired();
			StationID = OzFeatureMyComputer.StationID;

			TypeName = type.Name;
			TypeNameNice = OzA_NiceTypeName.GetName(type);
			RSAPublicKey = OzFeatureEncryption.RSAKey.PublicKey;

			if (C.ConnectionState == OzConnectionState.Connected)
			{
				SetConnected();
			}
			else
			{
				SetDisconnected();
			}
		}

		public OzAvailability(OzChatAccount Account)
		{
			this.CreateDate = OzDateTime.Now;
			LastSeenDate = OzDateTime.Now;

			FullName = Account.NickName;
			ConnectionID = Account.NameAtDomain;
			Address = Account.NameAtDomain;
			AddressRequired = Account.AddressRequired;
			StationID = OzFeatureMyComputer.StationID;

			TypeName = Account.TypeName;
			TypeNameNice = Account.TypeNameNice;
			RSAPublicKey = OzFeatureEncryption.RSAKey.PublicKey;

			if (Account.ConnectionState == OzConnectionState.Connected)
			{
				SetConnected();
			}
			else
			{
				SetDisconnected();
			}
		}

		/// <summary>
		/// Only an entry on the local station gets the local RSA public key, and an entry built
		/// from a friend is always marked connected.
		/// </summary>
		public OzAvailability(OzFriend friend)
		{
			this.CreateDate = OzDateTime.Now;
			this.FullName = friend.Name;
			this.ConnectionID = friend.ConnectionID;
			this.Address = friend.Address;
			this.AddressRequired = friend.AddressRequired;
			this.StationID = friend.StationID;
			this.TypeName = friend.TypeName;
			this.TypeNameNice = friend.TypeNameNice;

			if (StationID == OzFeatureMyComputer.StationID)
			{
				this.RSAPublicKey = OzFeatureEncryption.RSAKey.PublicKey;
			}

			this.SetConnected();
		}

		/// <summary>
		/// Stays false until InitLoadedOrCreated runs; while it is false, setting ConnectionState
		/// or ConnectionStateInfo leaves LastSeenDate alone.
		/// </summary>
		bool created = false;
		protected override void InitLoadedOrCreated(OzCreateAction createAction)
		{
			base.InitLoadedOrCreated(createAction);

			created = true;
		}

		#region Properties 

		[DataMember]
		public string TypeName;

		[DataMember]
		public string TypeNameNice;

		[DataMember]
		public DateTime CreateDate;

		/// <summary>
		/// Not a DataMember, so it is not part of the serialized contract.
		/// </summary>
		public DateTime LastSaved;

		[DataMember]
		[OzA_List("Full name", Type = typeof(OzGPC_Label))]
		public string FullName { get; set; }

		string _connectionID;
		[DataMember]
		public string ConnectionID
		{
			get { return _connectionID; }
			// Setting a new ID clears the cached domain, so Domain derives it again on the next
			// read.
			set
			{
				_connectionID = value;
				_domain = null;
			}
		}
		[OzA_Order]
		[OzA_List("Connection ID", Type = typeof(OzGPC_Label))]

		public string DisplayID
		{
			get { return this.Display(); }
		}

		[DataMember]
		[OzA_List("Station ID", Type = typeof(OzGPC_StationID))]
		[OzA_Form("Station_ID", TabPage = "General", GroupBox = "Station ID", Label = "The station ID of this host", LabelPosition = OzA.LabelPosition.Before, Type = typeof(OzGPC_Label), Description = "The station ID is a globally unique id, that identifies a computer, a mobile phone or a smart device")]
		public string StationID { get; set; }

		string _domain = null;
		/// <summary>
		/// Derived lazily from ConnectionID and cached; a null result is recomputed on each read.
		/// </summary>
		public string Domain
		{
			get
			{
				return _domain ?? (_domain = CyneTraStrings.GetDomain(ConnectionID));
			}
		}


		string _address;
		[DataMember]
		public string Address
		{
			get
			{
				// A null or empty stored address falls back to ConnectionID.
				if (!string.IsNullOrEmpty(_address))
				{
					return _address;
				}

				return ConnectionID;
			}
			set
			{
				_address = value;
			}
		}

		[DataMember]
		public bool AddressRequired
		{
			get;
			set;
		}

		OzConnectionState _connectionState;
		[DataMember]
		[OzA_List("State", Type = typeof(OzGPC_LabelEnum))]
		public OzConnectionState ConnectionState
		{
			get
			{
				return _connectionState;
			}
			// Every assignment, even of the same value, may stamp LastSeenDate and raises a change
			// notification named "State".
			set
			{
				_connectionState = value;

				updateLastSeenDate();

				CallOnPropertyChanged("State");
			}
		}

		string _connectionStateInfo;
		[DataMember]
		public string ConnectionStateInfo
		{
			get { return _connectionStateInfo; }
			set
			{
				_connectionStateInfo = value;
				updateLastSeenDate();
			}
		}

		[DataMember]
		[OzA_List("Last seen", Type = typeof(OzGPC_DateTimeLabel))]

		public DateTime LastSeenDate { get; set; }

		[DataMember]
		[OzA_Form("RSA", Order = 50, Label = "RSA public key of station",
			LabelPosition = OzA.LabelPosition.Before, Type = typeof(OzGPC_TextArea_10Lines),
			GroupBox = "RSA", TabPage = "Advanced")]
		public string RSAPublicKey { get; set; }

		[DataMember]
		[OzA_Form("RSAPublicKeyUser", Order = 60, Label = "RSA public key of user",
			LabelPosition = OzA.LabelPosition.Before, Type = typeof(OzGPC_TextArea_10Lines),
			GroupBox = "RSA", TabPage = "Advanced")]
		public string RSAPublicKeyUser { get; set; }

		Version _version;
		[DataMember]
		[OzA_List("Version", Type = typeof(OzGPC_Label), Collapse = OzA_List.OzCollapse.None)]
		public Version Version
		{
			get
			{
				// The local station always reports the master version and ignores any stored
				// value; other stations default to 1.0.0 when none was set.
				if (StationID == OzFeatureMyComputer.StationID)
				{
					return OzFeatureMyComputer.MasterVersion;
				}

				if (_version == null)
				{
					_version = new Version(1, 0, 0);
				}

				return _version;
			}
			set { _version = value; }
		}

		#endregion
		#region Status

		public void SetDisconnected()
		{
			// LastSeenDate is stamped here only when leaving the connected state, so it records
			// when the entry was last online.
			if (this.ConnectionState == OzConnectionState.Connected)
			{
				this.LastSeenDate = OzDateTime.Now;
			}

			this.ConnectionState = OzConnectionState.Disconnected;
			this.ConnectionStateInfo = "Disconnected";
		}

		public void SetConnected()
		{
			this.ConnectionState = OzConnectionState.Connected;
			this.ConnectionStateInfo = "Connected";

			this.LastSeenDate = OzDateTime.Now;
		}

		/// <summary>
		/// LastSeenDate is stamped explicitly for the connected state, even before created is set.
		/// </summary>
		public void SetStatus(string stateInfo, OzConnectionState connectionState)
		{
			this.ConnectionState = connectionState;
			this.ConnectionStateInfo = stateInfo;

			if (this.ConnectionState == OzConnectionState.Connected)
			{
				this.LastSeenDate = OzDateTime.Now;
			}
		}

		#endregion

		#region Helpers

		void updateLastSeenDate()
		{
			if (!created)
			{
				return;
			}

			this.LastSeenDate = OzDateTime.Now;
		}

		/// <summary>
		/// Produces "ConnectionID@StationID (Address)", or uses square brackets when
		/// AddressRequired is set. The cleaned value is written back into Address, so an unset
		/// address becomes a stored copy of ConnectionID. For example, ConnectionID u1, StationID
		/// S1 and Address x(1) give u1@S1 (x1).
		/// </summary>
		protected override string GetID()
		{
			if (this.ConnectionID == null)
			{
				this.ConnectionID = "";
			}
			if (this.Address == null)
			{
				this.Address = "";
			}
			this.Address = this.Address.Replace("(", "").Replace(")", "").Replace("[", "").Replace("]", "").Replace(";", "");

			if (AddressRequired)
			{
				return this.ConnectionID + "@" + this.StationID + " [" + this.Address + "]";
			}
			else
			{
				return this.ConnectionID + "@" + this.StationID + " (" + this.Address + ")";
			}
		}

		/// <summary>
		/// Works like GetID without the station and writes Address back the same way. When the
		/// cleaned address equals ConnectionID, only the ID is shown, so u1 with no address
		/// displays as u1.
		/// </summary>
		string Display()
		{
			if (this.ConnectionID == null)
			{
				this.ConnectionID = "";
			}
			if (this.Address == null)
			{
				this.Address = "";
			}
			this.Address = this.Address.Replace("(", "").Replace(")", "").Replace("[", "").Replace("]", "").Replace(";", "");
			if (this.Address == this.ConnectionID)
			{
				return this.ConnectionID;
			}
			if (AddressRequired)
			{
				return this.ConnectionID + " [" + this.Address + "]";
			}
			else
			{
				return this.ConnectionID + " (" + this.Address + ")";
			}
		}

		/// <summary>
		/// Falls back to the bare ID when all three names are empty. Otherwise it strips characters
		/// that would break the quoted name and the angle brackets, and it also strips commas from
		/// the type names because a comma separates them. For example, FullName N1, TypeName T and
		/// nice name Nice give "N1 &lt;T,Nice&gt;" u1@S1 (x1). The cleaned values are written back
		/// to the fields.
		/// </summary>
		public string GetIDWithNiceName()
		{
			if (String.IsNullOrEmpty(this.FullName) && String.IsNullOrEmpty(TypeName) && String.IsNullOrEmpty(this.TypeNameNice))
			{
				return this.GetID();
			}

			if (this.FullName == null)
			{
				this.FullName = "";
			}
			this.FullName = this.FullName.Replace("<", "").Replace(">", "").Replace("\"", "").Replace(";", "");
			if (this.TypeNameNice == null)
			{
				this.TypeNameNice = "";
			}
			this.TypeNameNice = this.TypeNameNice.Replace("<", "").Replace(">", "").Replace("\"", "").Replace(";", "").Replace(",", "");
			if (TypeName == null)
			{
				TypeName = "";
			}
			this.TypeName = TypeName.Replace("<", "").Replace(">", "").Replace("\"", "").Replace(";", "").Replace(",", "");
			return "\"" + this.FullName + " <" + this.TypeName + "," + this.TypeNameNice + ">\" " + this.GetID();
		}

		/// <summary>
		/// Returns the ID followed by "; " and the state name.
		/// </summary>
		public override string ToString()
		{
			return this.GetID() + "; " + this.ConnectionState.ToString();
		}

		#endregion
	}
}
