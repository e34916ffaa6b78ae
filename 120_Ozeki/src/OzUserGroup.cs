/*
 * Models named user groups and the singleton manager that stores them. A group's name is also its
 * ID, and the group does not hold its members: each connection's group-member power records the
 * group IDs it belongs to, so member lists and checks go through the connections. The manager
 * finds or creates the well-known groups lazily under one shared lock. It caches lookups by ID and
 * drops a group's cache entry whenever that group is updated. It also answers administrator,
 * system-user and group-member checks for a connection ID.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{

	[OzA_SQLTable("ozusergroup", ReadIDFromDatabase = false)]
	[OzA_NiceTypeName("User group")]
	[OzA_Description("Users can be inserted in multiple groups. System permissions and rights are assigned to groups. If a user is a member of a group he or she will get access to the features available to the group.")]
	[OzA_Icon(User_group_icon)]
	[OzA_FormHeader(DisplayStyle = OzFormStyle.PartialForm, ButtonType = OzButtonSet.OkCancel, DescriptionLabel= "User groups are used when permissions are granted to certain functionality. There are some groups, such as System users, that cannot be renamed or deleted.")]
	[DataContract(Namespace="Ozeki", Name="OzUserGroup")]
	public class OzUserGroup : OzManagedItemWithName
	{
		public const string User_group_icon = "OzUserGroup_icon.svg";

		public OzUserGroup(string groupName)
		{
			GroupName = groupName;
		}

		public OzUserGroup()
		{
		}

		[DataMember]
		[OzA_ComboOption]
		[OzA_Form("Groupname",
			Type = typeof(OzGPC_TextBox),
			Label = "Group name",
			GroupBox = "Identification",
			TabPage = "General",
			Description = "Please provide a unique name for this user group.")]
		[OzA_List("Group name")]
		public string GroupName
		{
			get 
			{
				return Name;
			}
			set
			{
				// Setting the name also sets ID, so a rename changes the group's ID; Add and
				// AddToGroup rely on the name and the ID being equal.
				Name = value;
				this.ID = value;
			}
		}

		[OzA_List("Users")]
		public int ItemsCount
		{
			// Computed on every read by scanning all connections.
			get { return getItemCount(); }
		}

		public void Add(OzC user)
		{
			// A connection without the group-member power cannot join and is skipped without an
			// error.
			if (!user.PowerHost.HasPower<OzPowerGroupMember>())
				return;

			user.PowerHost.GetPower<OzPowerGroupMember>().Add(this.ID);
		}

		public override String ToString()
		{
			return GroupName;
		}

		private int getItemCount()
		{
			return Members().Count;
		}

		public List<OzC> Members()
		{
			List<OzC> members = new List<OzC>();
			// Walks every connection and keeps those whose power reports membership of this ID;
			// returns an empty list when none match.
			foreach (OzC c in OzConnectionManager.Instance.Select().Query())
			{
				if (!c.PowerHost.HasPower<OzPowerGroupMember>())
					continue;
				if (!c.PowerHost.GetPower<OzPowerGroupMember>().MemberOf(this.ID))
					continue;

				members.Add(c);
			}
			return members;
		}
	}

	public class OzUserGroupManager : OzItemManager<OzUserGroup>
	{
		public OzUserGroup FindOrCreateGroup(string groupName, bool protectedGroup = true)
		{
			// Matches on Name; when the lookup yields null, a new group is added and, by default,
			// marked as protected.
			OzUserGroup group = Select().Where(x => x.Name == groupName).First();

			if (group != null)
				return group;

			OzUserGroup g = new OzUserGroup(groupName);

			Add(g);
			if (protectedGroup)
				AddProtectedItem(g);

			return g;
		}

		private void createPIDCache()
		{
			PIDCache = new ConcurrentDictionary<string, OzUserGroup>();
		}

		/// <summary>
		/// Read-through cache: a miss falls back to the indexer and stores the result, but null
		/// results are not cached, so an unknown ID is looked up again each time.
		/// </summary>
		public override OzUserGroup Cache(string id)
		{
			if (PIDCache.TryGetValue(id, out OzUserGroup foundItem))
				return foundItem;

			OzUserGroup returnItem = this[id];
			if (returnItem == null)
				return null;

			PIDCache.TryAdd(id, returnItem);
			return returnItem;
		}

		public override void UpdateItem(OzUserGroup item)
		{
			// Evicts the entry before saving, so the next Cache call reads the updated group.
			PIDCache.TryRemove(item.ID, out OzUserGroup _);
			base.UpdateItem(item);
		}

		private ConcurrentDictionary<string, OzUserGroup> PIDCache;

		public const string GroupName_Administrators = "Administrators";
		/// <summary>
		/// Static lock shared by all the lazy group properties and by CreateInstance.
		/// </summary>
		static readonly object _sync = new object();
		private OzUserGroup _groupAdministrators = null;

		public const string GroupName_Chat = "Chat" ;
		private OzUserGroup _groupChat = null;
		public const string GroupName_Guests = "Guests";
		private OzUserGroup _groupGuests = null;
		/// <summary>
		/// Has the same value as GroupName_Chat.
		/// </summary>
		public const string GroupName_ValmeNia = "Chat";
		private OzUserGroup _groupValmeNia = null;
		public const string GroupName_SystemUsers = "System users";
		private OzUserGroup _groupSystemUsers = null;


		public OzUserGroup GroupAdministrators
		{
			get
			{
				// Double-checked: the outer test skips the lock once the field is set, and the
				// inner test stops two threads that both saw null from creating the group twice.
				if (_groupAdministrators == null)
				{
					lock (_sync)
					{
						if (_groupAdministrators == null)
						{
							_groupAdministrators = FindOrCreateGroup(OzUserGroupManager.GroupName_Administrators);
						}
					}
				}

				return _groupAdministrators;
			}
		}

		public bool IsAdministrator(string CID)
		{
			// The built-in admin ID is accepted without a lookup; any other ID needs an existing
			// connection with a group-member power that reports Administrators membership.
			if (CID == OzUserAdmin.UserID_Admin)
				return true;

			OzC user = OzConnectionManager.Instance[CID];

			if (user == null)
				return false;

			if (!user.PowerHost.HasPower<OzPowerGroupMember>())
				return false;

			if (user.PowerHost.GetPower<OzPowerGroupMember>().MemberOf(this.GroupAdministrators.ID))
				return true;

			return false;
		}

		public bool IsSystemUser(string CID)
		{
			OzC user = OzConnectionManager.Instance[CID];

			if (user == null)
				return false;

			if (!user.PowerHost.HasPower<OzPowerGroupMember>())
				return false;

			if (user.PowerHost.GetPower<OzPowerGroupMember>().MemberOf(this.GroupSystemUsers.ID))
				return true;
			// Administrators count as system users even when they are not in System users.
			if (user.PowerHost.GetPower<OzPowerGroupMember>().MemberOf(this.GroupAdministrators.ID))
				return true;

			return false;
		}

		public OzUserGroup GroupChat
		{
			get
			{
				if (_groupChat == null)
				{
					lock (_sync)
					{
						if (_groupChat == null)
						{
							_groupChat = FindOrCreateGroup (OzUserGroupManager.GroupName_Chat);
						}
					}
				}

				return _groupChat;
			}
		}

		public OzUserGroup GroupGuests
		{
			get
			{
				if (_groupGuests == null)
				{
					lock (_sync)
					{
						if (_groupGuests == null)
						{
							_groupGuests = FindOrCreateGroup( GroupName_Guests);
						}
					}
				}

				return _groupGuests;
			}
		}

		public OzUserGroup GroupValmeNia
		{
			get
			{
				if (_groupChat == null)
				{
					lock (_sync)
					{
						if (_groupChat == null)
						{
							_groupChat = FindOrCreateGroup (OzUserGroupManager.GroupName_Chat);
						}
					}
				}

				return _groupChat;
			}
		}

		public OzUserGroup GroupSystemUsers
		{
			get
			{
				if (_groupSystemUsers == null)
				{
					lock (_sync)
					{
						if (_groupSystemUsers == null)
						{
							_groupSystemUsers = FindOrCreateGroup(OzUserGroupManager.GroupName_SystemUsers);
						}
					}
				}

				return _groupSystemUsers;
			}
		}

		public bool IsGroupMember(string groupName, string CID)
		{
			// Looks the group up by name through the ID indexer, which works because group IDs
			// equal group names.
			OzUserGroup group = this[groupName];

			if (group == null)
				return false;

			OzC user = OzConnectionManager.Instance[CID];

			if (user == null)
				return false;

			if (!user.PowerHost.HasPower<OzPowerGroupMember>())
				return false;

			if (user.PowerHost.GetPower<OzPowerGroupMember>().MemberOf(group.ID))
				return true;

			return false;
		}

		public void AddToGroup(string groupName, OzC c)
		{
			// Only existing groups are joined, and the name is passed on as the group ID.
			if (this[groupName] == null)
				return;

			if (!c.PowerHost.HasPower<OzPowerGroupMember>())
				return;

			c.PowerHost.GetPower<OzPowerGroupMember>().Add(groupName);
		}

		private static OzUserGroupManager _instance = null;

		public static OzUserGroupManager Instance
		{
			get
			{
				if (_instance != null)
					return _instance;

				// The slow path goes through CreateInstance, which takes the lock and checks
				// again.
				return CreateInstance();
			}
		}

		public static OzUserGroupManager CreateInstance()
		{
			lock (_sync)
			{
				if (_instance != null)
					return _instance;

				_instance = new OzUserGroupManager();
			}

			return _instance;
		}

		/// <summary>
		/// Instances come only from CreateInstance. The constructor registers itself as the default
		/// manager for OzUserGroup, sets up persistence and then creates the cache that Cache and
		/// UpdateItem need.
		/// </summary>
		protected OzUserGroupManager()
		{
			Name = "Groups";
			OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzUserGroup), this, true);
			MakePersistent("Authentication", "Groups", "Group_");
			createPIDCache();
		}
	}
}
