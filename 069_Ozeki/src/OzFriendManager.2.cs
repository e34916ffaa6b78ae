using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Ozeki.Ext.P2P;
using PersonalSecretary;

namespace Ozeki
{
	[OzA_NiceTypeName("Friends")]
	[OzA_Description("View friends")]
	[OzA_Icon("OzUserFriendshipManager.svg")]
	public class OzFriendManager : OzItemManager<OzFriend>
	{
		/// <summary>
		/// Search friend by friend's connection ID.
		/// </summary>
		/// <param name="friendConectionID">The connection ID of the friend.</param>
		/// <param name="friend">Out. Friend if found.</param>
		/// <returns>True/False is this friend has been found in this manager.</returns>
		public bool FindFriend(string friendConectionID, out OzFriend friend)
		{
			OzFriend fr = new OzFriend();
			fr.ConnectionID = friendConectionID;
			return FindFriend(fr, out friend);
		}

		/// <summary>
		/// Search friend by ozeki-friend object.
		/// </summary>
		/// <param name="friendToFind">The friend object to find.</param>
		/// <param name="friend">Out. Friend if found.</param>
		/// <returns>True/False is this friend has been found in this manager.</returns>
		public bool FindFriend(OzFriend friendToFind, out OzFriend friend)
		{
			// Original object must not be changed!
			var friendCopy = friendToFind.Fork(); // Eredeti objecttum nem szabad módosítani!
			// Station matters only for localhost friends, so it is cleared on the copy before
			// matching.
			friendCopy.ClearStationForNotLocalhost();
			var source = Select().Where(x => x.Matches(friendCopy));
			List<OzFriend> list = source.Query();
			if (list.Count > 0)
			{
				friend = list.First();
				return true;
			}

			friend = null;
			return false;
		}

		/// <summary>
		/// Returns an existing friend matching the normalized copy. If there is none, it adds and
		/// returns that copy, never the caller's object.
		/// </summary>
		public OzFriend FindOrCreateFriend(OzFriend friendToAdd)
		{
			var friendCopy = friendToAdd.Fork(); // Eredeti objecttum nem szabad módosítani!
			friendCopy.ClearStationForNotLocalhost();
			var source = Select().Where(x => x.Matches(friendCopy));
			var found = source.Query();
			if (found.Count > 0)
			{
				return found.First();
			}

			Add(friendCopy);
			return friendCopy;
		}

		protected override void CallOnItemAdded(OzFriend item)
		{
			base.CallOnItemAdded(item);
		}

		public override OzGPC Admin(OzEntityDescription entityDescription, OzAdminType type,
			Expression<Func<OzFriend, bool>> filter)
		{
			// Adds a friend filter combo for the Grid and Grid_WithFilters admin views. Other
			// types come back unchanged.
			OzGPC ozGPC = base.Admin(entityDescription, type, filter);
			OzGPC_Grid<OzFriend> gpcGrid = null;
			if (type == OzAdminType.GridWithForm)
			{
				gpcGrid = (ozGPC as OzGPC_GWF<OzFriend>).Grid;
			}
			else if (type == OzAdminType.Grid)
			{
				gpcGrid = ozGPC as OzGPC_Grid<OzFriend>;
			}

			if (gpcGrid != null)
			{
				OzGridFilterCombo_Friend ozGridFilterCombo_Friend = new OzGridFilterCombo_Friend(gpcGrid);
				gpcGrid.FilterManager.AddComboExpression(null, ozGridFilterCombo_Friend);
			}

			return ozGPC;
		}
	}
}
