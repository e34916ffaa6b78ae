/*
 * Counts NACKs; IsBlocked is true at four or more, and clears the count once an hour has passed
 * since the first.
 */
using System;

namespace Ozeki
{
  class OzP2PFirewallEntry
  {
    DateTime FirstHandshake;
    int NackCount;

    public void RegisterNack()
    {
      if(NackCount == 0)
        FirstHandshake = OzDateTime.Now;
      NackCount++;
    }

    public bool IsBlocked()
    {
      if(FirstHandshake.AddHours(1) < OzDateTime.Now)
        NackCount = 0;
      return NackCount > 3;
    }
  }
}
