/*
 * Groups the optional parts of a saved-users view and lets a callback walk them in a fixed order.
 * The walk stops at the first part whose visit returns true, and otherwise hands over to the base
 * traversal.
 */
using System;

namespace Ozeki
{
	internal class OzGPC_SavedUsers_Model : OzGPC_Model
	{
      public OzGPC? Title {  get; set; }
      public OzGPC? Logo { get; set; }
      public OzGPC? SavedUserList {  get; set; }
      public OzGPC? DisplayURL { get; set; }
      public String? Version { get; set; }
      public OzGPC? ReadMore { get; set; }
      public OzGPC? StatusIndication { get; set; }

		/// <summary>
		/// Version is a string, so it is never visited.
		/// </summary>
		public override bool IndexChildren(Func<OzGPC, bool> function)
		{
			if (IndexChildren(Title, function)) return true;
			if (IndexChildren(Logo, function)) return true;
			if (IndexChildren(SavedUserList, function)) return true;
			if (IndexChildren(DisplayURL, function)) return true;
			if (IndexChildren(ReadMore, function)) return true;
			if (IndexChildren(StatusIndication, function)) return true;
			return base.IndexChildren(function);
		}
	}
}
