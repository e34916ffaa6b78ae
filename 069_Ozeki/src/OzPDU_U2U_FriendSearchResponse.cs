/*
 * Reply to a friend search that carries the query and the friends found, as ID strings.
 * SetSearchResult builds the array on the sending side, and GetSearchResult turns it back into
 * OzFriend objects.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("OzPDU_U2U_FriendSearchResponse")]
	[DataContract(Name = "OzPDU_U2U_FriendSearchResponse", Namespace = "Ozeki")]

	public class OzPDU_U2U_FriendSearchResponse : OzPDU_U2U
	{
		public const string CommandID = "70f6dabc-2603-4bd3-8faf-51ccce5f14e5";

		[DataMember]
		public override string Command
		{
			get
			{
				return CommandID;
			}
		}

		// property names have to match output 
		[DataMember]
		public String SearchQuery;

		[DataMember]
		public String[] SearchResult;

		public OzPDU_U2U_FriendSearchResponse()
		{}

		protected override int getValidityPeriodInSeconds()
		{
			return 300;
		}

		public void SetSearchResult(List<OzFriend> friends)
		{
			var set = new List<string>();
			foreach(var friend in friends)
			{
				var item = friend.GetIDWithNameAndType();
				// Friends that produce the same ID string are kept once, in first-seen order.
				if ( !set.Contains(item))
					set.Add(item);
			}
			SearchResult = set.ToArray();
		}

		public List<OzFriend> GetSearchResult()
		{
			var list = new List<OzFriend>();
			// Expects SearchResult to be set, and adds each CreateFromID result without filtering.
			foreach(String id in SearchResult)
			{
				OzFriend friend = OzFriend.CreateFromID(id);
				list.Add(friend);
			}
			return list;
		}

		public override string ToString()
		{
			// A null array counts as zero here, unlike in GetSearchResult.
			int count = SearchResult == null ? 0 : SearchResult.Length;
			return base.ToString()+"; "+count.ToString()+" possible friends";
		}
	}
}
