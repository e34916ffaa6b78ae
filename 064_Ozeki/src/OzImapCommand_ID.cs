/*
 * Answers the IMAP ID command with one untagged line and then a tagged OK. The untagged line gives
 * Labeling.ProductTitle and the OzSrv_Email assembly version cut to three components.
 */
using System.Text;
using Ozeki.EmailParser;

namespace Ozeki
{
    internal class OzImapCommand_ID : OzImapCommand
    {
        protected override string GetResponseSafe()
        {
            var version = typeof(OzSrv_Email).GetVersion().ToString(3);

            var sb = new StringBuilder();
            sb.Append("* ID (\"name\" \"" + Labeling.ProductTitle + "\" \"version\" \"" + version + "\")\r\n");
            sb.Append(Tag + " OK ID completed.\r\n");
            return sb.ToString();
        }
    }
}
