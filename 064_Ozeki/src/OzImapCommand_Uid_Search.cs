/*
 * SEARCH variant that reports its matches by UID instead of position.
 */
namespace Ozeki
{
    using System.Linq;

    internal class OzImapCommand_Uid_Search : OzImapCommand_Search
    {
        protected override string GetCommandName()
        {
            return "Uid search";
        }

        protected override string GetMessageIds(OzMessageDeliveryTask[] tasks)
        {
            // Each match's Imap_Uid tag is joined with spaces, for example "12 15 20".
            string[] uids = (
                from x in tasks
                select x.Message.Tags.GetTag("Imap_Uid")
            ).ToArray<string>();

            return string.Join(" ", uids);
        }
    }
}
