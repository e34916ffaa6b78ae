/*
 * Renders message tags as IMAP flags. Seen, Answered, Flagged, Deleted and Draft tags map to
 * system flags in that fixed order, \Recent is always added, and each tag named Imap_Tag_Custom_x
 * becomes the keyword $x. Every flag is appended with a leading space and the result is trimmed,
 * so a message with only a Seen tag gives "\Seen \Recent".
 */
using System.Collections.Generic;
using System.Text;

namespace Ozeki
{
    internal class OzImapFetchDataItem_Flags : OzImapFetchDataItem
    {
        public override string CreateResponse(OzMessageDeliveryTask task, string rawEmail, Ozeki.EmailParser.OzEmailMessageParser emailMessage)
        {
            var flags = GetFlagsData(task.Message);
            return "FLAGS (" + flags + ")";
        }

        public static string GetFlagsData(OzMessage message)
        {
            var sb = new System.Text.StringBuilder();
            if (message.Tags.ContainsTag("Seen"))
            {
                sb.Append(" \\Seen");
            }

            if (message.Tags.ContainsTag("Answered"))
            {
                sb.Append(" \\Answered");
            }

            if (message.Tags.ContainsTag("Flagged"))
            {
                sb.Append(" \\Flagged");
            }

            if (message.Tags.ContainsTag("Deleted"))
            {
                sb.Append(" \\Deleted");
            }

            if (message.Tags.ContainsTag("Draft"))
            {
                sb.Append(" \\Draft");
            }

            sb.Append(" \\Recent");

            // Custom tags are read from a copy of the tag dictionary.
            Dictionary<string, string> tags = message.Tags.GetTagsCopy();
            foreach (string key in tags.Keys)
            {
                if (key.StartsWith("Imap_Tag_Custom_"))
                {
                    sb.Append(" $" + key.Substring("Imap_Tag_Custom_".Length));
                }
            }

            return sb.ToString().Trim();
        }
    }
}
