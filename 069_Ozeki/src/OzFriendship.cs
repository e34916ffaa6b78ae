/*
 * Data-contract item linking two friends, each side holding its own access setting of allowed or
 * blocked. The matching methods treat the pair as unordered, so (A, B) matches (B, A). A
 * friendship counts as blocked when either side has blocked it. The attributes define its grid
 * columns and form fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Friendship")]
    [OzA_Icon("OzP2PUserFriendship.svg")]
    [DataContract(Name = "OzFriendship", Namespace = "Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "Friendships are used to list the contacts in the chat client software."
    )]
    public class OzFriendship : OzManagedItem
    {
        /// <summary>
        /// Order-insensitive: either pairing of the two arguments against Friend1 and Friend2
        /// counts as a match.
        /// </summary>
        public bool Matches(OzFriend friend1, OzFriend friend2)
        {
            if (Friend1.Matches(friend1) && Friend2.Matches(friend2)) { return true; }
            if (Friend1.Matches(friend2) && Friend2.Matches(friend1)) { return true; }
            return false;
        }

        /// <summary>
        /// True if the friend matches either side of the pair.
        /// </summary>
        public bool Matches(OzFriend friend)
        {
            if (Friend1.Matches(friend)) { return true; }
            if (Friend2.Matches(friend)) { return true; }
            return false;
        }

        /// <summary>
        /// True if any friend in the list matches either side. An empty list returns false.
        /// </summary>
        public bool Matches(List<OzFriend> friends)
        {
            foreach (OzFriend fr in friends)
            {
                if (Friend1.Matches(fr)) { return true; }
                if (Friend2.Matches(fr)) { return true; }
            }
            return false;
        }

        /// <summary>
        /// Compares two friendships as unordered pairs, so (A, B) matches (B, A).
        /// </summary>
        public bool Matches(OzFriendship friendship)
        {
            if (Friend1.Matches(friendship.Friend1) && Friend2.Matches(friendship.Friend2)) { return true; }
            if (Friend1.Matches(friendship.Friend2) && Friend2.Matches(friendship.Friend1)) { return true; }
            return false;
        }

        /// <summary>
        /// Exact string comparison of each side's Domain.
        /// </summary>
        public bool MatchesDomain(string domain)
        {
            if (Friend1.Domain == domain) { return true; }
            if (Friend2.Domain == domain) { return true; }
            return false;
        }

        public bool MatchesAddressedFriend(OzFriend friend)
        {
            if (Friend1.MatchesAddressedFriend(friend)) { return true; }
            if (Friend2.MatchesAddressedFriend(friend)) { return true; }
            return false;
        }

        [DataMember]
        [OzA_List("Friend1", Type = typeof(OzGPC_Label))]
        [OzA_Form("Friend1", GroupBox = "Friend 1", TabPage = "General")]
        public OzFriend Friend1 { get; set; }

        [DataMember]
        [OzA_List("Friend2", Type = typeof(OzGPC_Label))]
        [OzA_Form("Friend2", GroupBox = "Friend 2", TabPage = "General")]
        public OzFriend Friend2 { get; set; }

        /// <summary>
        /// Friend1's own setting; IsBlocked and IsBlockedBy read it together with
        /// AccessAllowedByFriend2.
        /// </summary>
        [DataMember]
        [OzA_List("Allowed by 1", Type = typeof(OzGPC_LabelEnum))]
        [OzA_Form("AccessAllowedByFriend1", Type = typeof(OzGPC_ComboBox_Enum<OzAccessType>), Label = "Access allowed by friend 1", GroupBox = groupBoxAccess, TabPage = "General", Description = "A friendship can be blocked by a user.")]
        public OzAccessType AccessAllowedByFriend1 { get; set; }

        [DataMember]
        [OzA_List("Allowed by 2", Type = typeof(OzGPC_LabelEnum))]
        [OzA_Form("AccessAllowedByFriend2", Type = typeof(OzGPC_ComboBox_Enum<OzAccessType>), Label = "Access allowed by friend 2", GroupBox = groupBoxAccess, TabPage = "General")]
        public OzAccessType AccessAllowedByFriend2 { get; set; }

        [DataMember]
        [OzA_List("Updated", Type = typeof(OzGPC_Label))]
        [OzA_Form("Updated", GroupBox = "Updated", TabPage = "General")]
        public DateTime Updated { get; set; }

        private const string groupBox = "Friendship";
        private const string groupBoxAccess = "Access";

        /// <summary>
        /// Both sides start as allowed, and Updated is stamped with local time.
        /// </summary>
        public OzFriendship()
        {
            AccessAllowedByFriend1 = OzAccessType.Allowed;
            AccessAllowedByFriend2 = OzAccessType.Allowed;
            Updated = DateTime.Now;
        }

        public OzFriendship(OzFriend friend1, OzFriend friend2)
        {
            Friend1 = friend1;
            Friend2 = friend2;
            AccessAllowedByFriend1 = OzAccessType.Allowed;
            AccessAllowedByFriend2 = OzAccessType.Allowed;
            Updated = DateTime.Now;
        }

        /// <summary>
        /// Takes every value exactly as given, including the Updated timestamp.
        /// </summary>
        public OzFriendship(OzFriend friend1, OzFriend friend2, OzAccessType accessAllowedByFriend1, OzAccessType accessAllowedByFriend2, DateTime updated)
        {
            Friend1 = friend1;
            Friend2 = friend2;
            AccessAllowedByFriend1 = accessAllowedByFriend1;
            AccessAllowedByFriend2 = accessAllowedByFriend2;
            Updated = updated;
        }

        /// <summary>
        /// Friend1 is checked first, so a friend that matches both sides gets Friend2 back. A
        /// friend that matches neither side gets null.
        /// </summary>
        public OzFriend OtherFriend(OzFriend friend)
        {
            if (Friend1.Matches(friend)) { return Friend2; }
            if (Friend2.Matches(friend)) { return Friend1; }
            return null;
        }

        public bool IsBlocked()
        {
            if (AccessAllowedByFriend1 == OzAccessType.Blocked) { return true; }
            if (AccessAllowedByFriend2 == OzAccessType.Blocked) { return true; }
            return false;
        }

        /// <summary>
        /// Only the access setting of the side that f matches is consulted. If f matches both
        /// sides, a block on either side counts.
        /// </summary>
        public bool IsBlockedBy(OzFriend f)
        {
            if (Friend1.Matches(f) && AccessAllowedByFriend1 == OzAccessType.Blocked) { return true; }
            if (Friend2.Matches(f) && AccessAllowedByFriend2 == OzAccessType.Blocked) { return true; }
            return false;
        }

        public override string ToString()
        {
            return Friend1.ToString() + " * " + Friend2.ToString();
        }
    }
}
