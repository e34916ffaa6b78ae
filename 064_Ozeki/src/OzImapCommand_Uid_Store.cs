/*
 * STORE variant that resolves messages by UID and adds the UID to each untagged FETCH line.
 */
namespace Ozeki
{
    using System.Text;

    internal class OzImapCommand_Uid_Store : OzImapCommand_Store
    {
        protected override void AppendUntaggedResponse(StringBuilder sb, OzMessage message, string fetchFlagsData)
        {
            string tag = message.Tags.GetTag("Imap_Position");
            string uid = message.Tags.GetTag("Imap_Uid");
            // For example, position "4", flags "\Seen \Recent" and UID "17" give "* 4 FETCH (FLAGS
            // (\Seen \Recent) UID 17)".
            string line = 
                "* " + 
                tag + 
                " FETCH (FLAGS (" + 
                fetchFlagsData + 
                ") UID " + 
                uid + 
                ")" 
            ;
            sb.Append(line + "\r\n");
        }

        protected override OzMessageDeliveryTask[] GetMessages(string sequenceSet)
        {
            return this.GetMessagesByUid(sequenceSet);
        }
    }
}
