/*
 * Holds two conversation flags, both false by default; the read-only subclass sets only the
 * read-only flag to true.
 */
namespace Ozeki {
	public class OzConversationConfig {
		public bool FlagHasHeader;
		public bool FlagReadOnly;

		public OzConversationConfig() {
			FlagReadOnly = false;
			FlagHasHeader = false;
		}
	}
	public class OzConversationConfigReadOnly : OzConversationConfig {
		public OzConversationConfigReadOnly() {
			FlagReadOnly = true;
		}
	}

}
