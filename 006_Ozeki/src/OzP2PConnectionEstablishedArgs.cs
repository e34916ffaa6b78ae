/*
 * Event data for an established link: station, remote endpoint, RSA public key and setup type.
 * Discovery matches "StationID_RemoteEndpoint" against its waiting requests.
 */
using System;

namespace Ozeki
{
  public class OzP2PConnectionEstablishedArgs : EventArgs
  {
    public string StationID;
    public string RemoteEndpoint;
    public string RSAPublicKey;
    public OzConnectionSetupType ConnectionSetupType;

    public OzP2PConnectionEstablishedArgs(string stationID, string remoteEndpoint, string rsapubkey, OzConnectionSetupType connectionSetupType)
    {
      StationID = stationID;
      RSAPublicKey = rsapubkey;
      ConnectionSetupType = connectionSetupType;
      RemoteEndpoint = remoteEndpoint;
    }
  }
}
