/*
 * A group-membership power that keeps no membership state of its own. Each method forwards to the
 * OzUserGroupMemberManager singleton with this power's Owner as the member, so the manager holds
 * the real list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_FormHeader(DescriptionTitle = "Groups", DescriptionLabel = "Group memberships are used to determine privileges. If you enable a group, the resources available for that group will be available.")]
    [OzA_NiceTypeName("Groups", Plural = "Groups")]
    [OzA_Icon("TwoUsers_top_menu.svg")]
    [DataContract(Name = "OzPowerGroupMember", Namespace = "Ozeki")]
    public class OzPowerGroupMember : OzPower
    {
        /// <summary>
        /// Group ids are passed straight through, with no validation or normalization here.
        /// </summary>
        public void Add(string grpid)
        {
            OzUserGroupMemberManager.Instance.AddIfNotExists(Owner, grpid);
        }

        public void Remove(string grpid)
        {
            OzUserGroupMemberManager.Instance.RemoveIfExists(Owner, grpid);
        }

        public bool MemberOf(string groupid)
        {
            return OzUserGroupMemberManager.Instance.MemberOf(Owner, groupid);
        }

        public List<string> All()
        {
            return OzUserGroupMemberManager.Instance.All(Owner);
        }
    }
}
