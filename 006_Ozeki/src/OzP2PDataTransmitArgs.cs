/*
 * Event data carrying an S2S PDU for a station; the two-argument constructor leaves
 * TransferMessage null, the three-argument one sets it.
 */
using System;

namespace Ozeki
{
  public class OzP2PDataTransmitArgs : EventArgs 
  {
    public string StationID;
    public OzPDU_S2S PDU;
    public string TransferMessage;
	
    public OzP2PDataTransmitArgs(string stationID, OzPDU_S2S data)
    {
      StationID = stationID;
      PDU = data;
    }

	public OzP2PDataTransmitArgs(string stationID, OzPDU_S2S data, string transferMessage)
	  {
		StationID = stationID;
		PDU = data;
		TransferMessage = transferMessage;
	  }
	}
}
