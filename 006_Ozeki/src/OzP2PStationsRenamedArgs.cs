/*
 * Event data pairing a station's old ID with its new one.
 */
using System;

namespace Ozeki
{
  public class OzP2PStationsRenamedArgs : EventArgs
  {
    public string OldStationID;
    public string NewStationID;

    public OzP2PStationsRenamedArgs(string oldStationID, string newStationID)
    {
      OldStationID = oldStationID;
      NewStationID = newStationID;
    }
  }
}
