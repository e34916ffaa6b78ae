/*
 * Renders a message's tags as an IMAP flag list. The FETCH FLAGS item uses it, and so do the STORE
 * untagged replies.
 */
namespace Ozeki
{
    using System;
    using System.Text;
    using Ozeki.EmailParser;

    internal class OzImapFetchDataItem_Flags : OzImapFetchDataItem
    {
        public override string CreateResponse(OzMessageDeliveryTask task, string rawEmail, OzEmailMessageParser emailMessage)
        {
            return ("FLAGS (" + GetFlagsData(task.Message) + ")");
        }

        /// <summary>
        /// System flags come in a fixed order, then "\Recent", then each Imap_Tag_Custom_ tag as a
        /// $ keyword. For example, tags Seen and Imap_Tag_Custom_Work give "\Seen \Recent $Work".
        /// </summary>
        public static string GetFlagsData(OzMessage message)
        {
            StringBuilder builder = new StringBuilder();
            if (message.Tags.ContainsTag("Seen"))
            {
                builder.Append(" \\Seen");
            }
            if (message.Tags.ContainsTag("Answered"))
            {
                builder.Append(" \\Answered");
            }
            if (message.Tags.ContainsTag("Flagged"))
            {
                builder.Append(" \\Flagged");
            }
            if (message.Tags.ContainsTag("Deleted"))
            {
                builder.Append(" \\Deleted");
            }
            if (message.Tags.ContainsTag("Draft"))
            {
                builder.Append(" \\Draft");
            }
            // "\Recent" is added for every message, whatever its tags.
            builder.Append(" \\Recent");
            foreach (string tagName in message.Tags.GetTagsCopy().Keys)
            {
                if (tagName.StartsWith("Imap_Tag_Custom_"))
                {
                    builder.Append(" $" + tagName.Substring("Imap_Tag_Custom_".Length));
                }
            }
            return builder.ToString().Trim();
        }
    }
}
