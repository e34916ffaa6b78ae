/*
 * A list holding one label with the weekday name followed by the short date in parentheses,
 * formatted with the current culture. ToString returns the same text.
 */
using System;

namespace Ozeki {
	public class OzGPC_ChatDateHeader : OzGPC_List {

		private string _dateStr;

		public OzGPC_ChatDateHeader(DateTime date) {
			_dateStr = DateToString(date);
			var dateLabel = new OzGPC_Label(_dateStr);
			dateLabel.Class += " dateLabel";
			base.Add(dateLabel);
			Class = "ChatDateHeader";
		}

		private string DateToString(DateTime date) {
			return date.DayOfWeek.ToString() + " (" + date.ToShortDateString() + ")";
		}

		public override string ToString() {
			return _dateStr ?? "Chat date header";
		}
	}
}
