using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace Ozeki
{
    /// <summary>
    /// To hold a number of thread messages in a list in order to execute them in a single run.
    /// IDisposable because in the cleanup process the resources are to be freed.
    /// </summary>
    class OzThreadMessageListJob : IDisposable
    {
        public List<OzThreadMessage> ThrMsgs;
        public bool Priority;

        /// <summary>
        /// The list is held by reference, not copied; disposing this job disposes the caller's
        /// messages.
        /// </summary>
        public OzThreadMessageListJob(List<OzThreadMessage> thrMsgs, bool priority = false)
        {
            this.ThrMsgs = thrMsgs;
            this.Priority = priority;
        }

        /// <summary>
        /// Disposes every message, then empties and drops the list, so a second call returns at the
        /// null check.
        /// </summary>
        public void Dispose()
        {
            if(this.ThrMsgs == null)
            {
                return;
            }
            foreach(OzThreadMessage thrMsg in this.ThrMsgs)
            {
                thrMsg.Dispose();
            }
            this.ThrMsgs.Clear();
            this.ThrMsgs = null;
        }
    }
}
