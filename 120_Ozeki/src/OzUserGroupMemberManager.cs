/*
 * Singleton store of group-member records that answers membership by matching the group ID, the
 * member's runtime type name and its ID. Add, remove and the membership test each query for that
 * exact triple, and All lists every group ID recorded for one item. The instance is created lazily
 * under a lock, then made persistent and registered as the default manager for the record type.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
	public class OzUserGroupMemberManager : OzItemManager<OzUserGroupMember>
	{
		static readonly object _sync = new object();
		private static OzUserGroupMemberManager _instance = null;

		public void AddIfNotExists(OzManagedItem item, string groupid)
		{
			// The runtime type name is part of the key, so the same ID under a different subclass
			// counts as a different member.
			string itemtype = item.GetType().Name;
			string itemid = item.ID;

			// Returns without adding when a matching record exists, so this method adds at most
			// one record per triple.
			if (Select().Where(x => x.UserGroupID == groupid && x.MemberType == itemtype && x.MemberID == itemid).Query().Count() > 0)
				return;

			OzUserGroupMember m = new OzUserGroupMember();
			m.UserGroupID = groupid;
			m.MemberID = itemid;
			m.MemberType = itemtype;
			Add(m);
		}

		public void RemoveIfExists(OzManagedItem item, string groupid)
		{
			string itemtype = item.GetType().Name;
			string itemid = item.ID;

			List<OzUserGroupMember> items = Select().Where(x => x.UserGroupID == groupid && x.MemberType == itemtype && x.MemberID == itemid).Query();

			if (items.Count() == 0)
				return;

			// Removes every matching record in one call.
			Remove(items, true);
		}

		public bool MemberOf(OzManagedItem item, string groupid)
		{
			string itemtype = item.GetType().Name;
			string itemid = item.ID;

			if (Select().Where(x => x.UserGroupID == groupid && x.MemberType == itemtype && x.MemberID == itemid).Query().Count() > 0)
				return true;

			return false;
		}

		public List<string> All(OzManagedItem item)
		{
			List<string> returnItems = new List<string>();

			string itemtype = item.GetType().Name;
			string itemid = item.ID;

			// Filters by member only, so the result lists the IDs of all groups the item belongs
			// to, and is empty when the item has no records.
			List<OzUserGroupMember> items = Select().Where(x => x.MemberType == itemtype && x.MemberID == itemid).Query();

			if (items.Count() == 0)
				return returnItems;

			foreach (OzUserGroupMember i in items)
			{
				returnItems.Add(i.UserGroupID);
			}

			return returnItems;
		}


		public static OzUserGroupMemberManager Instance
		{
			get
			{
				createInstance();
				return _instance;
			}
		}

		/// <summary>
		/// Double-checked creation; setup runs inside the lock immediately after the constructor.
		/// </summary>
		private static void createInstance()
		{
			if (_instance != null)
				return;
			lock (_sync)
			{
				if (_instance != null)
					return;
				_instance = new OzUserGroupMemberManager();
				_instance.setup();
			}
		}

		private OzUserGroupMemberManager()
		{
		}

		private void setup()
		{
			MakePersistent("Authentication", "GroupMembers", "GM_");
			OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzUserGroupMember), this, true);
		}
	}
}
