/*
 * Wire message that carries friendships and station availabilities between users as
 * semicolon-separated strings. The constructors turn one or more OzFriendship objects into CSV
 * lines through insertFriendship. insertFriendship also pulls the matching availability records
 * from the OzAvailabilityManager, filters and de-duplicates them, and the constructors store both
 * lists as string arrays. The receiver gets OzFriendship objects back through GetFriendshipList
 * and FriendshipFromCSV, so FriendshipToCSV and FriendshipFromCSV must keep the same field order.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;

namespace Ozeki
{
	[OzA_NiceTypeName("OzPDU_U2U_FriendInfo")]
	[DataContract(Name = "OzPDU_U2U_FriendInfo", Namespace = "Ozeki")]

	public class OzPDU_U2U_FriendInfo : OzPDU_U2U
	{
		public const string CommandID = "9384ab7d-6077-4f68-8de8-b76956cbfb45";
		
		[DataMember]
		public override string Command
		{
			get
			{
				return CommandID;
			}
		}

		[DataMember]
		public String Authoritive;

		[DataMember]
		public String[] Friendships;

		[DataMember]
		public String[] Availabilities;

		public OzPDU_U2U_FriendInfo()
		{
			// Stored as text rather than as a bool; every instance starts as "False" unless the
			// caller changes it.
			Authoritive = "False";
		}

		public OzPDU_U2U_FriendInfo( OzFriendship friendship, OzAvailabilityManager availabilityManager)
		:this()
		{
            // Capacity 1 because exactly one friendship is encoded.
            List<String> friendCsvs = new List<string>(1);
            var avCsvs = new List<string>();

            insertFriendship(friendship, friendCsvs, avCsvs, availabilityManager);

			Friendships = friendCsvs.ToArray();
			Availabilities = avCsvs.ToArray();
		}

		public OzPDU_U2U_FriendInfo( List<OzFriendship> friendships, OzAvailabilityManager availabilityManager)
		:this()
		{
            List<String> friendCsvs = new List<string>(friendships.Count);
            var avCsvs = new List<string>();
            foreach (var friendship in friendships)
            {
                insertFriendship(friendship, friendCsvs, avCsvs, availabilityManager);
            }
			Friendships = friendCsvs.ToArray();
			Availabilities = avCsvs.ToArray();
		}

        void insertFriendship(OzFriendship friendship, List<string> friendCsvs, List<string> avCsvs, OzAvailabilityManager availabilityManager)
        {
            String friendshipCSV = FriendshipToCSV(friendship);
            friendCsvs.Add(friendshipCSV);

            // Collects availabilities that match either side of the friendship, so the stations of
            // both friends end up in one list.
            var avs = availabilityManager.Select().Where(x => x.Matches(friendship.Friend1) || x.Matches(friendship.Friend2)).Query();
            foreach (var item in avs)
            {
                // Entries with no StationID or with the literal "%" are never sent.
                if (String.IsNullOrEmpty(item.StationID) || item.StationID == "%") continue;

                // Called before ToCsv so that whatever it changes on the item is part of the
                // serialized line.
                availabilityManager.UpdateRSAKeys(item);
                string itemCsv = item.ToCsv();
                // Duplicates are detected on the CSV text, so when the list constructor visits
                // several friendships that share a friend, that friend's stations appear once, in
                // first-seen order.
                if (!avCsvs.Contains(itemCsv))
                    avCsvs.Add(itemCsv);
            }
        }

		/// <summary>
		/// Replaces Availabilities entirely, using the same filter and de-duplication as
		/// insertFriendship but without calling UpdateRSAKeys.
		/// </summary>
		public void updateAvailabilities( List<OzAvailability> avs)
		{
            var avCsvs = new List<string>();
            foreach ( var item in avs)
            {
                if (string.IsNullOrEmpty(item.StationID) || item.StationID == "%") continue;
                var csv = item.ToCsv();
                if (!avCsvs.Contains(csv))
                    avCsvs.Add(csv);
            }
            Availabilities = avCsvs.ToArray();
        }

		public DateTime GetUpdatedDate( string str)
		{
			DateTime date;
			// Unparsable input falls back to the current local time; a parsed value is treated as
			// UTC whatever kind it had, then converted to local time.
			if (!DateTime.TryParse(str, out date)) return DateTime.Now;
			return DateTime.SpecifyKind(date, DateTimeKind.Utc).ToLocalTime();
		}

		public string SetUpdatedDate( DateTime receivedDate)
		{
			// Pairs with GetUpdatedDate and keeps whole seconds only, so any milliseconds are lost
			// on the round trip.
			return receivedDate.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
		}

		/// <summary>
		/// Produces five fields: Friend1 ID, Friend2 ID, access by Friend1, access by Friend2 and
		/// updated time. Only OzAccessType.Allowed becomes "True"; any other value is written as
		/// "False".
		/// </summary>
		public static String FriendshipToCSV(OzFriendship friendship)
		{
			StringBuilder b = new StringBuilder();
			b.Append(friendship.Friend1.GetIDWithNameAndType());
			b.Append(";");
			b.Append(friendship.Friend2.GetIDWithNameAndType());
			b.Append(";");
			var access1 = friendship.AccessAllowedByFriend1 == OzAccessType.Allowed ?"True":"False";
			b.Append(access1);
			b.Append(";");
			var access2 = friendship.AccessAllowedByFriend2 == OzAccessType.Allowed ?"True":"False";
			b.Append(access2);
			b.Append(";");
            b.Append(OzDateTime.ToUtcString(friendship.Updated));

			return b.ToString();
		}

		public static OzFriendship FriendshipFromCSV(String csv)
		{
			try {
				// Example: "A;B;True;False" has four fields and gives Friend1 Allowed, Friend2
				// Blocked and Updated set to now. Fewer than four fields, or a null csv, throws
				// inside the try and ends in the log line and a null result.
				String[] fields = csv.Split(';');
				OzFriendship f = new OzFriendship();
				f.Friend1 = OzFriend.CreateFromID(fields[0]);
				f.Friend2 = OzFriend.CreateFromID(fields[1]);
				// The match is exact and case-sensitive, so "true" or any other text maps to
				// Blocked.
				if ( fields[2]=="True") {
					f.AccessAllowedByFriend1 = OzAccessType.Allowed;
				}
				else {
					f.AccessAllowedByFriend1 = OzAccessType.Blocked;
				}
				if ( fields[3]=="True") {
					f.AccessAllowedByFriend2 = OzAccessType.Allowed;
				}
				else {
					f.AccessAllowedByFriend2 = OzAccessType.Blocked;
				}

				if (fields.Length > 4)
				{ 
					f.Updated = OzDateTime.FromUtcString(fields[4]);
				}
				else
				{
					f.Updated = OzDateTime.Now;
				}
				return f;
			}
			catch (Exception ex)
			{
				OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Information, "Cannot parse friendship from '"+csv+"' "+ex.Message);
				return null;
			}
			
		}

		public List<OzFriendship> GetFriendshipList()
		{
			List<OzFriendship> list = new List<OzFriendship>();
			// Expects Friendships to be set; lines that FriendshipFromCSV rejects are dropped, so
			// the list can be shorter than the array.
			foreach(string csv in Friendships)
			{
				OzFriendship friendship = OzPDU_U2U_FriendInfo.FriendshipFromCSV(csv);
                if ( friendship != null)
				    list.Add(friendship);
			}
			return list;
		}

		protected override int getValidityPeriodInSeconds()
		{
			return 300;
		}
		
		public override string ToString()
		{
			// A single friendship is shown as its CSV line, and any other count is shown as a
			// number.
			if ( Friendships.Length == 1)
				return base.ToString()+"; "+Friendships[0];
			else
				return base.ToString()+"; "+Friendships.Length.ToString()+" friendships";
		}
	}
}
