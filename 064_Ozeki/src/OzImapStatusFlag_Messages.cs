/*
 * Reports the bound queue's Count as MESSAGES, or 0 when no queue is set.
 */
namespace Ozeki
{
    internal class OzImapStatusFlag_Messages : OzImapStatusFlag
    {
        public override string CreateResponse()
        {
            int messageCount = 0;
            if (this.Q != null)
            {
                messageCount = this.Q.Count;
            }
            return ("MESSAGES " + messageCount.ToString());
        }
    }
}
