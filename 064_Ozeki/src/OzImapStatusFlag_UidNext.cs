/*
 * Reports the queue's Imap_Max_Uid tag plus one as UIDNEXT, so 41 gives 42. A missing queue or tag
 * gives 0.
 */
namespace Ozeki
{
    internal class OzImapStatusFlag_UidNext : OzImapStatusFlag
    {
        public override string CreateResponse()
        {
            int uidNext = 0;
            if (this.Q != null)
            {
                string tag = this.Q.Tags.GetTag("Imap_Max_Uid");
                if (!string.IsNullOrEmpty(tag))
                {
                    uidNext = CyneTraStrings.ToInt(tag) + 1;
                }
            }
            return ("UIDNEXT " + uidNext.ToString());
        }
    }
}
