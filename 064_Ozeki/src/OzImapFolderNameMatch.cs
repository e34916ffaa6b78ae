/*
 * Translates between IMAP folder names and the message queues behind them. Well-known names such
 * as INBOX or Trash map to fixed system queue names and, through systemQueueTypes, to the
 * connection's queue of that type. Other folders become per-connection keys by appending "__" and
 * the connection ID. The ConvertToImapFolderName overloads reverse this for listing and prefer an
 * explicit folder-name tag on the queue.
 */
using System;

namespace Ozeki
{
    static class OzImapFolderNameMatch
    {
        public const string TAG_FOLDER_NAME = "Imap_Folder_Name";

        public static string ConvertToSystemQKey(string folderName, OzP_EmailImapServer session)
        {
            // Example: "inbox" becomes "In", which resolves to the ID of the connection's In-type
            // queue. "Projects" has no table entry, so if ToFileName leaves it as is, the key is
            // "Projects__" followed by the connection ID.
            string systemQName = ConvertToSystemQName(folderName);
            // The connection's own queues (INBOX is its In queue) are found by their type.
            OzQueue systemQ = getSystemQueue(systemQName, session);
            if (systemQ != null)
            {
                return systemQ.ID;
            }
            return systemQName + "__" + session.C.ID;
        }

        /// <summary>
        /// Pairs each system queue name with its queue type; names are compared exactly, so only
        /// names produced by ConvertToSystemQName match.
        /// </summary>
        static readonly (string Name, OzQType QType)[] systemQueueTypes =
        {
            ("In", OzQType.In),
            ("Deleted", OzQType.Deleted),
            ("Out_Submitted_Accepted", OzQType.Out_Submit_Accepted),
            ("Out_Submitted_Rejected", OzQType.Out_Submit_Rejected),
            ("Out_Submitted_Accepted_Delivered", OzQType.Out_Submit_Accepted_Delivered),
            ("Out_Submitted_Accepted_DeliveryFailed", OzQType.Out_Submit_Accepted_DeliveryFailed),
            ("Out", OzQType.Out),
            ("Out_Postponed", OzQType.Out_Submit_Postponed),
        };

        static OzQueue getSystemQueue(string systemQName, OzP_EmailImapServer session)
        {
            foreach (var systemQueueType in systemQueueTypes)
            {
                if (systemQueueType.Name == systemQName)
                {
                    // A null from the type lookup also sends the caller to the suffixed key.
                    return session.C.Msg.Qm.GetQueueByType(systemQueueType.QType);
                }
            }
            return null;
        }

        public static string ConvertToSystemQName(string folderName)
        {
            folderName = folderName.Trim();
            folderName = CyneTraStrings.ToFileName(folderName);
            // Matching is case-insensitive, but unmatched names are returned with the case they
            // have after ToFileName.
            switch (folderName.ToLowerInvariant())
            {
                case "inbox": 
                    return "In";
                case "trash": 
                    return "Deleted";
                case "sent":
                    return "Out_Submitted_Accepted";
                case "sendfailed": 
                    return "Out_Submitted_Rejected";
                case "delivered": 
                    return "Out_Submitted_Accepted_Delivered";
                case "deliveryfailed": 
                    return "Out_Submitted_Accepted_DeliveryFailed";
                case "outbox":
                    return "Out";
                case "scheduled":
                    return "Out_Postponed";
                default: 
                    return folderName;
            }
        }

		public const string HIERARCHY_DELIMITER = "NIL";

		public static string ConvertToImapFolderName(OzQueue q, OzP_EmailImapServer session)
		{
			// An explicit folder-name tag overrides both the type mapping and the ID-based name.
			if (q.Tags.ContainsTag(TAG_FOLDER_NAME))
			{
				return q.Tags.GetTag(TAG_FOLDER_NAME);
			}
			foreach (var systemQueueType in systemQueueTypes)
			{
				if (q.QType == systemQueueType.QType)
				{
					return ConvertToImapFolderName(systemQueueType.Name);
				}
			}
			return ConvertToImapFolderName(q.ID, session);
		}
		
		public static string ConvertToImapFolderName(string systemQName, OzP_EmailImapServer session)
		{
			// LastIndexOf cuts from the final occurrence of the suffix, so "Projects__" plus the
			// connection ID yields "Projects". An ID without this connection's suffix is shown as
			// is, after the system-name mapping.
			int sessionSuffixStartIndex = systemQName.LastIndexOf("__" + session.C.ID);
			if (sessionSuffixStartIndex < 0)
			{
				return ConvertToImapFolderName(systemQName);
			}
			return ConvertToImapFolderName(systemQName.Substring(0, sessionSuffixStartIndex));
		}
		
		private static string ConvertToImapFolderName(string systemQName)
		{
			// Exact, case-sensitive reverse of the table in ConvertToSystemQName.
			switch (systemQName)
			{
				case "In":
					return "INBOX";
				case "Deleted":
					return "Trash";
				case "Out_Submitted_Accepted":
					return "Sent";
				case "Out_Submitted_Rejected":
					return "SendFailed";
				case "Out_Submitted_Accepted_Delivered":
					return "Delivered";
				case "Out_Submitted_Accepted_DeliveryFailed":
					return "DeliveryFailed";
				case "Out":
					return "Outbox";
				case "Out_Postponed":
					return "Scheduled";
				default:
					return systemQName;
			}
        }

        /// <summary>
        /// Builds a new array on every call, so callers may modify it; these are the eight display
        /// names of the system queues.
        /// </summary>
        public static string[] GetSystemFolderNames()
        {
            return new string[]
            {
                "INBOX", 
                "Trash", 
                "Sent", 
                "SendFailed", 
                "Delivered", 
                "DeliveryFailed", 
                "Outbox", 
                "Scheduled"
            };
        }
        
        /// <summary>
        /// The system folders minus Outbox and Scheduled.
        /// </summary>
        public static string[] GetDefaultSubscriptions()
        {
            return new string[]
            {
                "INBOX", 
                "Trash", 
                "Sent", 
                "SendFailed", 
                "Delivered", 
                "DeliveryFailed"
            };
        }

        public static bool IsSystemFolderName(string folderName)
        {
            // Case-insensitive, so "inbox" and "Inbox" both count as INBOX.
            var upperInvariant = folderName.ToUpperInvariant();
            foreach (var item in GetSystemFolderNames())
            {
                if (item.ToUpperInvariant() == upperInvariant)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
