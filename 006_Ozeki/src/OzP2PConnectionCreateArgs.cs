/*
 * Event data for creating a connection to a station; UpgradeToPermanent starts false.
 */
using System;

namespace Ozeki
{
  public class OzP2PConnectionCreateArgs : EventArgs
  {
    public string StationID; 
    
    public bool UpgradeToPermanent;

    public OzP2PConnectionCreateArgs(string stationID)
    {
      StationID = stationID;
    }
  }
}
