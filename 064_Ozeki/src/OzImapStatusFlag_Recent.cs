/*
 * Counts as RECENT the messages created less than one day before OzDateTime.Now. A message from 23
 * hours ago counts and one from 25 hours ago does not. Without a queue the count is 0.
 */
namespace Ozeki
{
    using System;
    using System.Linq;

    internal class OzImapStatusFlag_Recent : OzImapStatusFlag
    {
        public override string CreateResponse()
        {
            int recentCount = 0;
            if (this.Q != null)
            {
                recentCount = this.Q.Select().Count(task => (task.Message.CreateDate.AddDays(1.0) > OzDateTime.Now));
            }
            return ("RECENT " + recentCount.ToString());
        }
    }
}
