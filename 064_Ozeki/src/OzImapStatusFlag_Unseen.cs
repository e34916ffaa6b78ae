/*
 * Reports as UNSEEN the number of queued messages that carry an Imap_Uid tag, or 0 when no queue
 * is set.
 */
namespace Ozeki
{
    using System;
    using System.Linq;

    internal class OzImapStatusFlag_Unseen : OzImapStatusFlag
    {
        public override string CreateResponse()
        {
            int unseenCount = 0;
            if (this.Q != null)
            {
                unseenCount = this.Q.Select().Count(
                    task => task.Message.Tags.ContainsTag("Imap_Uid")
                );
            }
            return ("UNSEEN " + unseenCount.ToString());
        }
    }
}
