/*
 * A persisted record that one user opened a file, stamped with its creation time. Equals and
 * GetHashCode use only AbsolutePath and UserID. The same file opened again by the same user
 * therefore counts as a duplicate, whatever its CreateDate.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
	[OzA_NiceTypeName("Recent file")]
	[DataContract(Name = "OzRecentFileEntry", Namespace = "Ozeki")]
	public class OzRecentFileEntry : OzManagedItem, IOzExpiringItem
	{
		[DataMember]
		public string AbsolutePath { get; set; }

		[DataMember]
		public string UserID { get; set; }
		
		[DataMember]
		public DateTime CreateDate { get; set; }

		public OzRecentFileEntry()
		{
			CreateDate = OzDateTime.Now;
		}

		public override bool Equals(object obj)
		{
			OzRecentFileEntry entry = obj as OzRecentFileEntry;
			if (entry == null)
			{
				return false;
			}
			return this.AbsolutePath == entry.AbsolutePath && this.UserID == entry.UserID;
		}
		public override int GetHashCode()
		{
			return new { AbsolutePath, UserID }.GetHashCode();
		}
	}
}
