/*
 * Friendship request from one user to another, with a text message and the initiator's
 * availabilities encoded as CSV lines. The constructor fills the IDs and the text and then calls
 * SetFriendAvailabilities. The receiver rebuilds OzAvailability objects with
 * GetFriendAvailabilities.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Runtime.Serialization;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Ozeki
{
	[OzA_NiceTypeName("OzPDU_U2U_FriendshipRequest")]
	[DataContract(Name = "OzPDU_U2U_FriendshipRequest", Namespace = "Ozeki")]

	public class OzPDU_U2U_FriendshipRequest : OzPDU_U2U
	{
		public const string CommandID = "7318499b-0e63-401d-a5ca-c423d54bf67d";
		
		[DataMember]
		public override string Command
		{
			get
			{
				return CommandID;
			}
		}

		[DataMember]
		public string InitiatingFriendID;

        [DataMember]
        public string[] InitiatingFriendAvailabilities;

		[DataMember]
		public string TargetFriendID;

		[DataMember]
		public string TextMessage;

		public OzPDU_U2U_FriendshipRequest()
		{
		}

		public OzPDU_U2U_FriendshipRequest(String initiatingFriendID, String targetFriendID, String textMessage, List<OzAvailability> initiatingFriendAvs)
		{
			InitiatingFriendID = initiatingFriendID;
			TargetFriendID = targetFriendID;
			TextMessage = textMessage;
            SetFriendAvailabilities(initiatingFriendAvs);
		}

        public void SetFriendAvailabilities(List<OzAvailability> avs)
        {
            var avsSet = new List<String>();
            // Unlike the friend-info message, no StationID filter is applied here; only identical
            // CSV lines are merged.
            foreach (var av in avs)
            {
                string csv = av.ToCsv();
                if (!avsSet.Contains(csv)) avsSet.Add(csv);
            }
            InitiatingFriendAvailabilities = avsSet.ToArray();
        }

        public List<OzAvailability> GetFriendAvailabilities()
        {
            var list = new List<OzAvailability>();
            foreach (string csv in InitiatingFriendAvailabilities)
            {
                // Null or empty entries are skipped; every other line goes through
                // OzAvailability.FromCsv and is added as returned.
                if (string.IsNullOrEmpty(csv)) continue;
                var av = OzAvailability.FromCsv(csv);
                list.Add(av);
            }
            return list;
        }

        public override string ToString()
		{
			// Shows the initiator and the target separated by " * ".
			return base.ToString()+"; "+InitiatingFriendID+" * "+TargetFriendID;
		}
	}
}
