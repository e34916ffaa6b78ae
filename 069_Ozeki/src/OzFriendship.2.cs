/*
 * Represents a stored link between two friends, with a separate access setting for each side and a
 * time of last update. Each property is serialized and shown in the admin list and form. The
 * matching helpers compare by each friend's own Matches method and treat the pair as unordered, so
 * (A, B) matches (B, A). Most helpers dereference Friend1 and Friend2 without a null check, so
 * both must be set before they are used.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki {

	[OzA_Icon("OzP2PUserFriendship.svg")]
	[OzA_NiceTypeName("Friendship")]
	[OzA_FormHeader(DescriptionLabel="Friendships are used to list the contacts in the chat client software.")]
	[DataContract(Name="OzFriendship", Namespace="Ozeki")]
	public class OzFriendship : OzManagedItem {
		const string groupBox = "Friendship";
		const string groupBoxAccess = "Access";

		[OzA_List("Friend1", Type=typeof(OzGPC_Label))]
		[OzA_Form("Friend1", GroupBox="Friend 1", TabPage="General")]
		[DataMember]
		public OzFriend Friend1 { get; set; }
		[OzA_List("Friend2", Type=typeof(OzGPC_Label))]
		[OzA_Form("Friend2", GroupBox="Friend 2", TabPage="General")]
		[DataMember]
		public OzFriend Friend2 {get; set;}

		[OzA_List("Allowed by 1", Type=typeof(OzGPC_EnumIcon))]
		[OzA_Form("AccessAllowedByFriend1", Type=typeof(OzGPC_ComboBox_Enum<OzAccessType>), Label="Access allowed by friend 1", GroupBox=groupBoxAccess, Description="A friendship can be blocked by a user.", TabPage="General")]
		[DataMember]
		public OzAccessType AccessAllowedByFriend1 {get; set;}
		[OzA_List("Allowed by 2", Type=typeof(OzGPC_EnumIcon))]
		[OzA_Form("AccessAllowedByFriend2", Type=typeof(OzGPC_ComboBox_Enum<OzAccessType>), Label="Access allowed by friend 2", GroupBox=groupBoxAccess, TabPage="General")]
		[DataMember]
		public OzAccessType AccessAllowedByFriend2 {get; set;}
		
		[OzA_List("Updated", Type=typeof(OzGPC_Label))]
		[OzA_Form("Updated", GroupBox="Updated", TabPage="General")]
		[DataMember]
		public DateTime Updated { get; set; }

		
		/// <summary>
		/// This constructor is used for deserialization and for empty forms. Both sides start as
		/// Allowed and the timestamp starts at the local time now.
		/// </summary>
		public OzFriendship() {
			this.AccessAllowedByFriend1 = OzAccessType.Allowed;
			this.AccessAllowedByFriend2 = OzAccessType.Allowed;
			this.Updated = DateTime.Now;
		}

		public OzFriendship(OzFriend friend1, OzFriend friend2) {
			this.Friend1 = friend1;
			this.Friend2 = friend2;
			this.AccessAllowedByFriend1 = OzAccessType.Allowed;
			this.AccessAllowedByFriend2 = OzAccessType.Allowed;
			this.Updated = DateTime.Now;
		}
		
		/// <summary>
		/// Takes the timestamp as given, so a copy coming from elsewhere keeps its original Updated
		/// value. The manager compares these values to reject older updates.
		/// </summary>
		public OzFriendship(OzFriend friend1, OzFriend friend2, OzAccessType accessAllowedByFriend1, OzAccessType accessAllowedByFriend2, DateTime updated) {
			this.Friend1 = friend1;
			this.Friend2 = friend2;
			this.AccessAllowedByFriend1 = accessAllowedByFriend1;
			this.AccessAllowedByFriend2 = accessAllowedByFriend2;
			this.Updated = updated;
		}

		/// <summary>
		/// Returns the other side of the pair, or null when the given friend is on neither side. If
		/// both sides match, Friend2 is returned.
		/// </summary>
		public OzFriend OtherFriend(OzFriend friend) {
			if (this.Friend1.Matches(friend)) return this.Friend2;
			if (this.Friend2.Matches(friend)) return this.Friend1;
			return null;
		}
		
		/// <summary>
		/// A friendship counts as blocked as soon as either side has blocked it.
		/// </summary>
		public bool IsBlocked() {
			if (this.AccessAllowedByFriend1 == OzAccessType.Blocked) return true;
			if (this.AccessAllowedByFriend2 == OzAccessType.Blocked) return true;
			return false;
		}

		/// <summary>
		/// Checks only the access setting of the side that matches f. If f matches both sides, a
		/// block on either side counts.
		/// </summary>
		public bool IsBlockedBy(OzFriend f) {
			if (this.Friend1.Matches(f) && this.AccessAllowedByFriend1 == OzAccessType.Blocked) return true;
			if (this.Friend2.Matches(f) && this.AccessAllowedByFriend2 == OzAccessType.Blocked) return true;
			return false;
		}
		
		public override string ToString() {
			return Friend1.ToString() + " * " + Friend2.ToString();
		}
		
		/// <summary>
		/// Checks both orders, so Matches(A, B) and Matches(B, A) give the same result.
		/// </summary>
		public bool Matches(OzFriend friend1, OzFriend friend2) {
			if (Friend1.Matches(friend1) && Friend2.Matches(friend2)) return true;
			if (Friend1.Matches(friend2) && Friend2.Matches(friend1)) return true;
			return false;
		}

		public bool Matches(OzFriend friend) {
			if (Friend1.Matches(friend)) return true;
			if (Friend2.Matches(friend)) return true;
			return false;
		}
		
		/// <summary>
		/// True when any friend in the list is on either side. An empty list gives false.
		/// </summary>
		public bool Matches(List<OzFriend> friends) {
			foreach(OzFriend friend in friends) {
				if (this.Friend1.Matches(friend)) return true;
				if (this.Friend2.Matches(friend)) return true;
			}
			return false;
		}

		/// <summary>
		/// Compares two friendships as unordered pairs, in the same way as Matches(friend1,
		/// friend2).
		/// </summary>
		public bool Matches(OzFriendship friendship) {
			if (this.Friend1.Matches(friendship.Friend1) && this.Friend2.Matches(friendship.Friend2)) return true;
			if (this.Friend1.Matches(friendship.Friend2) && this.Friend2.Matches(friendship.Friend1)) return true;
			return false;
		}

		/// <summary>
		/// This is an exact, case-sensitive string comparison of each side's Domain.
		/// </summary>
		public bool MatchesDomain(string domain) {
			if (this.Friend1.Domain == domain) return true;
			if (this.Friend2.Domain == domain) return true;
			return false;
		}
		
		/// <summary>
		/// Delegates to each friend's MatchesAddressedFriend and is true if either side matches.
		/// </summary>
		public bool MatchesAddressedFriend(OzFriend friend) {
			if (this.Friend1.MatchesAddressedFriend(friend)) return true;
			if (this.Friend2.MatchesAddressedFriend(friend)) return true;
			return false;
		}

	}
}
