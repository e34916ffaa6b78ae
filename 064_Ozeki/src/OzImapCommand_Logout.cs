/*
 * Answers LOGOUT with an untagged BYE and a tagged OK, and returns true from CloseAfterWrite so
 * the connection is closed once this is written.
 */
using System.Text;

namespace Ozeki
{
    internal class OzImapCommand_Logout : OzImapCommand
    {
        protected override string GetResponseSafe()
        {
			var sb = new StringBuilder();
			sb.Append("* BYE Logging out\r\n");
			sb.Append(this.Tag + " OK Logout completed.\r\n");
			return sb.ToString();
        }

        public override bool CloseAfterWrite()
        {
            return true;
        }
    }
}
