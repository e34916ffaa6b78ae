/*
 * Stores a connection group's selection policy and members. Members are persisted only as ID
 * strings in MemberIDs. Members holds the live connection objects, built lazily from those IDs
 * through OzConnectionManager, and every assignment to Members rewrites MemberIDs to match.
 */
namespace Ozeki
{
	using global::System.Collections.Generic;
	using global::System.Linq;

	[OzA_Form("CGroupConfig", TabPage = "General")]
	[System.Runtime.Serialization.DataContract(Name = "OzConf_C_Group", Namespace = "Ozeki")]
	public class OzConf_C_Group : OzConf_C
	{
		/// <summary>
		/// RandomPick is the first member and therefore the default value of SelectionPolicy.
		/// </summary>
		public enum OzSelectionPolicy : sbyte
		{
			[OzA_NiceTypeName("Random pick")]
			RandomPick,
			[OzA_NiceTypeName("First available")]
			FirstAvailable
		}

		/// <summary>
		/// Null until Members is first read or assigned.
		/// </summary>
		private OzGroupConnectionList _members;

		[System.Runtime.Serialization.DataMember]
		[OzA_Form("SelectionPolicy", Label = "Selection policy", GroupBox = "Selection", TabPage = "General", GroupBoxHidden = true)]
		public OzSelectionPolicy SelectionPolicy
		{
			get;
			set;
		}

		[System.Runtime.Serialization.DataMember]
		public OzList<string> MemberIDs
		{
			get;
			set;
		}

		[OzA_Form("Members", Label = "Member configuration", Type = typeof(OzGPC_ConnectionSelector), GroupBox = "Members", Description = "You can configure the connection group members below. Choose an extension from the 'available connection list' and click 'Add' to add the connection to the members list.", Order = 50, LabelPosition = OzA.LabelPosition.Before, TabPage = "General")]
		public OzGroupConnectionList Members
		{
			get
			{
				// A null cache triggers a rebuild from MemberIDs, so the getter never returns
				// null.
				if (_members == null)
				{
					updateMembers();
				}
				return _members;
			}
			set
			{
				// The setter keeps MemberIDs in step with the list. After setting null, MemberIDs
				// becomes empty, and the next read rebuilds an empty list.
				_members = value;
				if (_members != null)
				{
					MemberIDs = new OzList<string>(_members.Select((OzC x) => x.ID).ToList());
				}
				else
				{
					MemberIDs = new OzList<string>();
				}
			}
		}

		/// <summary>
		/// IDs that the connection manager cannot resolve are dropped. Because the result goes
		/// through the Members setter, MemberIDs is rewritten without them: IDs [a, x, b] with x
		/// unknown leave both lists as [a, b].
		/// </summary>
		private void updateMembers()
		{
			if (MemberIDs == null)
			{
				Members = new OzGroupConnectionList();
				return;
			}
			OzGroupConnectionList tmpMembers = new OzGroupConnectionList();
			foreach (string item in MemberIDs)
			{
				OzC connection = OzConnectionManager.Instance[item];
				if (!(connection == null))
				{
					tmpMembers.Add(connection);
				}
			}
			Members = tmpMembers;
		}
	}
}
