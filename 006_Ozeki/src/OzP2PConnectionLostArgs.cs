/*
 * Event data for a lost link; discovery builds its request key from both fields.
 */
using System;

namespace Ozeki
{
  public class OzP2PConnectionLostArgs : EventArgs
  {
    public string StationID;
    public string RemoteEndpoint;

    public OzP2PConnectionLostArgs(string stationID, string endpoint)
    {
      StationID = stationID;
      RemoteEndpoint = endpoint;
    }
  }
}
