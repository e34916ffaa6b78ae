/*
 * Persisted record that links one member, identified by its type name and ID, to a user group ID.
 * Its own ID is the md5 of the group ID, member type and member ID joined together, so the same
 * three values always give the same record ID.
 */
using System.Runtime.Serialization;

namespace Ozeki
{

	[OzA_SQLTable("ozusergroupmember", ReadIDFromDatabase = false)]
	[OzA_NiceTypeName("Group member")]
	[OzA_Description("You may specify a group member")]
    [OzA_Icon("OzIcon_social_media/022-coordination.svg")]
	[DataContract(Namespace = "Ozeki", Name="OzUserGroupMember")]
    public class OzUserGroupMember : OzManagedItem
    {
		protected override string GetID()
		{
			return CyneTraStrings.md5(UserGroupID + MemberType + MemberID);
		}

		public OzUserGroup UserGroup
		{
			get
			{
				// Resolves the group through the group manager's cache and returns null when no
				// group ID is set.
				if (string.IsNullOrEmpty(UserGroupID))
					return null;

				return OzUserGroupManager.Instance.Cache(UserGroupID);
			}
			set
			{
				// Null is ignored, so this setter cannot clear an existing group ID.
				if (value == null)
					return;

				UserGroupID = value.ID;
			}
		}

		[DataMember]
		[OzA_SQLColumn("usergroup_id", DataType = OzDataType.Varchar40)]
		[OzA_List("UserGroupID", Label = "Group ID")]
		[OzA_Form("UserGroupID",
			Label = "Group ID",
			TabPage = "General",
			Order = 30,
			Type = typeof(OzGPC_TextBox))]
		public string UserGroupID { get; set; }

		[DataMember]
		[OzA_SQLColumn("membertype", DataType = OzDataType.Varchar255 )]
		[OzA_List("MemberTypeID", Label ="Member Type")]
		[OzA_Form("MemberTypeID",
			Label = "Member Type",
			TabPage = "General",
			Order = 30,
			Type = typeof(OzGPC_TextBox))]
		public string MemberType { get; set; }

		[DataMember]
		[OzA_SQLColumn("member_id", DataType = OzDataType.Varchar40)]
		[OzA_List("MemberID", Label="Member ID")]
		[OzA_Form("MemberID",
			Label="Member ID",
			TabPage = "General",
			Order = 30,
			Type = typeof(OzGPC_TextBox))]
		public string MemberID { get; set; }
    }
}
