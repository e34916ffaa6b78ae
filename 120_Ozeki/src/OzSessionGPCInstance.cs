/*
 * Wraps one session component together with the tick of its last visit, which the containers'
 * daily sweep uses for the one-day expiry.
 */
using System;

namespace Ozeki
{
    public class OzSessionGPCInstance
    {
        public enum OzBrowserConnectionState
        {
            Connected,
            Disconnected
        }

        public OzGPC GPC;
        public int LastVisitTick;


        public OzSessionGPCInstance(OzGPC gpc)
        {
            GPC = gpc;
  
            LastVisitTick = Environment.TickCount;
        }

       


        /// <summary>
        /// Setting GPC to null makes a second Dispose do nothing.
        /// </summary>
        public void Dispose()
        {
            if (GPC == null)
                return;
            GPC.Dispose();
            GPC = null;
        }
    }
}
